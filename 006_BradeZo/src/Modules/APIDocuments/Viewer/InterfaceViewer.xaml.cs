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
        System.Windows.Media.Brush textBlockColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#619BE9");
        public InterfaceViewer()
        {
            InitializeComponent();
        }
        public Type Type { get; set; }
        public MemberXmlInfo XMLInfo { get; set; }
        /// <summary>
        /// Rebuilds the declaration as text, "public interface Name: ", then appends one clickable
        /// link per base interface to SP. GetInterfaces also returns interfaces inherited
        /// indirectly, so those are listed too.
        /// </summary>
        public void Refresh()
        {
            List<string> list = new List<string>();
            list.Add("public");
            list.Add("interface");
            string resu = APIDocGenerator.GetTypeNameAlias(Type);
            list.Add(resu);

            List<string> lst = new List<string>();
            foreach (var t in Type.GetInterfaces())
            {
                string resu2 = APIDocGenerator.GetTypeNameAlias(t);

                lst.Add(resu2);
            }

            // The colon is added only when there is at least one base interface.
            string fullstr = string.Join(" ", list) + (Type.GetInterfaces().Count() != 0 ? ": " : "");
            
            if (lst.Count == 0)
            {
                TB_Code.Text = fullstr;
            }
            else
            {
                TB_Code.Text = fullstr;
                int ss = 0;
                foreach (var itype in Type.GetInterfaces())
                {
                    NavigateViewer myc = new NavigateViewer();
                    myc.ShowText = itype.Name;
                    myc.Type = itype;
                    myc.Margin = new Thickness(2);
                    SP.Children.Add(myc);
                    myc.Refresh();


                    // A ", " separator goes after every link except the last, so the list reads
                    // "A, B".
                    if (ss != Type.GetInterfaces().Count() - 1)
                    {
                        TextBlock tb3 = new TextBlock();
                        tb3.Text = ", ";
                        tb3.VerticalAlignment = VerticalAlignment.Center;
                        tb3.Foreground = textBlockColor;
                        tb3.Margin = new Thickness(0);
                        SP.Children.Add(tb3);
                    }

                    ss++;
                }

            }
        }
    }
}
