/*
 * Shows a comment string: callers set Comment, then call Refresh to copy it into the text block,
 * so setting Comment alone changes nothing on screen.
 */
using System.Windows;
using System.Windows.Controls;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// CommentViewer.xaml 的交互逻辑
    /// </summary>
    public partial class CommentViewer : UserControl
    {
        public CommentViewer()
        {
            InitializeComponent();
        }
        public string Comment { get; set; }
        public void Refresh()
        {
            TBK_Comment.Text = Comment;
        }
    }
}
