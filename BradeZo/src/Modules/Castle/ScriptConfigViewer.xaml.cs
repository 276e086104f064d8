/*
 * Shows the function classifies as a tree: once the control loads, the tree's items are bound
 * one-way to the Children path on Global.Instance.Classifies.
 */
using static BradeZo.Model.Global;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// ScriptConfigViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ScriptConfigViewer : UserControl
    {
        public ScriptConfigViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Because the binding is one-way, the tree only reflects the classifies and never writes
        /// changes back to them.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ///获取子集合
            this.TV_Children.SetBinding(TreeView.ItemsSourceProperty, new Binding() { Source = Global.Instance.Classifies, Path = new PropertyPath("Children"), Mode = BindingMode.OneWay }); 
        }
    }
}
