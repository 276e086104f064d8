/*
 * Lets a user attach toys to a drawing item and bind each toy to one of the item's properties. On
 * load it collects the widget properties of the drawing and its Model, then lists every public
 * class in the Toys namespace whose static Info is enabled. Add creates a toy from the chosen Info
 * and stores it in Parent.AttachToys, and RefreshToys rebuilds the attached list and the preview
 * from that collection. Selecting an attached toy fills the property and mode lists, and the later
 * handlers write the choices into that toy's BindingInfo. UserControl_Loaded must run first, since
 * only it fills WidgetList and GWidgetList.
 */
using BradeZo.Modules.Property;
using BradeZo.Viewer.View.Toys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BradeZo.Viewer.View;
/// <summary>
/// ToysSelecttor.xaml 的交互逻辑
/// </summary>
public partial class ToysSelecttor : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public Action Exit { get; set; }
    /// <summary>
    /// Each global property is paired with the object it was found on, the drawing or its Model,
    /// which becomes BindingInfo.Object when chosen.
    /// </summary>
    List<Tuple<IGlobalProperty, object>> GWidgetList = new List<Tuple<IGlobalProperty, object>>();
    /// <summary>
    /// Holds the reflected property, its WidgetsAttribute, which lists the toy types allowed to
    /// bind to it, and the object that owns it.
    /// </summary>
    List<Tuple<PropertyInfo, WidgetsAttribute, object>> WidgetList = new();
    /// <summary>
    /// Last item picked in the available list; Add instantiates its type.
    /// </summary>
    ToysInfoShow SelecttedInfo = null;
    /// <summary>
    /// Last item picked in the attached list; every binding handler edits its Toy's BindingInfo.
    /// </summary>
    ToysInfoShow SelecttedAddedInfo = null;
    IGlobalProperty selecttedGPropertyInfo = null;
    PropertyInfo selecttedPropertyInfo = null;
    BindingInfo.BindingPair selecttedPair = null;

    public ToysSelecttor()
    {
        InitializeComponent();
    }


    /// <summary>
    /// The drawing item being edited.
    /// </summary>
    public SDrawing Parent { get; set; }

    /// <summary>
    /// The global config area is closed first, then Exit runs if a caller set it.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e)
    {
        BradeZo.Model.Global.Canvas.ConfigAreaClose();
        if (Exit != null)
            Exit();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // 加载所有可用的工具集
        if (Parent != null)
        {
            // 添加小部件属性
            var list = BradeZo.Viewer.View.Toys.AttachToy.GetWidgetProperty(Parent.GetType());
            // Drawing properties go in before Model properties, so when both define a name, the
            // first-match lookups choose the drawing's.
            foreach (var tuple in list)
            {
                WidgetList.Add(new Tuple<PropertyInfo, WidgetsAttribute, object>(tuple.Item1, tuple.Item2, Parent));
            }
            var list2 = BradeZo.Viewer.View.Toys.AttachToy.GetWidgetProperty(Parent.Model.GetType());
            foreach (var tuple in list2)
            {
                WidgetList.Add(new Tuple<PropertyInfo, WidgetsAttribute, object>(tuple.Item1, tuple.Item2, Parent.Model));
            }

            // Global properties are searched only when no entry in WidgetList has the chosen name.
            var list3 = GlobalPropertyHelper.GetWidgetProperty(Parent.GetType());
            foreach (var p in list3)
            {
                GWidgetList.Add(new Tuple<IGlobalProperty, object>(p, Parent));
            }
            var list4 = GlobalPropertyHelper.GetWidgetProperty(Parent.Model.GetType());
            foreach (var p in list4)
            {
                GWidgetList.Add(new Tuple<IGlobalProperty, object>(p, Parent.Model));
            }
        }


        // The namespace must match exactly, so classes in nested namespaces are left out.
        var types = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Viewer.View.Toys").ToList();
        List<ToyInfo> toyInfos = new();
        toyInfos.Clear();
        foreach (var type in types)
        {
            var propInfo = type.GetProperty("Info", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (propInfo != null)
            {
                // The value is read with a null target, so this reads Info as a static property.
                var tt = propInfo.GetValue(null) as ToyInfo;
                if (tt.Enable)
                    toyInfos.Add(tt);
            }
        }
        List<ToysInfoShow> ts = new();
        toyInfos = toyInfos.ToList();
        foreach (var t in toyInfos)
        {
            // Each row carries display text, an image converted from the SVG when one is given,
            // and the ToyInfo whose Type Add instantiates.
            var per = new ToysInfoShow() { Name = t.ShowName, Description = t.ShowDescription};
            if (!string.IsNullOrEmpty(t.Img))
            {
                per.Image = BradeZo.Items.Common.ConvertSvg2Img(t.Img);
            }
            per.Info = t;
            ts.Add(per);
        }
        LV_Toys.ItemsSource = ts;
        // The preview gets this control before the first RefreshToys hands it the attached list.
        Preview.Selecttor = this;
        RefreshToys();
    }

    /// <summary>
    /// Rows are rebuilt from the drawing's collection each time; an attached toy whose type has no
    /// Info property stays attached but gets no row.
    /// </summary>
    public void RefreshToys()
    {

        if (Parent == null) return;
        List<ToysInfoShow> ts = new();
        foreach (var toy in Parent.AttachToys.AttachToys)
        {
            var propInfo = toy.GetType().GetProperty("Info", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (propInfo != null)
            {
                var t = propInfo.GetValue(null) as ToyInfo;
                var per = new ToysInfoShow() { Name = t.ShowName, Description = t.ShowDescription};
                if (!string.IsNullOrEmpty(t.Img))
                {
                    per.Image = BradeZo.Items.Common.ConvertSvg2Img(t.Img);
                }
                per.Info = t;
                per.Toy = toy;
                ts.Add(per);
            }
        }
        LV_SelecttedToys.ItemsSource = ts;
        Preview.RefreshToys(ts);
    }

    /// <summary>
    /// A cleared selection keeps the previous pick, so Add still uses it.
    /// </summary>
    private void LV_Toys_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LV_Toys.SelectedItem != null)
            SelecttedInfo = LV_Toys.SelectedItem as ToysInfoShow;
    }
    /// <summary>
    /// Activator needs a public parameterless constructor, and the type must implement IAttachToy;
    /// Parent and ToyInfo are set before the toy joins the drawing.
    /// </summary>
    private void Add_Click(object sender, RoutedEventArgs e)
    {
        if (SelecttedInfo == null || Parent == null) return;
        var toy = SelecttedInfo.Info.Type;
        var t = Activator.CreateInstance(toy) as IAttachToy;
        t.Parent = Parent;
        t.BindingInfo.ToyInfo = SelecttedInfo.Info;
        Parent.AttachToys.AttachToys.Add(t);
        RefreshToys();
        if (SelecttedAddedInfo != null)
            LV_SelecttedToys.SelectedItem = SelecttedAddedInfo;
    }

    /// <summary>
    /// The toy object itself is removed from the drawing, and the list is rebuilt without it.
    /// </summary>
    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (SelecttedAddedInfo == null || Parent == null) return;
        Parent.AttachToys.AttachToys.Remove(SelecttedAddedInfo.Toy);
        RefreshToys();
    }
    /// <summary>
    /// The binding-method grid stays hidden until a property is chosen. Clearing the two lists
    /// raises their selection handlers with nothing selected, which they ignore. Setting
    /// SelectedIndex and SelectedValue later raises them again, restoring the stored mode and
    /// property.
    /// </summary>
    private void LV_SelecttedToys_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LV_SelecttedToys.SelectedItem != null)
            SelecttedAddedInfo = LV_SelecttedToys.SelectedItem as ToysInfoShow;

        // 加载小部件属性

        Grid_BindingMethod.Visibility = Visibility.Collapsed;

        BindingProperties.Items.Clear();
        BindingMethod.Items.Clear();
        foreach (var w in WidgetList)
        {
            // A property is offered only when its attribute lists this toy's type.
            if (w.Item2.WidgetTypes.Contains(SelecttedAddedInfo.Info.Type))
                BindingProperties.Items.Add(w.Item1.Name);
        }
        foreach (var w in GWidgetList)
        {
            if (w.Item1.WidgetTypesContains(SelecttedAddedInfo.Info.Type))
                BindingProperties.Items.Add(w.Item1.Name);
        }

        // Index 0 is value-range mode and index 1 is key-value mode;
        // BindingMethod_SelectionChanged compares against the same Map results.
        BindingMethod.Items.Add(CoreHelper.Map("值域"));
        BindingMethod.Items.Add(CoreHelper.Map("键值对"));






        if (SelecttedAddedInfo != null)
        {
            var bi = SelecttedAddedInfo.Toy.BindingInfo;

            if (bi.Mode == BindingInfo.BindingMode.Value)
                BindingMethod.SelectedIndex = 0;
            else if (bi.Mode == BindingInfo.BindingMode.KVPair)
                BindingMethod.SelectedIndex = 1;


            if (!string.IsNullOrEmpty(bi.PropertyName))
            {
                // A stored property name is restored only if it is still offered for this toy.
                if (BindingProperties.Items.IndexOf(bi.PropertyName) != -1)
                    BindingProperties.SelectedValue = bi.PropertyName;
            }
        }

    }

    /// <summary>
    /// WidgetList wins: the global list is searched only when no reflected property has this name.
    /// The match sets PInfo or GInfo, the name and the owning object, and reveals the method grid.
    /// </summary>
    private void BindingProperties_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var propName = BindingProperties.SelectedItem as string;
        var pinfo = WidgetList.Where(x => x.Item1.Name == propName).FirstOrDefault();

        if (pinfo != null)
        {
            this.selecttedPropertyInfo = pinfo.Item1;
            var bi = SelecttedAddedInfo.Toy.BindingInfo;
            bi.PInfo = selecttedPropertyInfo;
            bi.PropertyName = selecttedPropertyInfo.Name;
            bi.Object = WidgetList.Where(x => x.Item1.Name == propName).FirstOrDefault().Item3;
            if (!string.IsNullOrEmpty(propName))
            {
                Grid_BindingMethod.Visibility = Visibility.Visible;
            }
        }

        var pinfo2 = pinfo == null ? GWidgetList.Where(x => x.Item1.Name == propName).FirstOrDefault() : null;

        if (pinfo2 != null)
        {
            selecttedGPropertyInfo = pinfo2.Item1;
            var bi = SelecttedAddedInfo.Toy.BindingInfo;
            bi.GInfo = selecttedGPropertyInfo;
            bi.PropertyName = selecttedGPropertyInfo.Name;
            bi.Object = GWidgetList.Where(x => x.Item1.Name == propName).FirstOrDefault().Item2;
            if (!string.IsNullOrEmpty(propName))
            {
                Grid_BindingMethod.Visibility = Visibility.Visible;
            }
        }

    }

    private void BindingMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (BindingMethod.SelectedItem == null)  return;

        // Any Pairs binding left on LV_Pair by an earlier toy or mode is dropped first.
        System.Windows.Data.BindingOperations.ClearAllBindings(LV_Pair);

        var mode = BindingMethod.SelectedItem as string;
        var bi = SelecttedAddedInfo.Toy.BindingInfo;
        // Value mode shows the stored min and max. Key-value mode binds LV_Pair's items one-way to
        // bi.Pairs, so the list follows bi.Pairs.
        if (mode == CoreHelper.Map("值域"))
        {
            Grid_ValueMode.Visibility = Visibility.Visible;
            Grid_KVPair.Visibility = Visibility.Collapsed;
            bi.Mode = BindingInfo.BindingMode.Value;
            if (bi != null)
            {
                TB_MinValue.Text = bi.MinValue.ToString();
                TB_MaxValue.Text = bi.MaxValue.ToString();
            }
        }
        else if (mode == CoreHelper.Map("键值对"))
        {
            Grid_ValueMode.Visibility = Visibility.Collapsed;
            Grid_KVPair.Visibility = Visibility.Visible;
            bi.Mode = BindingInfo.BindingMode.KVPair;
            if (bi != null)
            {
                LV_Pair.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = bi, Path = new PropertyPath(nameof(bi.Pairs)), Mode = BindingMode.OneWay });
            }
        }
    }


    /// <summary>
    /// Nothing happens without a selected attached toy; the pair is added whatever mode is shown.
    /// </summary>
    private void AddPair_Click(object sender, RoutedEventArgs e)
    {
        if (SelecttedAddedInfo != null)
        {
            var bi = SelecttedAddedInfo.Toy.BindingInfo;
            if (bi != null)
            {
                // The pair's value takes the bound property's type, or the global property's without
                // one. The animation is linked back to both the BindingInfo and its pair.
                var pair = new BindingInfo.BindingPair() { Value = new BindingInfo.BindingValue() { Type = bi.PInfo?.PropertyType ?? bi.GInfo.Type }, Animation = new BindingInfo.BindingFrameAnimation() { Parent = bi }, Parent = bi };
                pair.Animation.ParentPair = pair;
                bi.Pairs.Add(pair);
            }
        }
    }

    private void LV_Pair_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LV_Pair.SelectedItem == null) return;
        selecttedPair = LV_Pair.SelectedItem as BindingInfo.BindingPair;
    }

    /// <summary>
    /// Text that fails CoreHelper.isNumber counts as 0, and the two values are ordered. For
    /// example, min "10" and max "abc" give 10 and 0, stored as MinValue 0 and MaxValue 10. The
    /// toy's OldValue is then cleared.
    /// </summary>
    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        if (SelecttedAddedInfo != null)
        {
            var bi = SelecttedAddedInfo.Toy.BindingInfo;
            var pairs = LV_Pair.Items.Cast<BindingInfo.BindingPair>();
            double minValue = 0;
            double maxValue = 0;
            if (CoreHelper.isNumber(TB_MinValue.Text))
                minValue = Convert.ToDouble(TB_MinValue.Text);

            if (CoreHelper.isNumber(TB_MaxValue.Text))
                maxValue = Convert.ToDouble(TB_MaxValue.Text);

            bi.MinValue = minValue <= maxValue ? minValue : maxValue;
            bi.MaxValue = maxValue >= minValue ? maxValue : minValue;
            SelecttedAddedInfo.Toy.OldValue = null;
        }
    }

    /// <summary>
    /// Row model for both lists; Toy is set only on rows built by RefreshToys and stays null in the
    /// available list.
    /// </summary>
    public class ToysInfoShow
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ImageSource Image { get; set; }
        public ToyInfo Info { get; set; }
        public IAttachToy Toy { get; set; }
    }
}
