/*
 * Edits a model value that holds a collection of DevWithIpInfo entries, each tying a device (an
 * ICommuOwner) to a name, IP and port. On load it fills the list view from the model's List<> or
 * Global.SafeList/SafeListObserverable value, creating an empty collection if none is set, and
 * subscribes to canvas selection; unload unsubscribes. Entries come from the Add button as blank
 * rows or, while the picker toggle is on, from the item picked on the canvas through AddToList.
 * Every add and remove updates the model collection and LV_TCPInfos.Items together, so the two
 * stay in step. Removal acts on currentInfo, which follows the list view's selection.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.View;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.View.Commu
{
    public partial class TCPIPInfoViewer : ParaEditorUserControl
    {
        /// <summary>
        /// Orange background shows the picker toggle as on; the grey brush below shows it as off.
        /// </summary>
        System.Windows.Media.Brush BrushBtnSelectted = CoreHelper.ToBrush("#F08000");
        System.Windows.Media.Brush BrushBtnUnSelectted = CoreHelper.ToBrush("#505050");

        /// <summary>
        /// While true, each single selection on the canvas is passed to AddToList;
        /// Btn_PickerInMap_Click flips it.
        /// </summary>
        public bool PickerEnable { get; set; } = false;

        /// <summary>
        /// Row targeted by Btn_Remove_Click; set from the list view selection and reset to null
        /// after a removal, which makes Remove do nothing until another row is selected.
        /// </summary>
        private DevWithIpInfo currentInfo = null;

        public TCPIPInfoViewer()
        {
            InitializeComponent();
        }

        private void ParaEditorUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;

            // Paired with the unsubscribe in Unloaded; without it, a viewer that has left the
            // screen would keep adding picked items to its model.
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;

            // The GenericTypeArguments count is checked first because GetGenericTypeDefinition
            // throws InvalidOperationException on a non-generic type.
            if (Model.GenericType.GenericTypeArguments.Count() > 0 && Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var selectList = Model.GetValue() as System.Collections.IList;
                if (selectList == null)
                {
                    // Builds an empty collection of the same closed type, e.g. List<DevWithIpInfo>
                    // from GenericType, and stores it so later Add/Remove calls have a target.
                    selectList = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as System.Collections.IList;
                    Model.SetValue(selectList);
                }

                // Cleared before refilling so a second Loaded does not show every row twice.
                LV_TCPInfos.Items.Clear();

                System.Collections.IList infos = Model.GetValue() as System.Collections.IList;
                if (infos != null)
                {
                    foreach (var info in infos)
                    {
                        // Elements of any other type are skipped and never shown.
                        if (info is DevWithIpInfo item)
                        {
                            // Rows are unique by Dev. Entries with a null Dev are each shown.
                            var count = LV_TCPInfos.Items.Cast<DevWithIpInfo>().Where(x => x.Dev == item.Dev).Count();
                            if (count == 0 || item.Dev == null)
                                LV_TCPInfos.Items.Add(item);
                        }
                    }
                }
            }
            else if (Model.GenericType.GenericTypeArguments.Count() > 0 && (Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeList<>) || Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeListObserverable<>)))
            {
                // Held as object because the SafeList types are only reached by enumeration and
                // reflection here, never through IList.
                var selectList = Model.GetValue() as object;
                if (selectList == null)
                {
                    selectList = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as object;
                    Model.SetValue(selectList);
                }

                LV_TCPInfos.Items.Clear();

                System.Collections.IEnumerable infos = Model.GetValue() as System.Collections.IEnumerable;
                if (infos != null)
                {
                    foreach (var info in infos)
                    {
                        if (info is DevWithIpInfo item)
                        {
                            // In this branch, entries without a Dev are each listed; the rest are unique by Dev.
                            if (item.Dev == null)
                                LV_TCPInfos.Items.Add(item);
                            else
                            {
                                var count = LV_TCPInfos.Items.Cast<DevWithIpInfo>().Where(x => x.Dev == item.Dev).Count();
                                if (count == 0)
                                    LV_TCPInfos.Items.Add(item);
                            }
                        }
                    }
                }
            }
        }

        private void Btn_PickerInMap_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Turning the picker on or off needs Create rights, since picking adds entries.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create))
                return;

            if (!PickerEnable)
            {
                PickerEnable = true;

                Btn_PickerInMap.Background = BrushBtnSelectted;
            }
            else
            {
                PickerEnable = false;

                Btn_PickerInMap.Background = BrushBtnUnSelectted;
            }
        }


        private void Btn_Remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Delete))
                return;
            if (currentInfo == null)
                return;

            // Same two collection kinds as in Loaded; any other GenericType leaves the model and
            // the list untouched.
            if (Model.GenericType.GenericTypeArguments.Count() > 0 && Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var selectList = Model.GetValue() as System.Collections.IList;
                if (selectList == null)
                {
                    selectList = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as System.Collections.IList;
                    Model.SetValue(selectList);
                }

                System.Collections.IList infos = Model.GetValue() as System.Collections.IList;
                if (infos != null)
                {
                    infos.Remove(currentInfo);
                    LV_TCPInfos.Items.Remove(currentInfo);

                    currentInfo = null;
                }
            }
            else if (Model.GenericType.GenericTypeArguments.Count() > 0 && (Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeList<>) || Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeListObserverable<>)))
            {
                var selectList = Model.GetValue() as System.Collections.IEnumerable;
                if (selectList == null)
                {
                    selectList = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as System.Collections.IEnumerable;
                    Model.SetValue(selectList);
                }

                System.Collections.IEnumerable infos = Model.GetValue() as System.Collections.IEnumerable;
                if (infos != null)
                {
                    // Looks up a public method named Remove on GenericType; if none is found
                    // nothing is removed and currentInfo stays set.
                    var method = Model.GenericType.GetMethod("Remove");
                    if (method != null)
                    {
                        method.Invoke(infos, new object[] { currentInfo });

                        LV_TCPInfos.Items.Remove(currentInfo);

                        currentInfo = null;
                    }
                }
            }
        }

        private void LV_TCPInfos_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            currentInfo = LV_TCPInfos.SelectedItem as DevWithIpInfo;
        }

        private void Btn_Add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create))
                return;

            // A blank row with no device and Port -1, for the user to fill in.
            var newInfo = new DevWithIpInfo() { Dev = null, Name = "", IP = "", Port = -1 };

            var selectList = Model.GetValue() as System.Collections.IEnumerable;
            // Duplicate check by Name: a new row has an empty Name, so while any row still has an
            // empty Name, pressing Add again adds nothing.
            var count = LV_TCPInfos.Items.Cast<DevWithIpInfo>().Where(x => x.Name == newInfo.Name).Count();
            if (count == 0)
            {
                // Called by reflection so the same code serves List<> and both SafeList types;
                // GenericType must expose a public Add.
                var method = Model.GenericType.GetMethod("Add");
                method.Invoke(selectList, new object[] { newInfo });

                LV_TCPInfos.Items.Add(newInfo);
            }
        }

        /// <summary>
        /// Turns a picked canvas object into an entry, adding it only if no listed row has the same
        /// Dev. Acts only when the model value is enumerable and obj implements ISimpleSerialize;
        /// otherwise nothing happens.
        /// </summary>
        public void AddToList(object obj)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create))
                return;

            if (Model.GetValue() is System.Collections.IEnumerable && obj is ISimpleSerialize simpleSerialize)
            {
                var caption = "";
                // Caption is a mapped kind label followed by the object's name, mark point or
                // default name; types not matched here leave it empty.
                if (obj is ElevatorView evView)
                    caption = CoreHelper.Map("电梯") + (evView.Model as Elevator).ElevatorConfig?.Name;
                else if (obj is StationView stView)
                    caption = CoreHelper.Map("站点") + (stView.Model as IStation).MarkPoint.GetValue().ToString();
                else if (obj is AgvView agvView)
                    caption = "[AGV]" + (agvView.Model as IAgv).Name;
                else if (obj is IPath viewPath)
                    caption = CoreHelper.Map("路径") + viewPath.DefaultName;
                else if (obj is DoorView doorview)
                    caption = CoreHelper.Map("M门光栅") + (doorview.Model as Door).Name;
                else if (obj is SignalGeneratorView sgview)
                    caption = CoreHelper.Map("信号发生器") + (sgview.Model as SignalGenerator).Name;

                // For a drawing, the device is the drawing's Model rather than the view; if that
                // model is not ISimpleSerialize, simpleSerialize and so Dev become null.
                if (obj is SDrawing dw)
                    simpleSerialize = dw?.Model as ISimpleSerialize;

                // Elevators use their ElevatorConfig as the device instead of the view's model.
                if (obj is ElevatorView elevatorView)
                {
                    Elevator evG = elevatorView.Model as Elevator;
                    BradeZo.Modules.ElevatorDir.ElevatorConfigType ElevatorConfig = evG.ElevatorConfig;
                    DevWithIpInfo newInfo = new DevWithIpInfo() { Dev = ElevatorConfig as ICommuOwner ?? null, Name = caption, IP = "", Port = -1 };

                    var dev = Model.GetValue() as System.Collections.IEnumerable;
                    // Compares Dev by reference, so picking the same elevator twice adds one row;
                    // a null Dev is refused if a null-Dev row is already listed.
                    var count = LV_TCPInfos.Items.Cast<DevWithIpInfo>().Where(x => x.Dev == newInfo.Dev).Count();
                    if (count == 0)
                    {
                        var method = Model.GenericType.GetMethod("Add");
                        method.Invoke(dev, new object[] { newInfo });

                        LV_TCPInfos.Items.Add(newInfo);
                    }
                }
                else
                {
                    DevWithIpInfo newInfo = new DevWithIpInfo() { Dev = simpleSerialize as ICommuOwner ?? null, Name = caption, IP = "", Port = -1 };

                    System.Collections.IEnumerable dev = Model.GetValue() as System.Collections.IEnumerable;
                    var count = LV_TCPInfos.Items.Cast<DevWithIpInfo>().Where(x => x.Dev == newInfo.Dev).Count();
                    if (count == 0)
                    {
                        var method = Model.GenericType.GetMethod("Add");
                        method.Invoke(dev, new object[] { newInfo });

                        LV_TCPInfos.Items.Add(newInfo);
                    }
                }
            }
        }

        private void ItemSelecttion_SelectionChanged(object sender, BradeZo.Viewer.View.ItemSelecttion.SelectionChangedEventArgs e)
        {
            if (!PickerEnable)
                return;

            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify))
                return;

            // Only a single selected item is handled, and only for the two collection kinds that
            // Loaded supports.
            if (e.ItemSelecttion.Single != null)
            {
                var type = e.ItemSelecttion.Single.GetType();

                if (Model.GenericType.GenericTypeArguments.Count() > 0 && Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var genericArgumentType = Model.GenericType.GenericTypeArguments[0];

                    AddToList(e.ItemSelecttion.Single);
                }
                else if (Model.GenericType.GenericTypeArguments.Count() > 0 && (Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeList<>) || Model.GenericType.GetGenericTypeDefinition() == typeof(Global.SafeListObserverable<>)))
                {
                    var genericArgumentType = Model.GenericType.GenericTypeArguments[0];

                    AddToList(e.ItemSelecttion.Single);
                }
            }
        }

        private void ParaEditorUserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
        }

        private void TB_IP_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify))
                return;

            var tbx = e.Source as System.Windows.Controls.TextBox;
            var info = tbx.DataContext as DevWithIpInfo;
            // Text that CoreHelper.isIpAddr rejects is blanked in the box.
            if (!CoreHelper.isIpAddr(tbx.Text))
                tbx.Text = "";
        }

        private void TB_Port_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify))
                return;

            var tbx = e.Source as System.Windows.Controls.TextBox;
            var info = tbx.DataContext as DevWithIpInfo;

            // Non-integer port text is reset to "0".
            if (!CoreHelper.isInteger(tbx.Text))
                tbx.Text = "0";
        }

        private void TB_Name_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public static NullToIsReadOnlyConverter NullToIsReadOnlyConverter { get; set; } = new NullToIsReadOnlyConverter();
        public static NullToBackgroundConverter NullToBackgroundConverter { get; set; } = new NullToBackgroundConverter();
        public static NullToBorderThickness NullToBorderThickness { get; set; } = new NullToBorderThickness();
        /// <summary>
        /// Walks up the visual tree from the focused text box to its ListBoxItem and selects it, so
        /// currentInfo follows the row being edited and Remove acts on that row.
        /// </summary>
        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            var tmp = System.Windows.Media.VisualTreeHelper.GetParent(tb);
            while (!(tmp is System.Windows.Controls.ListBoxItem))
            {
                tmp = System.Windows.Media.VisualTreeHelper.GetParent(tmp);
            }

            var lbi = tmp as System.Windows.Controls.ListBoxItem;
            lbi.IsSelected = true;
        }
    }
}
