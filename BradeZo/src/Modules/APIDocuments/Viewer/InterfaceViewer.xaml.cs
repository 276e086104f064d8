/*
 * Renders an interface declaration. A fixed "public interface" prefix plus the type's alias goes
 * into TB_Code as plain text. Each interface from GetInterfaces is then added to the SP panel as a
 * clickable NavigateViewer link, with comma TextBlocks between them. Type must be set before
 * Refresh is called, and XMLInfo is not read here.
 */
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// InterfaceViewer.xaml 的交互逻辑
    /// </summary>
    public partial class InterfaceViewer : UserControl
    {
        /// <summary>
        /// Shared brush for the comma separators placed between interface links.
        /// </summary>
        System.Windows.Media.Brush textBlockColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#619BE9");
        public InterfaceViewer()
        {
            InitializeComponent();
        }
        public Type Type { get; set; }
        public MemberXmlInfo XMLInfo { get; set; }
        public void Refresh()
        {
            List<string> list = new List<string>();
            list.Add("public");
            list.Add("interface");
            string typeAlias = APIDocGenerator.GetTypeNameAlias(Type);
            list.Add(typeAlias);

            List<string> lst = new List<string>();
            foreach (var t in Type.GetInterfaces())
            {
                string interfaceAlias = APIDocGenerator.GetTypeNameAlias(t);

                lst.Add(interfaceAlias);
            }

            // The colon is added only when the type has at least one interface. A type with none
            // shows just "public interface IFoo". With IA and IB it shows "public interface IFoo:
            // " followed by the links IA, ", ", IB.
            string fullstr = string.Join(" ", list) + (Type.GetInterfaces().Count() != 0 ? ": " : "");
            
            if (lst.Count == 0)
            {
                TB_Code.Text = fullstr;
            }
            else
            {
                TB_Code.Text = fullstr;
                int interfaceIndex = 0;
                foreach (var itype in Type.GetInterfaces())
                {
                    NavigateViewer interfaceLink = new NavigateViewer();
                    // The link shows the reflection Name, not the alias, so a generic interface
                    // appears with its backtick suffix, such as IEnumerable`1.
                    interfaceLink.ShowText = itype.Name;
                    interfaceLink.Type = itype;
                    interfaceLink.Margin = new Thickness(2);
                    SP.Children.Add(interfaceLink);
                    interfaceLink.Refresh();


                    // A separator follows every link except the last, found by comparing the
                    // running index with the interface count.
                    if (interfaceIndex != Type.GetInterfaces().Count() - 1)
                    {
                        TextBlock separator = new TextBlock();
                        separator.Text = ", ";
                        separator.VerticalAlignment = VerticalAlignment.Center;
                        separator.Foreground = textBlockColor;
                        separator.Margin = new Thickness(0);
                        SP.Children.Add(separator);
                    }

                    interfaceIndex++;
                }

            }
        }
    }
}
