// Stand-in for AvalonDock.Layout (the AvalonDock library is not served here): the layout tree of
// the docking manager, with the element kinds the shell's script editor builds and walks.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutElement Parent { get; }

        LayoutRoot Root { get; }
    }

    /// <summary>An element that can stand in a LayoutPanel.</summary>
    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    /// <summary>A document pane or a group of them.</summary>
    public interface ILayoutDocumentPane : ILayoutPanelElement
    {
    }

    public abstract class LayoutElement : ILayoutElement, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ILayoutElement Parent { get; internal set; }

        public LayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element != null && element is not LayoutRoot)
                    element = element.Parent;
                return element as LayoutRoot;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>An element with children; adding a child makes this its parent.</summary>
    public abstract class LayoutGroup<T> : LayoutElement where T : class, ILayoutElement
    {
        protected LayoutGroup()
        {
            Children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        protected virtual void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement child in e.OldItems.OfType<LayoutElement>())
                    if (child.Parent == this)
                        child.Parent = null;
            }
            if (e.NewItems != null)
            {
                foreach (LayoutElement child in e.NewItems.OfType<LayoutElement>())
                    child.Parent = this;
            }
            Root?.OnLayoutChanged();
        }
    }

    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }

    public class LayoutDocumentPaneGroup : LayoutGroup<ILayoutDocumentPane>, ILayoutDocumentPane
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }

    /// <summary>A pane of documents; one of them is the selected one.</summary>
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>, ILayoutDocumentPane
    {
        public LayoutContent SelectedContent => Children.FirstOrDefault(c => c.IsSelected);

        protected override void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnChildrenChanged(sender, e);
            // A pane that lost its selected document selects its first one.
            if (Children.Count > 0 && SelectedContent == null)
                Children[0].IsSelected = true;
        }
    }

    /// <summary>The top of the tree: one root panel.</summary>
    public class LayoutRoot : LayoutElement
    {
        public LayoutRoot()
        {
            RootPanel = new LayoutPanel { Parent = this };
        }

        public LayoutPanel RootPanel { get; }

        public IEnumerable<ILayoutElement> Children
        {
            get { yield return RootPanel; }
        }

        /// <summary>Every content in the tree, in tree order.</summary>
        public IEnumerable<LayoutContent> Descendents() => Contents(RootPanel);

        private static IEnumerable<LayoutContent> Contents(ILayoutElement element) => element switch
        {
            LayoutPanel panel => panel.Children.SelectMany(Contents),
            LayoutDocumentPaneGroup group => group.Children.SelectMany(Contents),
            LayoutDocumentPane pane => pane.Children,
            _ => Enumerable.Empty<LayoutContent>(),
        };

        internal LayoutContent ActiveContent { get; private set; }

        internal DockingManager Manager { get; set; }

        internal void OnLayoutChanged()
        {
            if (ActiveContent != null && ActiveContent.Root != this)
                SetActive(null);
            Manager?.OnLayoutChanged();
        }

        internal void SetActive(LayoutContent content)
        {
            if (ActiveContent == content)
                return;
            var previous = ActiveContent;
            ActiveContent = content;
            if (previous != null)
                previous.IsActive = false;
            Manager?.OnActiveContentChanged();
        }
    }

    /// <summary>Something shown in a pane: a title and the content to show.</summary>
    public abstract class LayoutContent : LayoutElement
    {
        private string title;
        private object content;
        private bool isSelected;
        private bool isActive;

        public event EventHandler IsSelectedChanged;

        public event EventHandler IsActiveChanged;

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public string Title
        {
            get => title;
            set { title = value; OnPropertyChanged(); }
        }

        public object Content
        {
            get => content;
            set { content = value; OnPropertyChanged(); }
        }

        public string ContentId { get; set; }

        public object ToolTip { get; set; }

        public bool CanClose { get; set; } = true;

        /// <summary>The one shown in its pane; selecting it unselects the others there.</summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                if (value && Parent is LayoutDocumentPane pane)
                {
                    foreach (var other in pane.Children.Where(c => c != this))
                        other.IsSelected = false;
                }
                OnPropertyChanged();
                IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The one active in the whole layout; activating selects it too.</summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                if (value)
                    IsSelected = true;
                OnPropertyChanged();
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
                var root = Root;
                if (value)
                    root?.SetActive(this);
                else if (root?.ActiveContent == this)
                    root.SetActive(null);
            }
        }

        /// <summary>Takes the content out of the layout unless a Closing handler cancels.</summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
                return;
            var root = Root;
            var pane = Parent as LayoutDocumentPane;
            bool wasActive = IsActive;
            IsActive = false;
            pane?.Children.Remove(this);
            // As a tab strip does, the pane's next document takes over from an active one that closed.
            if (wasActive && pane?.SelectedContent != null)
                pane.SelectedContent.IsActive = true;
            Closed?.Invoke(this, EventArgs.Empty);
            if (this is LayoutDocument document)
                root?.Manager?.OnDocumentClosed(document);
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }
}
