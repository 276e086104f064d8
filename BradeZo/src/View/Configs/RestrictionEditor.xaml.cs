/*
 * Edits the restrictions attached to whichever path, station or door is first in the canvas
 * selection. On load it binds the device's non-null restrictions to the list, finds the
 * restriction classes by reflection for the type combo box, and follows canvas selection changes,
 * which can swap the edited device. Choosing a type or a listed restriction rebuilds or rebinds
 * one editor control per property, kept in ControlModels. Apply writes those controls into an
 * existing restriction or a new instance, then copies the result by name onto every other selected
 * item of the same kind. Delete removes by name across the same selection.
 */
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// RestrictionEditor.xaml 的交互逻辑
    /// </summary>
    public partial class RestrictionEditor : UserControl
    {
        /// <summary>
        /// Restriction being edited; null means Apply creates a new instance of selecttedType
        /// instead of updating one.
        /// </summary>
        private IRestriction selecttedItem = null;
        /// <summary>
        /// Pairs of display name and restriction class, appended in UserControl_Loaded; used to map
        /// the combo box text to a type and a type back to its text.
        /// </summary>
        List<(string, Type)> dic = new List<(string, Type)>();
        /// <summary>
        /// Type chosen in the combo box; it decides which editor controls are built and what class
        /// Apply instantiates for a new restriction.
        /// </summary>
        private Type selecttedType = null;

        /// <summary>
        /// Device whose Restrictions collection is listed and edited; the canvas selection handler
        /// replaces it, and if it is still null at load the config area closes.
        /// </summary>
        public ICanRestrictionDevive RestrictionDevive { get; set; }
        /// <summary>
        /// Editor controls currently shown, one per editable property; cleared together with
        /// Controls.Children so both stay in step.
        /// </summary>
        private List<RestrictionControlType> ControlModels { get; set; } = new List<RestrictionControlType>();

        /// <summary>
        /// Property and attribute pairs from RestrictionHelper.GetControlsType for selecttedType;
        /// each attribute's ControlType is the control built for that property.
        /// </summary>
        private List<(PropertyInfo, PropertyControlAttribute)> propertiesInfo = null;


        public RestrictionEditor()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (RestrictionDevive == null)
            {
                BradeZo.Model.Global.Canvas.ConfigAreaClose();
                return;
            }
           

            // The collection must exist before it is bound, filtered and subscribed to below.
            if (RestrictionDevive.Restrictions == null)
                RestrictionDevive.Restrictions = new SmartArray<IRestriction>();
            // The filtered query is not itself observable, so Restrictions_CollectionChanged
            // assigns a fresh query whenever the collection changes.
            LV_Restrictions.ItemsSource = this.RestrictionDevive.Restrictions.Where(x => x != null);

            // Only public classes in the restriction namespace whose direct base class is
            // Restriction are offered; a class deriving from a subclass of Restriction fails the
            // BaseType check.
            List<Type> types = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Items.RestrictionType").ToList();
            types = types.Where(x => x.BaseType == typeof(Restriction)).ToList();
            foreach (var item in types)
            {
                this.dic.Add((RestrictionHelper.GetRestrictionTypeName(item), item));
            }
            // The combo box shows names only; dic is what turns a picked name back into a Type.
            var A = types.Select(x => RestrictionHelper.GetRestrictionTypeName(x)).ToList();
            this.CBX_RestrictionType.ItemsSource = A;
            RestrictionDevive.Restrictions.CollectionChanged += Restrictions_CollectionChanged;


            // Runs the handler once with the current selection so the editor shows the device that
            // is already selected, which may replace the one set before load.
            BradeZo.Model.Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
            ItemSelecttion_SelectionChanged(null,new ItemSelecttion.SelectionChangedEventArgs(BradeZo.Model.Global.Canvas.ItemSelecttion));
        }
        /// <summary>
        /// Rebinds the editor to the first selected item when it is a path, or a station or door
        /// whose model implements ICanRestrictionDevive; an empty selection detaches the editor
        /// entirely.
        /// </summary>
        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            // Detaches from the old device's collection first so changes there no longer reset
            // this list.
            if (RestrictionDevive != null)
                RestrictionDevive.Restrictions.CollectionChanged -= Restrictions_CollectionChanged;
            if (e.ItemSelecttion.Count >= 1)
            {
                // Only the first selected item decides which device is edited; the others are
                // reached later by Apply_Click and Delete_Click.
                if (e.ItemSelecttion[0] is IPath || e.ItemSelecttion[0] is StationView || e.ItemSelecttion[0] is DoorView)
                {
                    ICanRestrictionDevive deviceAttribute = null;
                    if (e.ItemSelecttion[0] is IPath path) deviceAttribute = path;
                    else
                    {
                        if (e.ItemSelecttion[0] is StationView station)
                            deviceAttribute = station.Model as ICanRestrictionDevive;
                        else
                        {
                            if (e.ItemSelecttion[0] is DoorView door)
                                deviceAttribute = door.Model as ICanRestrictionDevive;
                        }
                    }

                    if (deviceAttribute != null)
                    {
                        // Clearing the item and type makes the next Apply create a new restriction
                        // unless one is picked from the list.
                        selecttedItem = null;
                        selecttedType = null;
                        RestrictionDevive = deviceAttribute;
                        CBX_RestrictionType.SelectedIndex = -1;
                        if (RestrictionDevive.Restrictions == null)
                            RestrictionDevive.Restrictions = new SmartArray<IRestriction>();
                        this.LV_Restrictions.ItemsSource = this.RestrictionDevive.Restrictions.Where(x => x != null);
                        // With restrictions present only the list selection is cleared; with none,
                        // the property editors from the previous device are removed.
                        if (RestrictionDevive.Restrictions.Count > 0)
                        {
                            LV_Restrictions.SelectedIndex = -1;
                        }
                        else
                        {
                            ControlModels.Clear();
                            Controls.Children.Clear();
                        }
                        RestrictionDevive.Restrictions.CollectionChanged += Restrictions_CollectionChanged;
                    }
                }
            }
            else
            {
                // With nothing selected no device is edited, so every piece of editor state is
                // reset.
                this.LV_Restrictions.ItemsSource = null;
                selecttedItem = null;
                selecttedType = null;
                RestrictionDevive = null;
                CBX_RestrictionType.SelectedIndex = -1;
                LV_Restrictions.SelectedIndex = -1;
                ControlModels.Clear();
                Controls.Children.Clear();
            }
        }


        /// <summary>
        /// Reassigns a new filtered query so the list re-enumerates after items are added or
        /// removed.
        /// </summary>
        private void Restrictions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (RestrictionDevive != null)
                this.LV_Restrictions.ItemsSource = this.RestrictionDevive.Restrictions.Where(x => x != null);
        }

        /// <summary>
        /// Returns the name when it is non-empty and unused, or any non-empty name unchanged; for
        /// an empty name it builds the next numbered default from the mapped prefix.
        /// </summary>
        public string GetName(SmartArray<IRestriction> list, string name)
        {
            var A = list.Where(x => x.Name == name).FirstOrDefault();
            if (A == null && name != "") return name;
            else if (name == "")
            {
                try
                {
                    // Suffixes are sorted by length, then by text, so digits order numerically:
                    // suffixes 1, 2 and 10 sort as 1, 2, 10, the last is 10, and the result is the
                    // prefix followed by 11.
                    var data = list.Where(x => x.Name.StartsWith(BradeZo.Viewer.View.CoreHelper.Map("M未命名"))).Select(x => x.Name).ToList();
                    data = data.OrderBy(x => x.Substring(BradeZo.Viewer.View.CoreHelper.Map("M未命名").Length).Length).ThenBy(x => x.Substring(BradeZo.Viewer.View.CoreHelper.Map("M未命名").Length)).Select(x => x.Substring(BradeZo.Viewer.View.CoreHelper.Map("M未命名").Length)).ToList();
                    if (data.Count == 0) return BradeZo.Viewer.View.CoreHelper.Map("M未命名1");
                    // A non-numeric last suffix makes Convert.ToInt32 throw, and the catch then
                    // returns the empty name unchanged.
                    int index = Convert.ToInt32(data.LastOrDefault());
                    return BradeZo.Viewer.View.CoreHelper.Map("M未命名") + (index + 1).ToString();
                }
                catch
                {
                    return name;
                }
            }
            else return name;

        }
        /// <summary>
        /// Applies the editor to the selected restriction, or creates a new one of selecttedType,
        /// then propagates it to the other selected items of the same kind.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (RestrictionDevive == null) return;
            if (selecttedItem != null)
            {
                // Each control writes its property value from the UI into the edited restriction.
                foreach (var item in ControlModels)
                {
                    item.Restriction = selecttedItem;
                    item.SetValue();
                }
            }
            else
            {
                if (selecttedType == null)
                {
                    MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("请先选择附加配置种类"));
                    return;
                }
                // An empty name is replaced by a generated one; if generation fails and it stays
                // empty, the fallback name on the next line is what gets checked.
                if (TB_Name.Text == "")
                {
                    TB_Name.Text = GetName(this.RestrictionDevive.Restrictions, TB_Name.Text);
                }
                // Names act as keys across devices, so a new restriction may not reuse an existing
                // name on this device.
                IRestriction item = this.RestrictionDevive.Restrictions.Where(x => x.Name == (string.IsNullOrEmpty(TB_Name.Text) ? BradeZo.Viewer.View.CoreHelper.Map("未命名") : TB_Name.Text)).FirstOrDefault();
                if (item != null)
                {
                    MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("存在同名的附加配置请选择未使用的名称"));
                    return;
                }

                // The type needs a parameterless constructor; the controls fill the instance
                // before it is added, and Owner is set after the add.
                item = Activator.CreateInstance(selecttedType) as IRestriction;
                foreach (var model in ControlModels)
                {
                    model.Restriction = item;
                    model.SetValue();
                }
                this.RestrictionDevive.Restrictions.Add(item);
                item.Owner = this.RestrictionDevive;
                selecttedItem = item;
            }
            // Other selected items are matched by the name held before this Apply, so a rename
            // here still finds their copies; for a new instance this is the name its constructor
            // set.
            string originName = selecttedItem.Name;
            selecttedItem.Name = string.IsNullOrEmpty(TB_Name.Text) ? BradeZo.Viewer.View.CoreHelper.Map("未命名") : TB_Name.Text;
            selecttedItem.Enable = CBK_Enable.IsChecked.Value;
            selecttedItem.Global = CBK_Global.IsChecked.Value;
            // Propagation follows the kind of the first selected item, and only items of that kind
            // are updated.
            if ((BradeZo.Model.Global.Canvas.ItemSelecttion.Count > 0 && BradeZo.Model.Global.Canvas.ItemSelecttion[0] is IPath) || BradeZo.Model.Global.Canvas.ItemSelecttion[0] is StationView || BradeZo.Model.Global.Canvas.ItemSelecttion[0] is DoorView)
            {

                if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is IPath)
                {
                    List<ISelectionDrawing> pathes = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is IPath).ToList();
                    foreach (ISelectionDrawing model in pathes)
                    {
                        // The edited device was already updated above, so it is skipped.
                        if (model == RestrictionDevive) continue;
                        ICanRestrictionDevive reciver = model as ICanRestrictionDevive;
                        var item = reciver.Restrictions.Where(x => x.Name == originName).FirstOrDefault();

                        // A device without a same-named restriction receives a clone owned by it;
                        // an existing one receives the edited state through CopyTo.
                        if (item == null)
                        {
                            IRestriction res = selecttedItem.Clone();
                            reciver.Restrictions.Add(res);
                            res.Owner = reciver;
                        }
                        else
                            selecttedItem.CopyTo(item);
                        (model as ISDrawing)?.SafeInvalidate();
                    }
                }
                else
                {
                    if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is StationView)
                    {
                        List<IStation> stations = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().Select(x => x.Model).Cast<IStation>().ToList();
                        foreach (IStation model in stations)
                        {
                            // Same skip, clone and copy rule as for paths, applied to station
                            // models.
                            if (model == RestrictionDevive) continue;
                            ICanRestrictionDevive reciver = model;
                            var item = reciver.Restrictions.Where(x => x.Name == originName).FirstOrDefault();

                            if (item == null)
                            {
                                IRestriction res = selecttedItem.Clone();
                                reciver.Restrictions.Add(res);
                                res.Owner = reciver;
                            }
                            else
                                selecttedItem.CopyTo(item);
                            model.View.SafeInvalidate();
                        }
                    }
                    else
                    {
                        if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is DoorView)
                        {
                            List<Door> doors = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is DoorView).Cast<DoorView>().Select(x => x.Model).Cast<Door>().ToList();
                            foreach (Door model in doors)
                            {
                                // Same skip, clone and copy rule as for paths, applied to door
                                // models.
                                if (model == RestrictionDevive) continue;
                                ICanRestrictionDevive reciver = model;
                                var item = reciver.Restrictions.Where(x => x.Name == originName).FirstOrDefault();

                                if (item == null)
                                {
                                    IRestriction res = selecttedItem.Clone();
                                    reciver.Restrictions.Add(res);
                                    res.Owner = reciver;
                                }
                                else
                                    selecttedItem.CopyTo(item);
                                model.View.SafeInvalidate();
                            }
                        }
                    }
                }

            }
            (RestrictionDevive as ISDrawing)?.SafeInvalidate();
            (RestrictionDevive as Station)?.View.SafeInvalidate();
            (RestrictionDevive as Door)?.View.SafeInvalidate();
        }
        /// <summary>
        /// Closes the config area; subscriptions are released in UserControl_Unloaded.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Global.Canvas.ConfigAreaClose();
        }

        /// <summary>
        /// Resets the editor so the next Apply creates a new restriction from a freshly chosen
        /// type.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            selecttedItem = null;
            selecttedType = null;
            TB_Name.Text = "";
            CBX_RestrictionType.SelectedIndex = -1;
            LV_Restrictions.SelectedIndex = -1;
            ControlModels.Clear();
            Controls.Children.Clear();
        }

        /// <summary>
        /// Deletes the selected restriction from the edited device and removes same-named
        /// restrictions from the other selected items of the same kind.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {

            // Only a restriction picked from the list can be deleted.
            if (selecttedItem == null) return;
            if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is IPath)
            {
                List<ISelectionDrawing> pathes = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is IPath).ToList();
                foreach (ISelectionDrawing model in pathes)
                {
                    if (model == RestrictionDevive) continue;
                    ICanRestrictionDevive reciver = model as ICanRestrictionDevive;
                    // Matching uses the current name, which must still be read here before the
                    // selecttedItem reference is cleared.
                    var item = reciver.Restrictions.Where(x => x.Name == selecttedItem.Name).FirstOrDefault();
                    if (item != null)
                        reciver.Restrictions.Remove(item);
                    (model as ISDrawing)?.SafeInvalidate();
                }
            }
            else
            {
                if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is StationView)
                {
                    List<IStation> stations = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().Select(x => x.Model).Cast<IStation>().ToList();
                    foreach (IStation model in stations)
                    {
                        if (model == RestrictionDevive) continue;
                        ICanRestrictionDevive reciver = model;
                        var item = reciver.Restrictions.Where(x => x.Name == selecttedItem.Name).FirstOrDefault();
                        if (item != null)
                            reciver.Restrictions.Remove(item);
                        model.View.SafeInvalidate();
                    }
                }
                else
                {
                    if (BradeZo.Model.Global.Canvas.ItemSelecttion[0] is DoorView)
                    {
                        List<Door> doors = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is DoorView).Cast<DoorView>().Select(x => x.Model).Cast<Door>().ToList();
                        foreach (Door model in doors)
                        {
                            if (model == RestrictionDevive) continue;
                            ICanRestrictionDevive reciver = model;
                            var item = reciver.Restrictions.Where(x => x.Name == selecttedItem.Name).FirstOrDefault();
                            if (item != null)
                                reciver.Restrictions.Remove(item);
                            model.View.SafeInvalidate();
                        }
                    }
                }
            }

            // The edited device is handled after the loop because the loop skips it.
            RestrictionDevive.Restrictions.Remove(selecttedItem);
            selecttedItem = null;
            selecttedType = null;
            (RestrictionDevive as ISDrawing)?.SafeInvalidate();
            (RestrictionDevive as Station)?.View.SafeInvalidate();
            (RestrictionDevive as Door)?.View.SafeInvalidate();
            TB_Name.Text = "";
            // Setting SelectedIndex to -1 makes the combo handler return early on its null check,
            // so the editor controls are left in place.
            CBK_Enable.IsChecked = true;
            CBX_RestrictionType.SelectedIndex = -1;
        }

        /// <summary>
        /// Loads the picked restriction into the name, checkbox and type fields, and points the
        /// editor controls at it.
        /// </summary>
        private void LV_Restrictions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as after SelectedIndex is set to -1, leaves the current
            // editor state untouched.
            if (this.LV_Restrictions.SelectedItem == null) return;
            // selecttedItem is set before the combo box changes, so the type handler sees matching
            // types and rebuilds controls bound to this item instead of showing the type-change
            // error.
            selecttedItem = LV_Restrictions.SelectedItem as Restriction;
            TB_Name.Text = selecttedItem.Name;
            CBK_Enable.IsChecked = selecttedItem.Enable;
            CBK_Global.IsChecked = selecttedItem.Global;
            // An unknown type yields the default tuple, whose null name clears the combo box.
            this.CBX_RestrictionType.SelectedItem = dic.Where(x => x.Item2 == selecttedItem.GetType()).FirstOrDefault().Item1;
            // When the type is unchanged the combo box raises no event, so the existing controls
            // are pointed at the new item and reloaded here.
            if (selecttedItem != null && selecttedType == selecttedItem.GetType())
            {
                if (ControlModels != null)
                {
                    foreach (var item in ControlModels)
                    {
                        item.Restriction = selecttedItem;
                        item.RefreshValue();
                    }
                }
            }
        }
        /// <summary>
        /// Stops following canvas selection once the control leaves the visual tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
        }

        /// <summary>
        /// Rebuilds the property editors for the chosen type, or rejects a type change for a
        /// restriction that already exists.
        /// </summary>
        private void CBX_RestrictionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.CBX_RestrictionType.SelectedItem == null) return;
            string typeName = this.CBX_RestrictionType.SelectedItem as string;
            // An unmatched name yields the default tuple, so selecttedType becomes null.
            this.selecttedType = dic.Where(x => x.Item1 == typeName).FirstOrDefault().Item2;
            if (selecttedItem != null && selecttedType != selecttedItem.GetType())
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("无法更改附加配置类型请先删除该项目然后重新创建"));
                // The handler is detached while the old type name is restored so the revert does
                // not re-enter this method.
                this.CBX_RestrictionType.SelectionChanged -= CBX_RestrictionType_SelectionChanged;
                this.CBX_RestrictionType.SelectedItem = RestrictionHelper.GetRestrictionTypeName(selecttedItem.GetType());
                this.CBX_RestrictionType.SelectionChanged += CBX_RestrictionType_SelectionChanged;
                this.selecttedType = selecttedItem.GetType();
                return;
            }
            else
            {
                propertiesInfo = RestrictionHelper.GetControlsType(selecttedType);
                ControlModels.Clear();
                Controls.Children.Clear();
                // One control is built per property: the attribute's ControlType is instantiated,
                // added to the panel, given its property, restriction and device, and then loads
                // its value.
                foreach (var item in propertiesInfo)
                {
                    PropertyInfo info = item.Item1;
                    PropertyControlAttribute attribute = item.Item2;
                    Type type = attribute.ControlType;
                    RestrictionControlType control = Activator.CreateInstance(type) as RestrictionControlType;
                    Controls.Children.Add(control);
                    control.PropertyInfo = info;
                    // For a new restriction this is null; Apply_Click sets the real instance
                    // before calling SetValue.
                    control.Restriction = selecttedItem;
                    control.Device = RestrictionDevive;
                    ControlModels.Add(control);
                    control.RefreshValue();
                }
            }
        }
    }
}
