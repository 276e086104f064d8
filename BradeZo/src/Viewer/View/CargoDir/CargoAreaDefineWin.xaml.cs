/*
 * Edits the shared cargo-area list in CargoInfoCollection.Instance through a list view, a side
 * editor panel and a graphical Designer. Selecting an item only previews it in the designer. Add
 * or Modify opens the editor by widening the third column of SecondGrid to 280 and records the
 * target in Added or Modified. Apply then copies the editor fields into that target, putting a new
 * one into the collection. Values flow both ways: ShowSelectted and RefreshDesigner push stored
 * values into the designer, and Designer_PropertyChanged writes dragged positions back as owner
 * dot, angle and distance, with owner-dot coordinates stored relative to designer point (147,147).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Model;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoAreaDefineWin.xaml 的交互逻辑
    /// </summary>
    public partial class CargoAreaDefineWin : Window
    {
        public CargoAreaDefineWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inner ComboBox of CB_OwnerType, looked up once on load and used only to fill it with the
        /// four owner-type entries.
        /// </summary>
        private ComboBox comboBox = null;
        /// <summary>
        /// Item currently picked in LV; RefreshDesigner, ShowSelectted, Modify and Remove all do
        /// nothing while it is null.
        /// </summary>
        private ICargoAreaInfo selectted = null;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Editor.Visibility = Visibility.Hidden;
            SecondGrid.ColumnDefinitions[2].Width = new GridLength(0);
            // The entries are added in a fixed order because the selected index is cast straight
            // to and from OwnerTypeEnum in ShowSelectted and Apply_Click, so this order must match
            // the enum's order.
            comboBox = Items.Common.FindChild<ComboBox>(CB_OwnerType);
            if (comboBox != null)
            {
                comboBox.Items.Add("Agv");
                comboBox.Items.Add(CoreHelper.Map("工作站"));
                comboBox.Items.Add(CoreHelper.Map("仓储库位"));
                comboBox.Items.Add(CoreHelper.Map("货物区域"));
            }
            // Subscribed before any designer values are set, so later assignments from DefaultShow
            // and RefreshDesigner can flow back into the text fields.
            Designer.PropertyChanged += Designer_PropertyChanged;
            // OneWay binding: the list mirrors the collection, and adds or removes done by the
            // buttons show up without manual refresh.
            LV.SetBinding(ListView.ItemsSourceProperty, new Binding("CargoAreaInfos") { Source = CargoInfoCollection.Instance, Mode = BindingMode.OneWay });
        }
        /// <summary>
        /// Window bounds saved by Max before filling the work area, and restored when it is toggled
        /// back.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        /// <summary>
        /// Turns designer edits back into editor values: the owner dot field gets the handler
        /// position shifted back by the 147 origin, and angle and distance are measured between the
        /// centres of the area and of the handler.
        /// </summary>
        private void Designer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OwnerDotHandlerPosition")
            {
                // Example: a handler dropped at designer point (157,137) shows as owner dot
                // (10,-10).
                Common.FindChild<PointVectorConfig>(PVC_OwnerDot).X = Math.Round(Designer.OwnerDotHandlerPosition.X-147,2);
                Common.FindChild<PointVectorConfig>(PVC_OwnerDot).Y = Math.Round(Designer.OwnerDotHandlerPosition.Y - 147, 2);
                // Centres are used rather than top-left corners, so resizing the area or handler
                // does not by itself skew the angle and distance.
                var owner = Designer.AreaPosition + new Vector(Designer.AreaSize.Width / 2, Designer.AreaSize.Height / 2);
                var dot = Designer.OwnerDotHandlerPosition+new Vector(Designer.HandlerSize.Width/2,Designer.HandlerSize.Height/2);
                Common.FindChild<TextBox>(TB_Angle).Text = Math.Round(GeometryHelper.RadianToAngle(GeometryHelper.Radian(dot, owner)),2) + "";
                Common.FindChild<TextBox>(TB_Distance).Text = Math.Round(GeometryHelper.Dist(owner, dot), 2)+"";
            }
            else if(e.PropertyName == "AreaPosition")
            {
                // Moving the area leaves the owner dot unchanged, so only angle and distance are
                // recomputed here.
                var owner = Designer.AreaPosition + new Vector(Designer.AreaSize.Width / 2, Designer.AreaSize.Height / 2);
                var dot = Designer.OwnerDotHandlerPosition + new Vector(Designer.HandlerSize.Width / 2, Designer.HandlerSize.Height / 2);
                Common.FindChild<TextBox>(TB_Angle).Text = Math.Round(GeometryHelper.RadianToAngle(GeometryHelper.Radian(dot, owner)), 2) + "";
                Common.FindChild<TextBox>(TB_Distance).Text = Math.Round(GeometryHelper.Dist(owner, dot), 2) + "";
            }
            else if(e.PropertyName == "AreaSelfAngle")
            {
                Common.FindChild<TextBox>(TB_SelfAngle).Text = Math.Round(Designer.AreaSelfAngle,2) + "";
            }
        }

        /// <summary>
        /// New item being composed; it is not in the collection until Apply_Click adds it.
        /// </summary>
        private ICargoAreaInfo Added
        {
            get; set;
        }
        /// <summary>
        /// Existing item being edited in place. Apply_Click checks Added first, so if both are set
        /// the new item is the one saved.
        /// </summary>
        private ICargoAreaInfo Modified
        {
            get; set;
        }
        /// <summary>
        /// With the editor open, picking another item switches the edit to it and drops any unsaved
        /// new item; with it closed, the pick only updates the designer preview.
        /// </summary>
        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also returns when Apply_Click sets SelectedIndex to -1, which raises this event with
            // no selection.
            if (LV.SelectedItem == null) return;
            selectted = LV.SelectedItem as ICargoAreaInfo;
            if (Editor.Visibility==Visibility.Visible)
            {
                if(Added!=null) Added= null;
                ShowSelectted();
                Modified = selectted;
            }
            else RefreshDesigner();
        }
        /// <summary>
        /// Resets every editor field to the defaults used for a new area: 40 by 40 display size,
        /// full 360 limited angle, rigid connection on, no owner type.
        /// </summary>
        public void DefaultShow()
        {
            Common.FindChild<TextBox>(TB_Name).Text = "";
            Common.FindChild<TextBox>(TB_MaxQuality).Text = "0";
            Common.FindChild<TextBox>(TB_MaxQuantily).Text = "0";
            Common.FindChild<TextBox>(TB_LimitedAngle).Text = "360";
            Common.FindChild<CheckBox>(CBX_EnableMaxQuality).IsChecked = false;
            Common.FindChild<CheckBox>(CBX_EnableMaxQuanlity).IsChecked = false;
            Common.FindChild<CheckBox>(CBX_RigidConnection).IsChecked = true;
            Common.FindChild<CheckBox>(CBK_UseRealSize).IsChecked = false;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeWidth = 0;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeHeight = 0;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeLength = 0;
            Common.FindChild<TextBox>(TB_3DYOffset).Text = "0";
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeWidth =40;
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeHeight = 0;
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeLength = 40;
            Common.FindChild<ComboBox>(CB_OwnerType).SelectedIndex = -1;
            Common.FindChild<PointVectorConfig>(PVC_OwnerDot).X = 0;
            Common.FindChild<PointVectorConfig>(PVC_OwnerDot).Y = 0;
            Common.FindChild<TextBox>(TB_Angle).Text = 0 + "";
            Common.FindChild<TextBox>(TB_Distance).Text = 0 + "";
            Common.FindChild<TextBox>(TB_SelfAngle).Text = 0 + "";
            // The parent list is rebuilt each time so it reflects areas added or removed since the
            // last fill.
            if (Common.FindChild<ComboBox>(CB_AreaParent)!=null)
            {
                Common.FindChild<ComboBox>(CB_AreaParent).Items.Clear();
                var children = CargoInfoCollection.Instance.CargoAreaInfos.Select(x=>x.Name).ToList();
                foreach (string child in children)
                {
                    Common.FindChild<ComboBox>(CB_AreaParent).Items.Add(child);
                }
            }
            // Consistent with the zeroed fields: a 40 by 40 area at (130,130) has its centre at
            // (150,150), which is the centre of the handler at (147,147) when the handler is 6
            // wide, so distance 0 puts the area on the owner dot.
            Designer.AreaSize = new Size(40, 40);
            Designer.OwnerDotHandlerPosition = new Point(147, 147);
            Designer.AreaPosition = new Point(130, 130);
            Designer.AreaSelfAngle = 0;
        }
        /// <summary>
        /// Places the selected area in the designer: the handler at OwnerDot plus 147, then the
        /// area at Distance from the handler along Angle, turned by SelfAngle.
        /// </summary>
        public void RefreshDesigner()
        {
            if (selectted == null) return;
            // With UseRealSize the real width and length are converted to pixels by
            // API.ToPixelSize; otherwise the display Size is used as is.
            if (!selectted.UseRealSize) Designer.AreaSize = new Size(selectted.Size.Width, selectted.Size.Length);
            else Designer.AreaSize = new Size(API.ToPixelSize( selectted.RealSize.Width), API.ToPixelSize(selectted.RealSize.Length));
            Designer.OwnerDotHandlerPosition = new Point(selectted.OwnerDot.X+147, selectted.OwnerDot.Y+ 147);
            var angle =GeometryHelper.AngleToRadian(selectted.Angle);
            // Example: OwnerDot (0,0), Angle 0, Distance 50 gives handler (147,147) and roundpos
            // (197,147).
            var roundpos = Designer.OwnerDotHandlerPosition + new Vector(selectted.Distance * Math.Cos(angle), selectted.Distance * Math.Sin(angle));
            double width = 1;
            double length = 1;
            if (!selectted.UseRealSize)
            {
                width = selectted.Size.Width;
                length = selectted.Size.Length;
            }
            else
            {
                width = API.ToPixelSize(selectted.RealSize.Width);
                length = API.ToPixelSize(selectted.RealSize.Length);
            }
            // Only the centring offset is capped at 300; AreaSize above keeps the full value.
            if(width>300)
            {
                width = 300;
            }
            if(length>300)
            {
                length = 300;
            }
            // Subtracting half the size less 3 turns the target point into a top-left corner; for
            // a 40 by 40 area at roundpos (197,147) this gives (180,130).
            Designer.AreaPosition = roundpos - new Vector(width / 2 -3, length / 2 -3);
            Designer.AreaSelfAngle = selectted.SelfAngle;
        }

        /// <summary>
        /// Index 3 is the fourth entry added in Window_Loaded; only then is a parent area offered.
        /// </summary>
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((Common.FindChild<ComboBox>(CB_OwnerType)).SelectedIndex == 3)
                CB_AreaParent.Visibility = Visibility.Visible;
            else CB_AreaParent.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Copies every stored field of selectted into the editor, then calls RefreshDesigner so
        /// the preview matches.
        /// </summary>
        public void ShowSelectted()
        {
            if (selectted == null) return;
            Common.FindChild<TextBox>(TB_Name).Text = selectted.Name;
            Common.FindChild<TextBox>(TB_MaxQuality).Text = selectted.LimitedQuality + "";
            Common.FindChild<TextBox>(TB_MaxQuantily).Text = selectted.LimitedQuanlity + "";
            Common.FindChild<TextBox>(TB_LimitedAngle).Text = selectted.LimitedAngle + "";
            Common.FindChild<CheckBox>(CBX_EnableMaxQuality).IsChecked = selectted.EnableLimitedQuality;
            Common.FindChild<CheckBox>(CBX_EnableMaxQuanlity).IsChecked = selectted.EnableLimitedQuanlity;
            Common.FindChild<CheckBox>(CBX_RigidConnection).IsChecked = selectted.RigidConnection;
            Common.FindChild<CheckBox>(CBK_UseRealSize).IsChecked = selectted.UseRealSize;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeWidth = selectted.RealSize.Width;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeHeight = selectted.RealSize.Height;
            Common.FindChild<CargoSizeConfig>(TB_RealSize).SizeLength = selectted.RealSize.Length;
            Common.FindChild<TextBox>(TB_3DYOffset).Text = selectted._3DYOffset + "";
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeWidth = selectted.Size.Width;
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeHeight = selectted.Size.Height;
            Common.FindChild<CargoSizeConfig>(TB_Size).SizeLength = selectted.Size.Length;
            Common.FindChild<ComboBox>(CB_OwnerType).SelectedIndex = (int)selectted.OwnerType;
            if (selectted.OwnerType == OwnerTypeEnum.CargoArea)
                CB_AreaParent.Visibility = Visibility.Visible;
            else CB_AreaParent.Visibility = Visibility.Collapsed;
            Common.FindChild<PointVectorConfig>(PVC_OwnerDot).X = selectted.OwnerDot.X;
            Common.FindChild<PointVectorConfig>(PVC_OwnerDot).Y = selectted.OwnerDot.Y;
            // The list includes the selected area's own name. A stored parent name no longer among
            // the areas is left unselected instead of being added.
            if (Common.FindChild<ComboBox>(CB_AreaParent) != null)
            {
                Common.FindChild<ComboBox>(CB_AreaParent).Items.Clear();
                var children = CargoInfoCollection.Instance.CargoAreaInfos.Select(x => x.Name).ToList();
                foreach (string child in children)
                {
                    Common.FindChild<ComboBox>(CB_AreaParent).Items.Add(child);
                }
                if (children.Contains(selectted.ParentAreaName))
                    Common.FindChild<ComboBox>(CB_AreaParent).SelectedItem = selectted.ParentAreaName;
            }
            Common.FindChild<TextBox>(TB_Angle).Text = selectted.Angle + "";
            Common.FindChild<TextBox>(TB_SelfAngle).Text = selectted.SelfAngle + "";
            Common.FindChild<TextBox>(TB_Distance).Text = selectted.Distance + "";
            // Any PropertyChanged the designer raises for these assignments reaches
            // Designer_PropertyChanged, which rewrites the owner dot, angle and distance fields
            // with rounded values measured in the designer.
            RefreshDesigner();
        }

        /// <summary>
        /// Opens the editor for a new blank item. The item is only created in memory here;
        /// Apply_Click puts it into the collection.
        /// </summary>
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            Editor.Visibility = Visibility.Visible;
            SecondGrid.ColumnDefinitions[2].Width = new GridLength(280);
            Added = new CargoAreaInfo();
            DefaultShow();
        }

        /// <summary>
        /// Loads the selection into the editor and marks it as the target for Apply_Click; Added is
        /// cleared so Apply does not create a new item instead.
        /// </summary>
        private void Btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            ShowSelectted();
            Editor.Visibility = Visibility.Visible;
            SecondGrid.ColumnDefinitions[2].Width = new GridLength(280);
            Added = null;
            Modified = selectted;
        }

        /// <summary>
        /// Asks for confirmation; answering No leaves everything unchanged. Removal goes through a
        /// cast to CargoAreaInfo because the collection holds that concrete type.
        /// </summary>
        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            if (MessageBox.Show(CoreHelper.Map("确定删除该项该操作不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            CargoInfoCollection.Instance.CargoAreaInfos.Remove(selectted as CargoAreaInfo);
            DefaultShow();
            Editor.Visibility = Visibility.Hidden;
            SecondGrid.ColumnDefinitions[2].Width = new GridLength(0);
        }

        /// <summary>
        /// Writes the editor back into Added or Modified. An empty name stops the save before
        /// anything is changed.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Common.FindChild<TextBox>(TB_Name).Text))
            {
                MessageBox.Show(CoreHelper.Map("名称不可为空"));
                return;
            }
            ICargoAreaInfo cargo = null;
            if (Added!=null)
            {
                cargo = Added;
                // The new item is added before its fields are set; because cargo refers to the
                // same object, the assignments below still reach the listed entry.
                CargoInfoCollection.Instance.CargoAreaInfos.Add(Added as CargoAreaInfo);
            }
            else if(Modified!=null)
            {
                string nameTest = Common.FindChild<TextBox>(TB_Name).Text;
                // Another entry with the same name blocks the save, but finding the entry being
                // edited itself is allowed, so keeping the old name works.
                var existOne = CargoInfoCollection.Instance.CargoAreaInfos.Where(x=>x.Name== nameTest).FirstOrDefault();
                if(existOne!=null&&existOne!=Modified)
                {
                    MessageBox.Show(CoreHelper.Map("名称已存在请更换名称后重试"));
                    return;
                }
                   
                cargo = Modified;
            }
            cargo.Name = Common.FindChild<TextBox>(TB_Name).Text;
            // Numeric fields are assigned only when the text parses, so invalid input keeps the
            // item's previous value; for a new item that means the CargoAreaInfo default.
            if (CoreHelper.isNumber(Common.FindChild<TextBox>(TB_MaxQuality).Text))
                cargo.LimitedQuality = Convert.ToDouble(Common.FindChild<TextBox>(TB_MaxQuality).Text);
            if (CoreHelper.isInteger(Common.FindChild<TextBox>(TB_MaxQuantily).Text))
                cargo.LimitedQuanlity = Convert.ToInt32(Common.FindChild<TextBox>(TB_MaxQuantily).Text);
            if (CoreHelper.isNumber(Common.FindChild<TextBox>(TB_LimitedAngle).Text))
                cargo.LimitedAngle = Convert.ToDouble(Common.FindChild<TextBox>(TB_LimitedAngle).Text);
            cargo.EnableLimitedQuality = Common.FindChild<CheckBox>(CBX_EnableMaxQuality).IsChecked.Value;
            cargo.EnableLimitedQuanlity = Common.FindChild<CheckBox>(CBX_EnableMaxQuanlity).IsChecked.Value;
            cargo.RigidConnection = Common.FindChild<CheckBox>(CBX_RigidConnection).IsChecked.Value;

            // CargoSize takes width, length, height, which differs from the order of the config's
            // properties.
            cargo.Size = new CargoSize(Common.FindChild<CargoSizeConfig>(TB_Size).SizeWidth,
                Common.FindChild<CargoSizeConfig>(TB_Size).SizeLength,
                Common.FindChild<CargoSizeConfig>(TB_Size).SizeHeight);
            var useRealSize = Common.FindChild<CheckBox>(CBK_UseRealSize).IsChecked;
            var realSizeConfig = Common.FindChild<CargoSizeConfig>(TB_RealSize);
            var _3DYOffsetConfig = Common.FindChild<TextBox>(TB_3DYOffset).Text;
            cargo.UseRealSize = useRealSize.Value;
            cargo.RealSize = new CargoSize(realSizeConfig.SizeWidth,
                realSizeConfig.SizeLength,
                realSizeConfig.SizeHeight);
            // Unlike the fields above, an unparsable 3D Y offset is stored as 0 rather than left
            // unchanged.
            cargo._3DYOffset = CoreHelper.isNumber(_3DYOffsetConfig) ? Convert.ToDouble(_3DYOffsetConfig) : 0;
            cargo.OwnerDot = new Point(Common.FindChild<PointVectorConfig>(PVC_OwnerDot).X,
                Common.FindChild<PointVectorConfig>(PVC_OwnerDot).Y);
            if (CoreHelper.isNumber(Common.FindChild<TextBox>(TB_Angle).Text))
                cargo.Angle = Convert.ToDouble(Common.FindChild<TextBox>(TB_Angle).Text);
            if (CoreHelper.isNumber(Common.FindChild<TextBox>(TB_Distance).Text))
                cargo.Distance = Convert.ToDouble(Common.FindChild<TextBox>(TB_Distance).Text);
            if (CoreHelper.isNumber(Common.FindChild<TextBox>(TB_SelfAngle).Text))
                cargo.SelfAngle = Convert.ToDouble(Common.FindChild<TextBox>(TB_SelfAngle).Text);
            // With no owner type or parent chosen, the item's previous value is kept rather than
            // cleared.
            if(Common.FindChild<ComboBox>(CB_OwnerType).SelectedIndex!=-1)
            {
                cargo.OwnerType = (OwnerTypeEnum)Common.FindChild<ComboBox>(CB_OwnerType).SelectedIndex;
            }
            if (Common.FindChild<ComboBox>(CB_AreaParent).SelectedIndex != -1)
            {
                cargo.ParentAreaName = Common.FindChild<ComboBox>(CB_AreaParent).SelectedItem as string;
            }
            Editor.Visibility = Visibility.Hidden;
            SecondGrid.ColumnDefinitions[2].Width = new GridLength(0);
            // Refreshes the preview from selectted before it is cleared, so an edited item is
            // shown with its saved values.
            RefreshDesigner();
            selectted = null;
            Added = null;
            Modified = null;
            // Done last, after the edit state is cleared; the SelectionChanged it raises returns
            // early because nothing is selected.
            LV.SelectedIndex = -1;
        }

        private void CB_OwnerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from routing further before DragMove takes over
            // the mouse until release.
            e.Handled = true;
            DragMove();
            // 以下为修复某些环境下拖动之后，窗口状态遗留为鼠标抓取状态的问题
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }
        /// <summary>
        /// True while Max has stretched the window over the work area; the next Max call restores
        /// from the saved bounds.
        /// </summary>
        public bool MaxFlag
        {
            get; set;
        }
        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggles between filling the work area and the earlier bounds. The state is forced to
        /// Normal first so the Left, Top, Width and Height assignments take effect.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                // Bounds are saved only when expanding, so restoring returns to the size before
                // the last expansion.
                leftPrev = Left;
                topPrev = Top;
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds also filled the work area, it restores to the XAML's 800x600
                // centred. Otherwise the saved bounds are restored.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top &&
                    heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    Left = (SystemParameters.WorkArea.Width / 2) - (Width / 2);
                    Top = (SystemParameters.WorkArea.Height / 2) - (Height / 2);
                }
                else
                {
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }
                MaxFlag = false;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
