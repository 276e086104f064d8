/*
 * Displays a member title and its namespace. Refresh copies Name and Namespace into the two text
 * blocks, so both should be assigned before calling it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// NameViewer.xaml 的交互逻辑
    /// </summary>
    public partial class NameViewer : UserControl
    {
        public string Name { get; set; }
        public string Namespace { get; set; }

        public NameViewer()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            this.TBK_Title.Text = Name;
            this.TBK_Namespace.Text = Namespace;
        }
    }
}
