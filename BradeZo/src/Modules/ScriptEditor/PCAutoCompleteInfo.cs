/*
 * Holds one autocomplete entry: its display text, the kind of code element it names, and whether
 * the list should show it. Each property setter raises PropertyChanged with its own name, so a
 * bound list updates when Text, ItemType or Result is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.ScriptEditor
{
    public class PCAutoCompleteInfo: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PCAutoCompleteInfo(string text, ItemTypeEnum itemType)
        {
            this.itemType = itemType;
            this.text = text;
            this.result = CompareResult.Visible;
        }
        /// <summary>
        /// Result keeps its default, Hidden, while the two-argument constructor starts the entry as
        /// Visible.
        /// </summary>
        public PCAutoCompleteInfo(string text)
        {
            itemType = ItemTypeEnum.Unknown;
            this.text = text;
        }
        public PCAutoCompleteInfo()
        {
            
        }
        public enum CompareResult
        {
            Hidden,
            Visible,
            VisibleAndSelected
        }
        public enum ItemTypeEnum
        {
            Property,
            Method,
            MethodExtension,
            Type,
            Event,
            KeyWord,
            Field,
            Constructor,
            Unknown
        }

        private CompareResult result;
        private ItemTypeEnum itemType;
        private string? text;

        public ItemTypeEnum ItemType { get => itemType; set { itemType = value; OnPropertyChanged("ItemType"); } }
        public CompareResult Result { get => result; set { result = value; OnPropertyChanged("Result"); } }
        /// <summary>
        /// Never returns Visible. A case-insensitive prefix match gives VisibleAndSelected unless
        /// Text equals the fragment exactly, which gives Hidden. For Text "ToString", "tos" and
        /// "tostring" both match but "ToString" is hidden, and an empty fragment matches any
        /// non-empty Text.
        /// </summary>
        public virtual CompareResult Compare(string fragmentText)
        {
            if (this.Text.StartsWith(fragmentText, StringComparison.InvariantCultureIgnoreCase) && this.Text != fragmentText)
                return CompareResult.VisibleAndSelected;
            return CompareResult.Hidden;
        }


        public string Text { get => text; set { text = value; OnPropertyChanged("Text"); } }
    }
}
