/*
 * Row model for a value tree: a name, a display value and child Members, with a Value setter that
 * appends a hexadecimal form to integer text.
 */
using Debugger.Model.Global;
using Debugger.Viewer.View;
using System.Windows.Media;

namespace Debugger.Modules.ScriptEditor {
    public class ValueItemContainer {
        public string Name { get; set; }
        public string Expand { get; set; }
        public bool IsDic { get; set; }
        private string _value = "";
        public string Value {
            get => _value; set {
                _value=value;
                // Text that CoreHelper.isInteger accepts after trimming spaces gets its hex form
                // appended, so "255" becomes "255 [0xFF]". If ToInt64 throws, for example on a
                // number outside the long range, the catch keeps the plain text.
                if (CoreHelper.isInteger(_value.TrimStart(' ').TrimEnd(' '))) {
                    try {
                        long LongValue=System.Convert.ToInt64(_value);
                        _value+=$" [0x{LongValue.ToString("X")}]";
                    } catch {

                    }
                }
            }
        }
        public bool Complex { get; set; }
        public SafeListObserverable<ValueItemContainer> Members { get; set; } = new SafeListObserverable<ValueItemContainer>();
        /// <summary>
        /// One static brush is shared by all instances.
        /// </summary>
        static Brush nameColor = CoreHelper.ToBrush("#f0f0f0");
        public Brush NameColor { get => nameColor; }
    }
}
