using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// An input with its name above it. The name is the control's own x:Name without its prefix
    /// ("TB_MaxQuality" shows "MaxQuality"), through CoreHelper.Map. The input is the element
    /// given as content or BindingTarget, else a TextBox; callers reach it with FindChild.
    /// </summary>
    [ContentProperty(nameof(BindingTarget))]
    public class ControlWithName : UserControl
    {
        private readonly TextBlock nameText = new TextBlock { Margin = new Thickness(0, 0, 0, 2) };
        private readonly DockPanel panel = new DockPanel();

        public static readonly DependencyProperty BigFontSizeProperty = DependencyProperty.Register(nameof(BigFontSize), typeof(double), typeof(ControlWithName),
            new PropertyMetadata(14.0, (d, e) => ((ControlWithName)d).FontSize = (double)e.NewValue));
        /// <summary>The font size of the input.</summary>
        public double BigFontSize { get => (double)GetValue(BigFontSizeProperty); set => SetValue(BigFontSizeProperty, value); }

        public static readonly DependencyProperty SmallFontSizeProperty = DependencyProperty.Register(nameof(SmallFontSize), typeof(double), typeof(ControlWithName),
            new PropertyMetadata(12.0, (d, e) => ((ControlWithName)d).nameText.FontSize = (double)e.NewValue));
        /// <summary>The font size of the name.</summary>
        public double SmallFontSize { get => (double)GetValue(SmallFontSizeProperty); set => SetValue(SmallFontSizeProperty, value); }

        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register(nameof(Binding), typeof(string), typeof(ControlWithName), new PropertyMetadata(""));
        /// <summary>The name of the input's property that carries the value (Text, Value …).</summary>
        public string Binding { get => (string)GetValue(BindingProperty); set => SetValue(BindingProperty, value); }

        public static readonly DependencyProperty BindingTargetProperty = DependencyProperty.Register(nameof(BindingTarget), typeof(UIElement), typeof(ControlWithName),
            new PropertyMetadata(null, (d, e) => ((ControlWithName)d).SetTarget((UIElement)e.NewValue)));
        /// <summary>The input.</summary>
        public UIElement BindingTarget { get => (UIElement)GetValue(BindingTargetProperty); set => SetValue(BindingTargetProperty, value); }

        public ControlWithName()
        {
            nameText.FontSize = SmallFontSize;
            DockPanel.SetDock(nameText, Dock.Top);
            panel.Children.Add(nameText);
            Content = panel;
            BindingTarget = new TextBox();
        }

        private void SetTarget(UIElement target)
        {
            while (panel.Children.Count > 1) panel.Children.RemoveAt(1);
            if (target != null) panel.Children.Add(target);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            string name = Name ?? "";
            int i = name.IndexOf('_');
            nameText.Text = CoreHelper.Map(i >= 0 ? name.Substring(i + 1) : name);
            nameText.Visibility = nameText.Text == "" ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
