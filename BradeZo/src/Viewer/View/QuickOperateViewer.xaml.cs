/*
 * Shows up to two key labels and one line of info text. Init stores the values and calls Refresh,
 * and Loaded calls Refresh again. Refresh turns the key count into border visibility: zero or null
 * hides both borders, one shows the first, and two shows both. The info text is written whatever
 * the count.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// QuickOperateViewer.xaml 的交互逻辑
    /// </summary>
    public partial class QuickOperateViewer : UserControl
    {
        public List<string> KeysString { get; set; } = new List<string>();
        public string Info { get; set; }

        public QuickOperateViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller's list reference is kept, not copied, so later changes to that list show up
        /// on the next Refresh.
        /// </summary>
        public void Init(List<string> keysString,string info)
        {
            KeysString = keysString;
            Info = info;
            Refresh();
        }

        public void Refresh()
        {
            // Collapsing hides the borders but leaves the old TBK_Key1 and TBK_Key2 text in place.
            if (KeysString == null|| KeysString.Count == 0)
            {
                Border1.Visibility = Visibility.Collapsed;
                Border2.Visibility = Visibility.Collapsed;
            }
            else if (KeysString.Count == 1)
            {
                Border1.Visibility = Visibility.Visible;
                Border2.Visibility = Visibility.Collapsed;
                TBK_Key1.Text = KeysString[0];
            }
            else if (KeysString.Count == 2)
            {
                Border1.Visibility = Visibility.Visible;
                Border2.Visibility = Visibility.Visible;
                TBK_Key1.Text = KeysString[0];
                TBK_Key2.Text = KeysString[1];
            }
            TBK_Info.Text = Info;
        }

        /// <summary>
        /// The property setters do not refresh the view, so values assigned directly before the
        /// control loads are applied here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
