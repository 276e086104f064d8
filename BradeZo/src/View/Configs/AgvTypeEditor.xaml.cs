/*
 * Provides an editor for AGV types: a list of the types kept in Global.Instance.AgvTypes, form
 * fields for one type, and a Designer canvas that draws the type's footprint with draggable
 * rotate-centre and sensor-centre handles. Selecting a list entry copies its values into the
 * fields and the Designer. Apply writes the fields back into the selected type, or creates and
 * adds a new type when none is selected. The field selecttedItem carries the current target
 * between these handlers, and each handler that reads or changes data first checks a separate
 * authority right.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// AgvTypeEditor.xaml 的交互逻辑
    /// </summary>
    public partial class AgvTypeEditor : UserControl
    {
        public AgvTypeEditor()
        {
            InitializeComponent();

        }
        /// <summary>
        /// The list binding and the Designer subscription are set up on Loaded rather than in the
        /// constructor. The binding is OneWay, so the list only shows the collection and does not
        /// write anything back to it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LV_AgvTypes.SetBinding(ListView.ItemsSourceProperty, new Binding("AgvTypes") { Source = Global.Instance, Mode = BindingMode.OneWay });
            Designer.PropertyChanged += Designer_PropertyChanged;
        }

        /// <summary>
        /// Turns a dragged handle into world offsets shown in the text fields. It subtracts 145
        /// from each pixel coordinate, the same constant that is added when the handles are placed,
        /// so a handle placed from offset 0 reads back as 0. For example, X = 165 gives
        /// ToWorldSize(20), rounded to two decimals. Only the text changes here; the AgvType is not
        /// updated until Apply.
        /// </summary>
        private void Designer_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RotateCenterDotHandlerPosition")
            {
                Point p = Designer.RotateCenterDotHandlerPosition;
                Common.FindChild<TextBox>(TB_RotateCenterH)!.Text = Math.Round(API.ToWorldSize(p.X - 145), 2).ToString();
                Common.FindChild<TextBox>(TB_RotateCenterV)!.Text = Math.Round(API.ToWorldSize(p.Y - 145), 2).ToString();
            }
            if (e.PropertyName == "SensorCenterDotHandlerPosition")
            {
                Point p = Designer.SensorCenterDotHandlerPosition;
                Common.FindChild<TextBox>(TB_SensorCenterH)!.Text = Math.Round(API.ToWorldSize(p.X - 145), 2).ToString();
                Common.FindChild<TextBox>(TB_SensorCenterV)!.Text = Math.Round(API.ToWorldSize(p.Y - 145), 2).ToString();
            }
        }

        /// <summary>
        /// Any handler that sets SelectedItem to null, such as Add_Click, also lands here, and the
        /// null check below stops it before the fields are touched.
        /// </summary>
        private void LV_AgvTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Needs the Read right. The third argument is passed as true on every check in this
            // class.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read, true)) return;

            if (LV_AgvTypes.SelectedItem == null)
                return;

            // Remembering the selection here is what makes a later Apply edit this type instead of
            // creating a new one.
            selecttedItem = LV_AgvTypes.SelectedItem as AgvType;

            Common.FindChild<TextBox>(TB_Name)!.Text = selecttedItem.Name;
            Common.FindChild<TextBox>(TB_Description)!.Text = selecttedItem.Description;

            Common.FindChild<CheckBox>(CBK_SupportRotate)!.IsChecked = selecttedItem.SupportRotate;
            Common.FindChild<CheckBox>(CBK_SupportOffset)!.IsChecked = selecttedItem.SupportOffset;
            Common.FindChild<CheckBox>(CBK_AnyAngleRotate)!.IsChecked = selecttedItem.AnyAngleRotate;
            Common.FindChild<CheckBox>(CBK_AnyDirectionOffset)!.IsChecked = selecttedItem.AnyDirectionOffset;
            Common.FindChild<CheckBox>(CBK_SupportOneDirection)!.IsChecked = selecttedItem.OneDirectionDev;
            Common.FindChild<CheckBox>(CBK_SupportSwing)!.IsChecked = selecttedItem.SupportSwing;
            Common.FindChild<CheckBox>(CBK_CanBePush)!.IsChecked = selecttedItem.CanBePush;

            Common.FindChild<TextBox>(TB_MaxTurnAngle)!.Text = selecttedItem.MaxTurnAngle.ToString();
            Common.FindChild<TextBox>(TB_NavigateDepth)!.Text = selecttedItem.NavigateDepth.ToString();
            Common.FindChild<TextBox>(TB_MaxNavigateTime)!.Text = selecttedItem.MaxNavigateTime.ToString();
            Common.FindChild<TextBox>(TB_FrontPBSLength)!.Text = selecttedItem.FrontPBSLength.ToString();
            Common.FindChild<TextBox>(TB_BackPBSLength)!.Text = selecttedItem.BackPBSLength.ToString();
            Common.FindChild<TextBox>(TB_Width)!.Text = selecttedItem.Width.ToString();
            Common.FindChild<TextBox>(TB_Height)!.Text = selecttedItem.Height.ToString();
            Common.FindChild<TextBox>(TB_SpeedGain)!.Text = selecttedItem.SpeedGain.ToString();

            // Offsets are shown as stored, without the two-decimal rounding that
            // Designer_PropertyChanged applies to dragged values.
            Common.FindChild<TextBox>(TB_RotateCenterH)!.Text = selecttedItem.RotateOffsetH.ToString();
            Common.FindChild<TextBox>(TB_RotateCenterV)!.Text = selecttedItem.RotateOffsetV.ToString();
            Common.FindChild<TextBox>(TB_SensorCenterH)!.Text = selecttedItem.SensorOffsetH.ToString();
            Common.FindChild<TextBox>(TB_SensorCenterV)!.Text = selecttedItem.SensorOffsetV.ToString();

            // World sizes are converted to pixels, and the footprint is centred on the point (150,
            // 150). For example, a footprint 100 px wide gets X = 150 - 50 = 100.
            Designer.OwnerSize = new Size(API.ToPixelSize(selecttedItem.Width), API.ToPixelSize(selecttedItem.Height));
            Designer.OwnerPosition = new Point(300 / 2 - Designer.OwnerSize.Width / 2, 300 / 2 - Designer.OwnerSize.Height / 2);
            // Adds 145 to each pixel offset, the inverse of the subtraction in
            // Designer_PropertyChanged.
            Designer.RotateCenterDotHandlerPosition = new Point(API.ToPixelSize(selecttedItem.RotateOffsetH) + 145, API.ToPixelSize(selecttedItem.RotateOffsetV) + 145);
            Designer.SensorCenterDotHandlerPosition = new Point(API.ToPixelSize(selecttedItem.SensorOffsetH) + 145, API.ToPixelSize(selecttedItem.SensorOffsetV) + 145);
        }

        /// <summary>
        /// Checks the Modify right even when the click creates a new type rather than editing one.
        /// The steps run in order: validate the name, then either update the selected type or build
        /// and add a new one, then redraw the Designer from the stored values.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify, true)) return;

            // An empty name is rejected before any value is written, so nothing changes on this
            // path.
            if (Common.FindChild<TextBox>(TB_Name)!.Text == "")
            {
                MessageBox.Show(CoreHelper.Map("必须配置分类名称"));
                return;
            }
            // This applies to a new type and when an existing type's name is changed. Keeping the
            // same name passes.
            if ((selecttedItem == null || selecttedItem.Name != Common.FindChild<TextBox>(TB_Name)!.Text) && Global.Instance.AgvTypes.Where(x => x.Name == Common.FindChild<TextBox>(TB_Name)!.Text).Count() > 0)
            {
                MessageBox.Show(CoreHelper.Map("分类名称不能相同"));
                return;
            }

            // Checkbox states are copied unconditionally. Each numeric field is parsed and written
            // only if parsing succeeds, so text that does not parse leaves that property
            // unchanged.
            if (selecttedItem != null)
            {
                selecttedItem.Name = Common.FindChild<TextBox>(TB_Name)!.Text;
                selecttedItem.Description = Common.FindChild<TextBox>(TB_Description)!.Text;

                selecttedItem.SupportRotate = Common.FindChild<CheckBox>(CBK_SupportRotate)!.IsChecked!.Value;
                selecttedItem.SupportOffset = Common.FindChild<CheckBox>(CBK_SupportOffset)!.IsChecked!.Value;
                selecttedItem.OneDirectionDev = Common.FindChild<CheckBox>(CBK_SupportOneDirection)!.IsChecked!.Value;
                selecttedItem.SupportSwing = Common.FindChild<CheckBox>(CBK_SupportSwing)!.IsChecked!.Value;
                selecttedItem.CanBePush = Common.FindChild<CheckBox>(CBK_CanBePush)!.IsChecked!.Value;
                selecttedItem.AnyAngleRotate = Common.FindChild<CheckBox>(CBK_AnyAngleRotate)!.IsChecked!.Value;
                selecttedItem.AnyDirectionOffset = Common.FindChild<CheckBox>(CBK_AnyDirectionOffset)!.IsChecked!.Value;


                double? value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_MaxTurnAngle)!.Text);
                if (value != null) selecttedItem.MaxTurnAngle = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_FrontPBSLength)!.Text);
                if (value != null) selecttedItem.FrontPBSLength = value.Value;
                // NavigateDepth goes through ToInteger, and the result is cast to int because the
                // shared variable value is a double?.
                value = CoreHelper.ToInteger(Common.FindChild<TextBox>(TB_NavigateDepth)!.Text);
                if (value != null) selecttedItem.NavigateDepth = (int)value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_MaxNavigateTime)!.Text);
                if (value != null) selecttedItem.MaxNavigateTime = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_BackPBSLength)!.Text);
                if (value != null) selecttedItem.BackPBSLength = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_Width)!.Text);
                if (value != null) selecttedItem.Width = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_Height)!.Text);
                if (value != null) selecttedItem.Height = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SpeedGain)!.Text);
                if (value != null) selecttedItem.SpeedGain = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_RotateCenterH)!.Text);
                if (value != null) selecttedItem.RotateOffsetH = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_RotateCenterV)!.Text);
                if (value != null) selecttedItem.RotateOffsetV = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SensorCenterH)!.Text);
                if (value != null) selecttedItem.SensorOffsetH = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SensorCenterV)!.Text);
                if (value != null) selecttedItem.SensorOffsetV = value.Value;
            }
            else
            {
                AgvType type = new AgvType();
                type.Name = Common.FindChild<TextBox>(TB_Name)!.Text;
                type.Description = Common.FindChild<TextBox>(TB_Description)!.Text;

                type.SupportRotate = Common.FindChild<CheckBox>(CBK_SupportRotate)!.IsChecked!.Value;
                type.SupportOffset = Common.FindChild<CheckBox>(CBK_SupportOffset)!.IsChecked!.Value;
                type.OneDirectionDev = Common.FindChild<CheckBox>(CBK_SupportOneDirection)!.IsChecked!.Value;
                type.SupportSwing = Common.FindChild<CheckBox>(CBK_SupportSwing)!.IsChecked!.Value;
                type.CanBePush = Common.FindChild<CheckBox>(CBK_CanBePush)!.IsChecked!.Value;
                type.AnyAngleRotate = Common.FindChild<CheckBox>(CBK_AnyAngleRotate)!.IsChecked!.Value;
                type.AnyDirectionOffset = Common.FindChild<CheckBox>(CBK_AnyDirectionOffset)!.IsChecked!.Value;

                double? value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_MaxTurnAngle)!.Text);
                if (value != null) type.MaxTurnAngle = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_FrontPBSLength)!.Text);
                if (value != null) type.FrontPBSLength = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_BackPBSLength)!.Text);
                if (value != null) type.BackPBSLength = value.Value;
                value = CoreHelper.ToInteger(Common.FindChild<TextBox>(TB_NavigateDepth)!.Text);
                if (value != null) type.NavigateDepth = (int)value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_MaxNavigateTime)!.Text)!;
                if (value != null) type.MaxNavigateTime = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_Width)!.Text);
                if (value != null) type.Width = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_Height)!.Text);
                if (value != null) type.Height = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SpeedGain)!.Text);
                if (value != null) type.SpeedGain = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_RotateCenterH)!.Text);
                if (value != null) type.RotateOffsetH = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_RotateCenterV)!.Text);
                if (value != null) type.RotateOffsetV = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SensorCenterH)!.Text);
                if (value != null) type.SensorOffsetH = value.Value;
                value = CoreHelper.ToDouble(Common.FindChild<TextBox>(TB_SensorCenterV)!.Text);
                if (value != null) type.SensorOffsetV = value.Value;

                // Adding the type to the shared collection is what makes it appear in the bound
                // list.
                Global.Instance.AgvTypes.Add(type);

                // Pointing selecttedItem at the new type means the next Apply edits it instead of
                // adding another entry with the same name.
                selecttedItem = type;
            }

            // The Designer is redrawn from the stored values, not the raw text, so it matches what
            // was actually saved after any parse failures.
            Designer.OwnerSize = new Size(API.ToPixelSize(selecttedItem.Width), API.ToPixelSize(selecttedItem.Height));
            Designer.OwnerPosition = new Point(300 / 2 - Designer.OwnerSize.Width / 2, 300 / 2 - Designer.OwnerSize.Height / 2);
            Designer.RotateCenterDotHandlerPosition = new Point(API.ToPixelSize(selecttedItem.RotateOffsetH) + 145, API.ToPixelSize(selecttedItem.RotateOffsetV) + 145);
            Designer.SensorCenterDotHandlerPosition = new Point(API.ToPixelSize(selecttedItem.SensorOffsetH) + 145, API.ToPixelSize(selecttedItem.SensorOffsetV) + 145);
        }

        /// <summary>
        /// Leaves the editor without applying anything. Values typed since the last Apply stay only
        /// in the fields.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }

        /// <summary>
        /// Needs the Create right. Clears the selection and fills the form with starting values, so
        /// the next Apply takes the creation branch.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create, true)) return;

            // Setting SelectedItem to null raises SelectionChanged, which returns at its null
            // check and leaves these fields alone.
            LV_AgvTypes.SelectedItem = null;
            Common.FindChild<TextBox>(TB_Name)!.Text = "";
            Common.FindChild<TextBox>(TB_Description)!.Text = "";

            Common.FindChild<CheckBox>(CBK_SupportRotate)!.IsChecked = false;
            Common.FindChild<CheckBox>(CBK_SupportOffset)!.IsChecked = false;
            Common.FindChild<CheckBox>(CBK_SupportOneDirection)!.IsChecked = false;
            // Only SupportSwing and CanBePush start checked; the other options start unchecked.
            Common.FindChild<CheckBox>(CBK_SupportSwing)!.IsChecked = true;
            Common.FindChild<CheckBox>(CBK_CanBePush)!.IsChecked = true;
            Common.FindChild<CheckBox>(CBK_AnyAngleRotate)!.IsChecked = false;
            Common.FindChild<CheckBox>(CBK_AnyDirectionOffset)!.IsChecked = false;

            // TB_NavigateDepth and TB_MaxNavigateTime are not reset here, so they keep the text
            // last shown. The Designer is also not redrawn.
            Common.FindChild<TextBox>(TB_MaxTurnAngle)!.Text = "30";
            Common.FindChild<TextBox>(TB_FrontPBSLength)!.Text = "2.0";
            Common.FindChild<TextBox>(TB_BackPBSLength)!.Text = "0.5";
            Common.FindChild<TextBox>(TB_Width)!.Text = "1.0";
            Common.FindChild<TextBox>(TB_Height)!.Text = "1.8";
            Common.FindChild<TextBox>(TB_SpeedGain)!.Text = "1.0";
            Common.FindChild<TextBox>(TB_RotateCenterH)!.Text = "0";
            Common.FindChild<TextBox>(TB_RotateCenterV)!.Text = "0";
            Common.FindChild<TextBox>(TB_SensorCenterH)!.Text = "0";
            Common.FindChild<TextBox>(TB_SensorCenterV)!.Text = "0";

            LV_AgvTypes.SelectedIndex = -1;
            // Null here is the signal Apply_Click uses to create a new type.
            selecttedItem = null;
        }

        /// <summary>
        /// Needs the Delete right. Removes the selected type from the shared collection and clears
        /// selecttedItem. The form fields keep their text, so pressing Apply next would add them
        /// back as a new type.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete, true)) return;

            if (selecttedItem == null) return;

            Global.Instance.AgvTypes.Remove(selecttedItem);
            selecttedItem = null;
        }

        /// <summary>
        /// Holds the AgvType being edited, or null when the next Apply should create a new one. It
        /// is set by selection, by Apply after creating a type, and cleared by Add and Delete.
        /// </summary>
        private AgvType? selecttedItem = null;
    }
}
