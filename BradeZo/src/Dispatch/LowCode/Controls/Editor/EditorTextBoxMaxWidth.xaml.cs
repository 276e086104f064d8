/*
 * Same flow as EditorTextBox. Init loads Model.Editor.Value into TB_Input when it is not null,
 * registers the control as Model.EditorView, and enables input only while the inverted
 * Model.Parent.LockFlag allows it. The text is pushed to Model.EditorValueInput when focus leaves,
 * and unloading clears the view reference.
 */
using BradeZo.Converter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    public partial class EditorTextBoxMaxWidth : UserControl, IEditor
    {
        /// <summary>
        /// 实体
        /// </summary>
        public Endpoint Model { get; set; }
        /// <summary>
        /// 创建编辑器对象
        /// </summary>
        /// <param name="endpoint">关联的实体对象</param>
        public EditorTextBoxMaxWidth(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }
        /// <summary>
        /// 设置编辑器值为空
        /// </summary>
        public void ClearText()
        {
            // Clearing does not update the model; the next LostFocus sends the empty text.
            TB_Input.Text = "";
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            if (Model.Editor.Value != null)
            {
                TB_Input.Text = Model.Editor.Value.ToString();
            }
            Model.EditorView = this;

            // LockFlag is read from Model.Parent, not Model, and the one-way binding never changes
            // it.
            TB_Input.SetBinding(UserControl.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            TB_Input.LostFocus += TB_Input_LostFocus;
        }

        private void TB_Input_LostFocus(object sender, RoutedEventArgs e)
        {
            // The model receives the full text on each focus loss, even when nothing was edited.
            Model.EditorValueInput(TB_Input.Text);
        }

        /// <summary>
        /// 卸载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
