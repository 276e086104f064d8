using System.Windows;
using System.Windows.Controls;

namespace BradeZo.UControl
{
    public delegate void ChildrenChangedEventHandler(object sender, NStackPanel.ChildrenEventArgs args);

    /// <summary>A StackPanel that tells when a child is added or removed.</summary>
    public class NStackPanel : StackPanel
    {
        public class ChildrenEventArgs : EventArgs
        {
            public enum ModeEnum { Add, Remove }

            /// <summary>The number of children after the change.</summary>
            public int Count { get; set; }
            public ModeEnum Mode { get; set; }
            public object Child { get; set; }
        }

        public event ChildrenChangedEventHandler ChildrenChanged;

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            RaiseChildrenChanged(this, ChildrenChanged, Children.Count, visualAdded, visualRemoved);
        }

        internal static void RaiseChildrenChanged(object sender, ChildrenChangedEventHandler handler, int count, DependencyObject added, DependencyObject removed)
        {
            if (removed != null)
                handler?.Invoke(sender, new ChildrenEventArgs { Count = count, Mode = ChildrenEventArgs.ModeEnum.Remove, Child = removed });
            if (added != null)
                handler?.Invoke(sender, new ChildrenEventArgs { Count = count, Mode = ChildrenEventArgs.ModeEnum.Add, Child = added });
        }
    }

    /// <summary>
    /// A Grid that stacks its children one under another, each in its own auto-height row, and
    /// tells when a child is added or removed.
    /// </summary>
    public class NGrid : Grid
    {
        public event ChildrenChangedEventHandler ChildrenChanged;

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            RowDefinitions.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                SetRow(Children[i], i);
            }
            NStackPanel.RaiseChildrenChanged(this, ChildrenChanged, Children.Count, visualAdded, visualRemoved);
        }
    }
}
