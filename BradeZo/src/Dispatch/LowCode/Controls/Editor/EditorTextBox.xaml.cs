/*
 * Single-line editor for an Endpoint's value. Init copies Model.Editor.Value into TB_Input when it
 * is not null and registers the control as Model.EditorView. It binds the input's enabled state to
 * Model.Parent.LockFlag through an inverting converter. Edits reach the model only when the box
 * loses focus, through Model.EditorValueInput.
 */
using BradeZo.Converter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    public partial class EditorTextBox : UserControl, IEditor
    {
        /// <summary>
        /// 实体
        /// </summary>
        public Endpoint Model { get; set; }

        /// <summary>
        /// 创建编辑器对象
        /// </summary>
        /// <param name="endpoint">关联的实体对象</param>
        public EditorTextBox(Endpoint endpoint)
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
            // Only empties the box; the model is not told until a later LostFocus.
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

            // One-way binding: the inverted LockFlag drives IsEnabled, so locking the parent
            // disables typing, but the box never writes back to LockFlag.
            TB_Input.SetBinding(UserControl.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            TB_Input.LostFocus += TB_Input_LostFocus;
        }

        private void TB_Input_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text is committed once per focus loss, not on each keystroke.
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
