/*
 * Multi-line text editor for an endpoint whose value is a string. Row 0 of MainGrid starts
 * collapsed: EditTextClick opens it, and AddListClick commits the text through EditorValueInput
 * and collapses it again. ClearClick empties the value, but only after a Yes/No confirmation. The
 * parent's LockFlag sets whether the text box and the three buttons are enabled, and scroll
 * events, plus wheel events while the box is focused, stop at the text box.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorCode.xaml 的交互逻辑

    /// </summary>
    public partial class EditorCode : UserControl,INotifyPropertyChanged, IEditor
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public Endpoint Model { get; set; }
        public EditorCode(Endpoint endpoint)
        {
            InitializeComponent();
            // Row 0 stays collapsed at zero height until EditTextClick sets it to Auto.
            MainGrid.RowDefinitions[0].Height = new GridLength(0);
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            if (Model.Editor.Value != null)
            {
                TB_Items.Text = Model.Editor.Value as string;
            }
            Model.EditorView = this;
            // Each of the four bindings is one-way from Model.Parent.LockFlag through
            // BooleanInvertConverter, so lock changes on the parent reach these controls and
            // nothing is written back.
            TB_Items.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = Converter.XConverter.BooleanInvertConverter
            });
            EditTextBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = Converter.XConverter.BooleanInvertConverter
            });
            AddListBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = Converter.XConverter.BooleanInvertConverter
            });
            ClearBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = Converter.XConverter.BooleanInvertConverter
            });
        }

        private void AddListClick(object sender, RoutedEventArgs e)
        {
            // Empty text commits nothing, but the row is still collapsed below.
            if (!String.IsNullOrEmpty(TB_Items.Text))
            {
                if (TB_Items.Text.Length > 0)
                {
                    // Toggles one trailing space, so the committed text differs from the text
                    // before the click by that space: "a b" becomes "a b ", and "a b " becomes "a
                    // b".
                    if (TB_Items.Text.Last() == ' ') TB_Items.Text = TB_Items.Text.Remove(TB_Items.Text.Length - 1, 1);
                    else TB_Items.Text = TB_Items.Text + " ";
                }
                Model.EditorValueInput(TB_Items.Text);
            }
            MainGrid.RowDefinitions[0].Height = new GridLength(0);
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer clears, and the value is then committed as an empty string.
            if (MessageBox.Show(CoreHelper.Map("确认清空"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                TB_Items.Text = "";
                Model.EditorValueInput(TB_Items.Text);
            }
        }

        private void EditTextClick(object sender, RoutedEventArgs e)
        {
            TB_Items.Focus();
            string tempItems = TB_Items.Text;
            // The text is emptied and reassigned around the row being expanded, so it ends
            // unchanged but is set again once the row has Auto height.
            TB_Items.Text = "";
            MainGrid.RowDefinitions[0].Height = GridLength.Auto;
            TB_Items.Text = tempItems;
        }

        private void TB_Items_Scroll(object sender, ScrollEventArgs e)
        {
            e.Handled = true;
        }

        private void TB_Items_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only a focused text box swallows the wheel; otherwise the event keeps bubbling to
            // enclosing controls.
            if (TB_Items.IsFocused)
            {
                e.Handled = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
