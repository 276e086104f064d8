/*
 * Paginates the question list by drawing a row of page-number buttons that shows at most five
 * pages at a time, plus "..." buttons that shift that five-page window back or forward.
 * CurrentPage, Count and Window are the shared state. Each click handler first adjusts them and
 * sets the host's VerOffset to -1 so the reloaded list scrolls to the top. It then calls
 * ChangePages with force so the buttons are rebuilt, and finally asks the owning QA_QuestionList
 * to fetch the current page. ParentFrm must be set before any button is clicked.
 */
using BradeZo.Dispatch;
using QRCoder;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BradeZo.UControl;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Modbus;
using BradeZo.PublicAPI;
using BradeZo.Modules.RegisterDir;
using System.Windows.Controls.Primitives;
using Application = System.Windows.Application;
using BradeZo.Viewer.View;
using System.Printing;
using System.Windows.Interop;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_PageSelector.xaml 的交互逻辑
    /// </summary>
    public partial class QA_PageSelector : System.Windows.Controls.UserControl
    {
        public QA_PageSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owning list, set by the list when it loads; every click handler dereferences it without
        /// a null check.
        /// </summary>
        public QA_QuestionList? ParentFrm { get; set; }

        public int CurrentPage { get; set; } = 1;

        public int Count { get; set; } = 0;

        /// <summary>
        /// Inclusive first and last page numbers of the visible button block; with MaxShowNumer at
        /// 5 it starts as (1, 5).
        /// </summary>
        public (int, int) Window { get; set; } = (1, 1 + MaxShowNumer - 1);


        private static Brush NumberColor = Viewer.View.CoreHelper.ToBrush("#FFFFFF");
        private static Brush CurrentPageColor = Viewer.View.CoreHelper.ToBrush("#C0DC56");
        private static int MaxShowNumer = 5;
        /// <summary>
        /// Rebuilds the buttons only when the page count changed or force is true, which is why the
        /// handlers below pass force: they change CurrentPage without changing the count.
        /// </summary>
        public void ChangePages(int count, bool force = false)
        {
            if (Count != count | force)
            {
                Count = count;
                SP_Number.Children.Clear();
                // CurrentPage is clamped into 1..count before the window is positioned around it.
                if (CurrentPage < 1)
                    CurrentPage = 1;

                if (CurrentPage > count)
                    CurrentPage = count;

                // Example: Window (6, 10) with CurrentPage 3 gives t = 1 and Window (1, 5); Window
                // (1, 5) with CurrentPage 6 takes the other branch and becomes (6, 10).
                if (CurrentPage < Window.Item1)
                {
                    var t = Window.Item1 - MaxShowNumer;

                    if (t < 1)
                        t = 1;

                    Window = (t, t + MaxShowNumer - 1);
                }
                else if (CurrentPage > Window.Item2)
                {
                    Window = (CurrentPage, CurrentPage + MaxShowNumer - 1);
                }

                int showlength = Window.Item2 - Window.Item1 + 1;

                int showcount = count > showlength ? showlength : count;

                // A leading "..." appears only when pages exist before the window.
                if (Window.Item1 > 1)
                {
                    var fbtn = new FButton
                    {
                        Style = Application.Current.FindResource("标题栏按钮样式") as Style,
                        FIcon = "",
                        FIcon3 = "",
                        FIcon3Margin = new(0),
                        AllowsAnimation = false,
                        Foreground = NumberColor,
                        Content = "..."
                    };
                    SP_Number.Children.Add(fbtn);
                    fbtn.Click += PrevWindow_Click;
                }

                for (int i = Window.Item1; i <= Window.Item2; i++)
                {
                    // The last block can be partial: with count 12 and Window (11, 15) only
                    // buttons 11 and 12 are drawn.
                    if (i > count)
                    {
                        break;
                    }

                    var fbtn = new FButton
                    {
                        Style = Application.Current.FindResource("标题栏按钮样式") as Style,
                        FIcon = "",
                        FIcon3 = "",
                        FIcon3Margin = new(0),
                        AllowsAnimation = false,
                        Foreground = NumberColor,
                        Content = i.ToString()
                    };

                    // The current page is marked by a border and the highlight colour.
                    if (i == CurrentPage)
                    {
                        fbtn.BorderThickness = new(1);
                        fbtn.Background = CurrentPageColor;
                    }
                    SP_Number.Children.Add(fbtn);
                    fbtn.Click += Fbtn_Click;
                }


                // A trailing "..." appears only when pages exist beyond the window.
                if (Window.Item2 < count)
                {
                    var fbtn = new FButton
                    {
                        Style = Application.Current.FindResource("标题栏按钮样式") as Style,
                        FIcon = "",
                        FIcon3 = "",
                        FIcon3Margin = new(0),
                        AllowsAnimation = false,
                        Foreground = NumberColor,
                        Content = "..."
                    };

                    SP_Number.Children.Add(fbtn);
                    fbtn.Click += NextWindow_Click;

                }
            }
        }

        private void Prev_Click(object sender, RoutedEventArgs e)
        {
            // Steps back one page and does nothing on page 1; VerOffset -1 makes GetTopicList
            // scroll the reloaded list to the top.
            if (CurrentPage > 1)
            {
                if (ParentFrm.ParentFrm != null)
                    ParentFrm.ParentFrm.VerOffset = -1;
                --CurrentPage;
                ChangePages(Count, true);
                ParentFrm.GetTopicList();
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors Prev_Click and does nothing on the last page.
            if (CurrentPage < Count)
            {
                if (ParentFrm.ParentFrm != null)
                    ParentFrm.ParentFrm.VerOffset = -1;
                ++CurrentPage;
                ChangePages(Count, true);
                ParentFrm.GetTopicList();
            }
        }

        private void NextWindow_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FButton;

            // Example: Count 12 and Window (1, 5) give t = 10 and Window (6, 10); from there t =
            // 15 is clamped to 12, giving Window (8, 12), so the window ends on the final page.
            var t = Window.Item2 + MaxShowNumer;
            if (t > Count)
                t = Count;

            Window = (t - MaxShowNumer + 1, t);
            // Pulls CurrentPage into the new window so the shown page matches a visible button; in
            // the first example page 3 becomes 6.
            if (CurrentPage < Window.Item1)
            {
                CurrentPage = Window.Item1;
            }
            else if (CurrentPage > Window.Item2)
            {
                CurrentPage = Window.Item2;
            }
            if (ParentFrm.ParentFrm != null)
                ParentFrm.ParentFrm.VerOffset = -1;
            ChangePages(Count, true);
            ParentFrm.GetTopicList();
        }

        private void PrevWindow_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FButton;

            // Example: Window (8, 12) gives t = 3 and Window (3, 7), and a CurrentPage of 8 is
            // pulled down to 7.
            var t = Window.Item1 - MaxShowNumer;

            if (t < 1)
                t = 1;

            Window = (t, t + MaxShowNumer - 1);
            if (CurrentPage < Window.Item1)
            {
                CurrentPage = Window.Item1;
            }
            else if (CurrentPage > Window.Item2)
            {
                CurrentPage = Window.Item2;
            }
            if (ParentFrm.ParentFrm != null)
                ParentFrm.ParentFrm.VerOffset = -1;
            ChangePages(Count, true);
            ParentFrm.GetTopicList();
        }

        private void Fbtn_Click(object sender, RoutedEventArgs e)
        {
            FButton fbtn = sender as FButton;

            // The page number is read back from the caption; only numbered buttons use this
            // handler, so the caption holds digits.
            var p = Convert.ToInt32(fbtn.Content);

            // Clicking the page already shown causes no reload.
            if (CurrentPage != p)
            {
                if (ParentFrm.ParentFrm != null)
                    ParentFrm.ParentFrm.VerOffset = -1;
                CurrentPage = p;
                ChangePages(Count, true);
                ParentFrm.GetTopicList();
            }
        }
    }
}
