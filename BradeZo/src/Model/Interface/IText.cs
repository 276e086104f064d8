/*
 * Describes a text item on the map. It has a name and a displayed string, and setters for the
 * text, horizontal alignment, font weight style, size and font family. It also joins the item,
 * serialization, communication, global property, record and property-change contracts shared by
 * other map objects.
 */
using BradeZo.Core;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Model.Interface
{
    public interface IText : IItem, ISimpleSerialize, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner
    {
        string Name { get; set; }
        string TextString { get; set; }

        void SetText(string text);
        /// <summary>
        /// TextAlignEnum and FontStyleEnum are nested in this interface, so outside code names them
        /// IText.TextAlignEnum and IText.FontStyleEnum. Nested types in interfaces need C# 8 or
        /// later.
        /// </summary>
        void SetTextAlign(TextAlignEnum align);
        void SetFontStyle(FontStyleEnum style);
        void SetFontSize(double size);
        void SetFont(string font);
        #region 枚举

        /// <summary>
        /// 字体样式
        /// </summary>
        public enum FontStyleEnum
        {
            Thin,
            ExtraLight,
            Light,
            Normal,
            Medium,
            SemiBold,
            Bold,
            ExtraBold,
            Black,
            ExtraBlack
        }
        /// <summary>
        /// 水平对齐方式
        /// </summary>
        public enum TextAlignEnum
        {
            Left,
            Center,
            Right
        }
        #endregion
    }
}
