/*
 * Describes one node of a code-structure tree in the script editor: a named element with its kind,
 * comment, source file and line, and child nodes in Members, so nodes nest recursively. IconText,
 * IconColor and NameColor are computed on each read from Type and Inner. They pick from a fixed
 * glyph set and from brushes held in static properties that every instance shares. Any Type not
 * matched by the if-chains falls back to a default glyph and NormalColor.
 */
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Windows.Media;

namespace BradeZo.Modules.ScriptEditor.Editor
{
    public class CodeStructInfoContainer
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public object Object { get; set; }
        public bool Inner { get; set; }
        public bool InheritFlag { get; set; }
        public CodeStructInfoTypeEnum Type { get; set; }
        public string FilePath { get; set; }
        public int LineNumber { get; set; }
        /// <summary>
        /// Inner nodes get InnerNameColor and others NormalNameColor; the value is computed on
        /// every read, so the next read after changing Inner reflects it.
        /// </summary>
        public Brush NameColor => this.Inner ? InnerNameColor : NormalNameColor;
        public bool IsExpanded { get; set; }

        public string IconText
        {
            get
            {
                // Each branch tests Type against one enum member, so their order does not matter;
                // a new kind needs a branch here and in IconColor or it gets the final fallback.
                if (this.Type == CodeStructInfoTypeEnum.Property)
                    return "\uE777";
                else if (this.Type == CodeStructInfoTypeEnum.Function)
                    return "\uE63C";
                else if (this.Type == CodeStructInfoTypeEnum.Enum)
                    return "\uE676";
                else if (this.Type == CodeStructInfoTypeEnum.Event)
                    return "\uE771";
                else if (this.Type == CodeStructInfoTypeEnum.NameSpace)
                    return "\uE61C";
                else if (this.Type == CodeStructInfoTypeEnum.Type)
                    return "\uE772";
                else if (this.Type == CodeStructInfoTypeEnum.Interface)
                    return "\uE645";
                else if (this.Type == CodeStructInfoTypeEnum.Field)
                    return "\uE75B";
                else
                    return "\uE64E";
            }
        }

        /// <summary>
        /// These are created once when the class is first used and are shared by all instances, so
        /// assigning one of them changes the brush for every node.
        /// </summary>
        static Brush PropertyColor { get; set; } = CoreHelper.ToBrush("#a25bb5");
        static Brush FunctionColor { get; set; } = CoreHelper.ToBrush("#5061b5");
        static Brush EnumColor { get; set; } = CoreHelper.ToBrush("#65b5ad");
        static Brush ControlColor { get; set; } = CoreHelper.ToBrush("#b59440");
        static Brush NormalColor { get; set; } = CoreHelper.ToBrush("#A8A8A8");
        static Brush NamespaceColor { get; set; } = CoreHelper.ToBrush("#A8A8A8");
        static Brush InterfaceColor { get; set; } = CoreHelper.ToBrush("#B1A1E9");
        static Brush FieldColor { get; set; } = CoreHelper.ToBrush("#E3E9A1");
        static Brush NormalNameColor { get; set; } = CoreHelper.ToBrush("#F0F0F0");
        static Brush InnerNameColor { get; set; } = CoreHelper.ToBrush("#60F0F0F0");

        public Brush IconColor
        {
            get
            {
                if (this.Type == CodeStructInfoTypeEnum.Property)
                    return PropertyColor;
                else if (this.Type == CodeStructInfoTypeEnum.Function)
                    return FunctionColor;
                else if (this.Type == CodeStructInfoTypeEnum.Enum)
                    return EnumColor;
                else if (this.Type == CodeStructInfoTypeEnum.Event)
                    return ControlColor;
                else if (this.Type == CodeStructInfoTypeEnum.NameSpace)
                    return NamespaceColor;
                else if (this.Type == CodeStructInfoTypeEnum.Type)
                    return NormalColor;
                else if (this.Type == CodeStructInfoTypeEnum.Interface)
                    return InterfaceColor;
                else if (this.Type == CodeStructInfoTypeEnum.Field)
                    return FieldColor;
                else
                    return NormalColor;
            }
        }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add child nodes without a null
        /// check.
        /// </summary>
        public SafeListObserverable<CodeStructInfoContainer> Members { get; set; } = new SafeListObserverable<CodeStructInfoContainer>();

    }
}
