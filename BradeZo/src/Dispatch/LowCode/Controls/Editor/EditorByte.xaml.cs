/*
 * Editor view for a byte-valued endpoint that only links itself to the model: the constructor
 * registers it as the endpoint's EditorView, and unloading clears that link.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorByte.xaml 的交互逻辑
    /// </summary>
    public partial class EditorByte : UserControl,IEditor
    {
        public Endpoint Model { get; set; }
        public EditorByte(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            Model.EditorView = this;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
