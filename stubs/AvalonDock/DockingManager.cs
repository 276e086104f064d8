// Stand-in for AvalonDock.DockingManager (the AvalonDock library is not served here): a plain host
// for a layout tree that shows every document as a tab, keeps the selected tab and the active
// document in step, and raises the events the shell handles. It does not dock, split or float.
using System.Windows.Controls;
using System.Windows.Data;
using AvalonDock.Layout;
using AvalonDock.Themes;

namespace AvalonDock
{
    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    public class LayoutFloatingWindowControlCreatedEventArgs : EventArgs
    {
    }

    public class LayoutFloatingWindowControlClosedEventArgs : EventArgs
    {
    }

    public class DockingManager : ContentControl
    {
        private readonly TabControl tabs = new TabControl();
        private readonly Dictionary<LayoutContent, TabItem> tabOf = new Dictionary<LayoutContent, TabItem>();
        private LayoutRoot layout;
        private Theme theme;
        private bool syncing;

        public DockingManager()
        {
            tabs.SelectionChanged += Tabs_SelectionChanged;
            Content = tabs;
        }

        public event EventHandler ActiveContentChanged;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        // No window ever floats in this stand-in, so these two are never raised.
#pragma warning disable CS0067
        public event EventHandler<LayoutFloatingWindowControlCreatedEventArgs> LayoutFloatingWindowControlCreated;

        public event EventHandler<LayoutFloatingWindowControlClosedEventArgs> LayoutFloatingWindowControlClosed;
#pragma warning restore CS0067

        public LayoutRoot Layout
        {
            get => layout;
            set
            {
                if (layout != null)
                    layout.Manager = null;
                layout = value;
                if (layout != null)
                    layout.Manager = this;
                OnLayoutChanged();
            }
        }

        /// <summary>The content of the active document, or null.</summary>
        public object ActiveContent => layout?.ActiveContent?.Content;

        public Theme Theme
        {
            get => theme;
            // AvalonDock merges the theme's resource dictionary into the control; this stub only
            // copies Background and Foreground, and clears them when the theme is set to null.
            set
            {
                theme = value;
                if (theme == null)
                {
                    ClearValue(BackgroundProperty);
                    ClearValue(ForegroundProperty);
                    tabs.ClearValue(BackgroundProperty);
                }
                else
                {
                    Background = theme.Background;
                    Foreground = theme.Foreground;
                    tabs.Background = theme.Background;
                }
            }
        }

        internal void OnLayoutChanged()
        {
            var contents = layout?.Descendents().ToList() ?? new List<LayoutContent>();
            syncing = true;
            try
            {
                foreach (var gone in tabOf.Keys.Except(contents).ToList())
                {
                    tabOf[gone].Content = null;
                    tabOf.Remove(gone);
                }
                tabs.Items.Clear();
                foreach (var content in contents)
                {
                    if (!tabOf.TryGetValue(content, out var tab))
                    {
                        tab = new TabItem { Tag = content };
                        tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(LayoutContent.Title)) { Source = content });
                        tab.SetBinding(ContentControl.ContentProperty, new Binding(nameof(LayoutContent.Content)) { Source = content });
                        tabOf[content] = tab;
                    }
                    tabs.Items.Add(tab);
                }
                SelectActiveTab();
            }
            finally
            {
                syncing = false;
            }
        }

        internal void OnActiveContentChanged()
        {
            syncing = true;
            try
            {
                SelectActiveTab();
            }
            finally
            {
                syncing = false;
            }
            ActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnDocumentClosed(LayoutDocument document)
        {
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }

        private void SelectActiveTab()
        {
            var shown = layout?.ActiveContent ?? layout?.Descendents().FirstOrDefault(c => c.IsSelected);
            tabs.SelectedItem = shown != null && tabOf.TryGetValue(shown, out var tab) ? tab : null;
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (syncing || e.Source != tabs)
                return;
            if ((tabs.SelectedItem as TabItem)?.Tag is LayoutContent content)
                content.IsActive = true;
        }
    }
}
