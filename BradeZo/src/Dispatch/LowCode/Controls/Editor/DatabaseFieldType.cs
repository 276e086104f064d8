/*
 * Holds one editable database field description for data binding: a name, a value type, a default
 * value, a conflict-detection flag and an extra note. Each setter stores the value and then raises
 * PropertyChanged with the property's name, so bound views refresh. Clone copies the five values
 * into a fresh instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// 数据库字段 模型类
    /// </summary>
    public class DatabaseFieldType : INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private string name = "";
        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

        private string valueType = "字符串";
        public string ValueType { get => valueType; set { valueType = value; OnPropertyChanged(nameof(ValueType)); } }

        /// <summary>
        /// These are the choices offered for ValueType, and the default "字符串" is the first entry.
        /// Setting ValueType does not check the value against this list.
        /// </summary>
        public List<string> ValueTypeList { set; get; } = new List<string> { "字符串" , "整数" , "浮点数" , "布尔值" , "日期时间" };

        private string defaultValue = "";
        public string DefaultValue { get => defaultValue; set { defaultValue = value; OnPropertyChanged(nameof(DefaultValue)); } }

        private bool conflictDetect = false;
        public bool ConflictDetect { get => conflictDetect; set { conflictDetect = value; OnPropertyChanged(nameof(ConflictDetect)); } }

        private string addition = "";
        public string Addition { get => addition; set { addition = value; OnPropertyChanged(nameof(Addition)); } }

        /// <summary>
        /// ValueTypeList is not copied, so the copy keeps its own new default list instead of
        /// sharing this one.
        /// </summary>
        public DatabaseFieldType Clone()
        {
            var item = new DatabaseFieldType();
            item.Name = Name;
            item.ValueType = ValueType;
            item.Addition =Addition;
            item.ConflictDetect =ConflictDetect;
            item.DefaultValue = DefaultValue;
            return item;
        }
    }
}
