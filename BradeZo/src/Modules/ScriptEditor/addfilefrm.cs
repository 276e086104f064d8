/*
 * Modal dialog that asks for a file name, optionally prefilled by the second constructor, and
 * focuses the TB_PW text box on load. Confirming with non-empty text copies it into FileName and
 * returns DialogResult true; empty text or Cancel returns false and leaves FileName unset.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// AddFileFrm.xaml 的交互逻辑
    /// </summary>
    public partial class AddFileFrm : Window
    {
        public string FileName { get; set; }

        public AddFileFrm()
        {
            InitializeComponent();
        }

        public AddFileFrm(string name)
        {
            InitializeComponent();
            TB_PW.Text = name;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(MainGrid, TB_PW);//设置获取焦点
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (TB_PW.Text != "")
            {
                FileName = TB_PW.Text;
                DialogResult = true;
                Close();
            }
            else
            {
                // Empty input is treated like a cancel, so callers should read FileName only when
                // the dialog returns true.
                DialogResult = false;
                Close();
            }

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
