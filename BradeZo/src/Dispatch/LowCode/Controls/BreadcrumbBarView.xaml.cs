/*
 * Shows the navigation path through nested networks as a clickable breadcrumb list bound to
 * ActivePath. Whenever the collection changes, the last crumb becomes ActiveItem and
 * ActiveItemChanged is raised. This is skipped while StopEvent is set, and only ActiveItem is
 * updated while Global.Instance.Loading is true. Clicking a crumb removes every crumb after it,
 * which in turn drives the same change handler. The CollectionChanged handler is moved whenever
 * ActivePath is replaced, and it is detached and re-attached on Unloaded and Loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// Carries the crumb that is last in the path after a change, or null when the path became
    /// empty.
    /// </summary>
    public class ActiveItemChangedEventArgs : EventArgs
    {
        public ActiveItemChangedEventArgs(Breadcrumb bread)
        {
            Bread = bread;
        }
        public Breadcrumb Bread { get; }
    }
    /// <summary>
    /// One step of the path, pairing a display name with the network it opens. Each setter raises
    /// PropertyChanged even when the value is unchanged.
    /// </summary>
    public class Breadcrumb : System.ComponentModel.INotifyPropertyChanged
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string _name = "";
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private Network _network = null;
        public Network Network
        {
            get { return _network; }
            set
            {
                _network = value;
                OnPropertyChanged("Network");
            }
        }
    }

    /// <summary>
    /// BreadcrumbBarView.xaml 的交互逻辑
    /// </summary>
    public partial class BreadcrumbBarView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public BreadcrumbBarView()
        {
            InitializeComponent();
            // The handler is attached to the collection present now. A collection assigned later
            // through the setter gets the handler moved to it.
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ActivePath") { Source = this, Mode = BindingMode.OneWay });
            ActivePath.CollectionChanged += ActivePath_CollectionChanged;
            Loaded += BreadcrumbBarView_Loaded;
        }

        private void BreadcrumbBarView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ActivePath == null)
                return;
            // Removing first keeps a control that is loaded several times at a single
            // subscription; removing a handler that is not attached has no effect.
            ActivePath.CollectionChanged -= ActivePath_CollectionChanged;
            ActivePath.CollectionChanged += ActivePath_CollectionChanged;
        }

        public delegate void ActiveItemChangedEventHandler(object sender, ActiveItemChangedEventArgs e);

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event ActiveItemChangedEventHandler ActiveItemChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Breadcrumb> _activePath = new ObservableCollection<Breadcrumb>();
        public ObservableCollection<Breadcrumb> ActivePath
        {
            get { return _activePath; }
            set
            {
                // The old collection is detached so its later changes no longer move ActiveItem.
                if (_activePath != null)
                    _activePath.CollectionChanged -= ActivePath_CollectionChanged;
                _activePath = value;
                if (_activePath != null)
                    _activePath.CollectionChanged += ActivePath_CollectionChanged;
                OnPropertyChanged("ActivePath");
            }
        }

        public Breadcrumb ActiveItem { get; set; }

        /// <summary>
        /// While true, path changes leave ActiveItem stale and raise no event, so callers can
        /// change several crumbs without intermediate notifications.
        /// </summary>
        public bool StopEvent { get; set; } = false;

        public void ActivePathClear()
        {
            ActivePath.Clear();
        }

        private void ActivePath_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (StopEvent)
                return;
            // The deepest crumb is the active one: for [Root, A, B] ActiveItem becomes B, and for
            // an empty path it becomes null.
            ActiveItem = ActivePath.Count > 0 ? ActivePath[ActivePath.Count - 1] : null;
            // During loading ActiveItem is still kept current, but listeners are not told.
            if(!Global.Instance.Loading)
                ActiveItemChanged?.Invoke(this, new ActiveItemChangedEventArgs(ActiveItem));
        }

        void list_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // UnselectAll below raises SelectionChanged again with no selected item, and that
            // second call ends here.
            if (list.SelectedItem == null)
                return;
            var selectedItem = list.SelectedItem as Breadcrumb;
            // Clearing the selection lets the same crumb be clicked again later.
            list.UnselectAll();

            // For a path [A, B, C, D] with B clicked (index 1), indexes 3 then 2 are removed,
            // leaving [A, B]. Each RemoveAt raises CollectionChanged, so ActiveItemChanged fires
            // twice, ending on B. Clicking the last crumb removes nothing.
            int index = ActivePath.IndexOf(selectedItem);
            for (int i = ActivePath.Count - 1; i > index; i--)
            {
                ActivePath.RemoveAt(i);
            }
        }

        /// <summary>
        /// The handler is detached here and attached again when the control is loaded again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ActivePath.CollectionChanged -= ActivePath_CollectionChanged;
        }
    }
}
