/*
 * A drawable text item whose content and style live on its TextView: every setter writes to the
 * view and then calls SafeInvalidate so the change is repainted. Static tables register Name for
 * editing and saving on top of the base Item entries. LocalCfg is a separate data-contract
 * settings object with one change-notifying font property.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Windows;
using Color = System.Windows.Media.Color;
using System.Collections.Generic;
using BradeZo.Dispatch;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Threading;
using static BradeZo.Model.Global;
using SkiaSharp;
using BradeZo.Model.Interface;
using static BradeZo.Model.Interface.IText;
using BradeZo.Modules.Property;
using BradeZo.Model.Commu;

namespace BradeZo.Items
{
    public class Text : Item, IText
    {
        /// <summary>
        /// Each constructor creates its own TextView, at a default place or at the given point, and
        /// links it back to this model.
        /// </summary>
        public Text()
        {
            View = new TextView();
            View.Model = this;
        }
        public Text(System.Windows.Point pos)
        {
            View = new TextView(pos);
            View.Model = this;
        }
        public Text(double x, double y)
        {
            View = new TextView(new System.Windows.Point(x, y));
            View.Model = this;
        }

        /// <summary>
        /// The setter acts the same as SetText; the getter reads the view's current text, so the
        /// view must be a TextView.
        /// </summary>
        public string TextString
        {
            get
            {
                var view = View as TextView;
                return view.Text;
            }
            set
            {
                var view = View as TextView;
                view.Text = value;
                view.SafeInvalidate();
            }
        }

        public void SetText(string text)
        {
            var view = View as TextView;
            view.Text = text;
            view.SafeInvalidate();
        }

        /// <summary>
        /// Maps the item's align enum onto SkiaSharp alignment. Any value other than Left, Center
        /// or Right leaves the alignment unchanged, but still repaints.
        /// </summary>
        public void SetTextAlign(TextAlignEnum align)
        {
            var view = View as TextView;
            if (align == TextAlignEnum.Left) view.TextAlign = SKTextAlign.Left;
            else if (align == TextAlignEnum.Center) view.TextAlign = SKTextAlign.Center;
            else if (align == TextAlignEnum.Right) view.TextAlign = SKTextAlign.Right;
            view.SafeInvalidate();
        }

        public void SetFontStyle(FontStyleEnum style)
        {
            var view = View as TextView;
            view.FontStyle = style;
            view.SafeInvalidate();
        }

        public void SetFontSize(double size)
        {
            var view = View as TextView;
            view.FontSize = size;
            view.SafeInvalidate();
        }

        public void SetFont(string font)
        {
            var view = View as TextView;
            view.Font = font;
            view.SafeInvalidate();
        }

        public string Name { get; set; }

        /// <summary>
        /// Registers Name as a text-box property, editable in EditMode, with its label passed
        /// through CoreHelper.Map.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            var nameDetail = PPTHelper.PropertyAdd<Text, string>(collection, t => t.Name, CoreHelper.Map("名称"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            nameDetail.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }
        /// <summary>
        /// Saves Name under the same label using the FileSystem serialize mode.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            var nameDetail = SavePropertyDetailHelper.PropertyAdd<Text, string>(collection, t => t.Name, "名称", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, false);
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// PropertyShow must be initialized before this line, and static initializers run in
        /// textual order.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }

    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization.
    /// </summary>
    [DataContract]
    public class LocalCfg : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string scriptFont = "YaHei Monaco Hybird";
        [DataMember]
        public string ScriptFont
        {
            get
            {
                return scriptFont;
            }
            // Raises PropertyChanged on each assignment, even when the value is unchanged.
            set
            {
                scriptFont = value;
                OnPropertyChanged(nameof(ScriptFont));
            }
        }
    }
}
