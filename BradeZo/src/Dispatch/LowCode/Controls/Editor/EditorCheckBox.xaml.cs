/*
 * Check-box editor for an endpoint. It shows the endpoint's stored value as a bool and takes its
 * enabled state from the parent's LockFlag. Every check or uncheck is pushed back through
 * EditorValueInput. Init runs once from the constructor and registers the control as the
 * endpoint's EditorView, and unloading removes that registration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BradeZo.Converter;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorCheckBox.xaml 的交互逻辑

    /// </summary>
    public partial class EditorCheckBox : UserControl, IEditor
    {
        public Endpoint Model { get; set; }
        public EditorCheckBox(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            if (Model.Editor.Value != null)
            {
                CKB_Input.IsChecked = Assist.To<bool>(Model.Editor.Value);
            }
            Model.EditorView = this;

            CKB_Input.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });

            // The handlers are attached after the initial IsChecked is set, so loading the stored
            // value does not echo back into the model; Checked and Unchecked share one handler.
            CKB_Input.Checked += CKB_Input_Checked;
            CKB_Input.Unchecked += CKB_Input_Checked;


        }

        private void CKB_Input_Checked(object sender, RoutedEventArgs e)
        {
            Model.EditorValueInput(CKB_Input.IsChecked);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
