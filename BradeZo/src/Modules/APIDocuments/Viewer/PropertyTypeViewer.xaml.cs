/*
 * Shows a property's declaration line in TB_Code and passes the property and its XML info on to
 * propertyViewer. Nothing happens while PropertyInfo is null.
 */
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// PropertyTypeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyTypeViewer : UserControl
    {
        public PropertyTypeViewer()
        {
            InitializeComponent();
        }
        public PropertyInfo PropertyInfo { get; set; }

        public MemberXmlInfo XMLInfo { get; set; }

        public void Refresh()
        {
            if (PropertyInfo != null)
            {
                PropertyInfo item = this.PropertyInfo;
                List<string> list = new List<string>();

                // "public" is added when the setter is public, or otherwise when the getter is
                // public. Non-public accessors add no access word.
                if (item.CanWrite && item.GetSetMethod(true).IsPublic) list.Add("public");

                else if (item.GetGetMethod(true).IsPublic) list.Add("public");


                // Static-ness is read from the first accessor. For the override check the getter
                // is preferred, falling back to the setter.
                if (item.GetAccessors(true)[0].IsStatic) list.Add("static");
                MethodInfo bmi = item.GetGetMethod(true) ?? item.GetSetMethod(true);

                // An accessor whose base definition is a different method overrides a base
                // declaration, which adds "override".
                if (bmi.GetBaseDefinition() != bmi) list.Add("override");

                string propertyTypeAlias = APIDocGenerator.GetTypeNameAlias(item.PropertyType);
                list.Add(propertyTypeAlias);

                list.Add(item.Name);

                // The "set;" part appears for any writable property, whatever the setter's
                // accessibility. A read-only property ends in "Count { get;  }" with two spaces.
                string fullstr = string.Join(" ", list) + " { get; " + (item.CanWrite ? "set;" : "") + " }";
                this.TB_Code.Text = fullstr;
                this.propertyViewer.PropertyInfo = item;
                this.propertyViewer.XMLInfo = this.XMLInfo;

                this.propertyViewer.Refresh();
            }
        }
    }
}
