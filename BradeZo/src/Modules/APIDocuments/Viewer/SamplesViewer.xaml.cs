/*
 * Card for one code sample inside an APIViewer. The caller fills the data properties and ParentFrm
 * before the control loads. UserControl_Loaded copies them into the text controls, and the edit
 * and delete buttons send ID and the other fields back to ParentFrm.
 */
using BradeZo.Dispatch;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// SamplesViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SamplesViewer : UserControl
    {
        public SamplesViewer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be set before loading; the Loaded handler and both button handlers dereference it.
        /// </summary>
        public APIViewer ParentFrm { get; set; }
        #region 数据属性

        public string Content1 { get; set; }
        public string Content2 { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ID { get; set; }
        #endregion
        public void Refresh()
        {
        }

        private void TB_Code_Scroll(object sender, ScrollEventArgs e)
        {

        }

    
        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Sends all current field values back so ParentFrm can open the sample for editing.
            ParentFrm.EditSample(ID,Name,Content1,Content2,Code);
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            ParentFrm.DeleteSample(ID);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Name.Text = Name;
            TBK_Content1.Text = Content1;
            TBK_Content2.Text = Content2;
            //控制修改和删除按钮显示
            if(ParentFrm.isManager!=true)
            {
                Btn_Edit.Visibility = Visibility.Collapsed;
                Btn_Delete.Visibility = Visibility.Collapsed;

            }
            // Unlike the other fields, the code text is assigned through ThreadInvoker's UI-thread
            // runner.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                TB_Code.Text = Code;

            });
        }
    }
}
