/*
 * A dialog that splits each path in a given list into equal pieces, either by a fixed length or by
 * a piece count, chosen in a combo box. Window_Loaded fills the mode box and wires its change
 * handler, which shows the matching input border. Apply_Click reads the active input and builds a
 * list of cut positions for each path. It hands that list to the path's Split method, then closes
 * the dialog. Paths must already be set through the constructor when Apply is clicked.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Modules
{
    public partial class SplitSettings : Window
    {
        /// <summary>
        /// Supplied by the constructor; Apply_Click iterates it without a null check.
        /// </summary>
        public List<IPath> Paths { get; set; } = null;
        public SplitSettings(List<IPath> paths)
        {
            InitializeComponent();
            this.Paths = paths;
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            double? splitlength = null;
            int? splitsum = null;
            // Index 0 means split by length and index 1 means split by count. Any other index
            // leaves both values null, so the method returns at the check below.
            if (Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectedIndex == 0)
            {
                // 均分长度
                string splitlengthstr = Common.FindChild<System.Windows.Controls.TextBox>(CB_SplitLength).Text;
                if (string.IsNullOrEmpty(splitlengthstr)) return;
                if (!splitlengthstr.isNumber()) return;
                double slength = Convert.ToDouble(splitlengthstr);
                // The entered length is converted with API.ToPixelSize so it can be compared with
                // PathLength.
                splitlength = API.ToPixelSize(slength);
            }
            else if (Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectedIndex == 1)
            {
                // 均分数量
                string splitsumstr = Common.FindChild<System.Windows.Controls.TextBox>(CB_SplitSum).Text;
                if (string.IsNullOrEmpty(splitsumstr)) return;
                if (!splitsumstr.isInteger()) return;
                splitsum = Convert.ToInt32(splitsumstr);
            }
            // 未输入
            if ((splitlength == null) && (splitsum == null)) return;

            // ------------------------------------------------------------
            foreach (IPath path in Paths)
            {
                // 计算均分数量
                if (splitsum != null)
                    splitlength = path.PathLength / splitsum.Value;
                // In count mode the length is recomputed for each path. For example, a PathLength
                // of 300 with a count of 3 gives 100. A path shorter than one piece is skipped.
                if (path.PathLength < splitlength) continue;
                // PolygonView paths are never split.
                if (path is PolygonView) continue;
                // 计算均分百分比
                float splitpercent = (float)splitlength.Value / (float)path.PathLength;
                // log is the number of whole pieces. For a length of 250 split every 100,
                // splitpercent is 0.4 and log is 2, so the cuts fall at 0, 0.4 and 0.8. The cut at
                // 0 is always included.
                int log = (int)(path.PathLength / splitlength);
                List<ViewSide<float>> list = new();
                for (int n = 0; n <= log; n++)
                {
                    float per = n * splitpercent;
                    // A fraction of 1 or more would sit at the path's end. This happens when the
                    // length divides evenly, as with 300 split every 100, so that cut is dropped.
                    if (per >= 1) continue;
                    if (path is BezierView)
                    {
                        BezierView bz = path as BezierView;
                        float s = 0;
                        // For a BezierView the fraction is passed to PositionHighAccuracy over the
                        // range 0 to 1, and the s value it returns is stored. A cut is added only
                        // when the call returns non-null.
                        if (bz.PositionHighAccuracy(per, 0, 1, out s) != null)
                        {
                            ViewSide<float> cut = new();
                            cut.Value = s;
                            cut.Path = path;
                            cut.PathS = PathHelper.GetPathS(path);
                            list.Add(cut);
                        }
                    }
                    else
                    {
                        ViewSide<float> cut = new();
                        cut.Value = per;
                        cut.Path = path;
                        cut.PathS = PathHelper.GetPathS(path);
                        list.Add(cut);
                    }
                }
                path.Split(list);
            }
            // The dialog closes only after every path is processed. An early return on empty or
            // non-numeric input leaves it open.
            Close();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).Items.Add("均分长度");
            Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).Items.Add("均分数量");
            Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectedIndex = 0;
            // The handler is attached after setting SelectedIndex, so the initial selection does
            // not run it.
            Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectionChanged += SplitSettings_SelectionChanged;
        }

        private void SplitSettings_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectedIndex == 0)
            {
                CB_SplitLength_Border.Visibility = Visibility.Visible;
                CB_SplitSum_Border.Visibility = Visibility.Collapsed;
            }
            else if (Common.FindChild<System.Windows.Controls.ComboBox>(CB_SplitMode).SelectedIndex == 1)
            {
                CB_SplitLength_Border.Visibility = Visibility.Collapsed;
                CB_SplitSum_Border.Visibility = Visibility.Visible;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove lets the user drag the window by this border.
            this.DragMove();
            // A synthetic left-button-up is raised so handlers waiting for the release still
            // receive one after DragMove returns.
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonUpEvent });
        }
    }
}
