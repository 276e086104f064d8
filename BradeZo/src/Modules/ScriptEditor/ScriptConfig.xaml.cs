using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The script settings: one tab for each settings page (ISettingsChild), applied together on
    /// OK.
    /// </summary>
    public partial class ScriptConfig : Window
    {
        public List<ISettingsChild> Children { get; } = new List<ISettingsChild>();

        public ScriptConfig()
        {
            InitializeComponent();
            Add(CoreHelper.Map("协议"), new ProtocolConfigViewer());
        }

        private void Add(string header, ISettingsChild child)
        {
            // Parent is set before the page is shown, so the page can reach this window.
            child.Parent = this;
            Children.Add(child);
            TC_Children.Items.Add(new TabItem { Header = header, Content = child });
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (var child in Children)
                child.Apply();
            // Every page's Apply runs before the window reports success; a page that returns early
            // from Apply does not stop this.
            DialogResult = true;
        }
    }
}
