/*
 * Shows a method's return type as a navigation link next to its returns comment. Callers set
 * ReturnType and, if they have one, MXI, then call Refresh.
 */
using BradeZo.Dispatch;
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// ReturnsViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ReturnsViewer : UserControl
    {
        public ReturnsViewer()
        {
            InitializeComponent();
        }

        public Type ReturnType { get; set; }
        public MemberXmlInfo MXI { get; set; }
        /// <summary>
        /// ReturnType must be set first; the name and the Type both go to navigateViewer before its
        /// own Refresh.
        /// </summary>
        public void Refresh()
        {
            string typeName = APIDocGenerator.GetTypeNameAlias(ReturnType);
            if (typeName.Contains(".")) typeName = APIDocGenerator.GetTypeNameAlias(ReturnType);

            navigateViewer.ShowText = typeName;
            navigateViewer.Type = ReturnType;
            navigateViewer.Refresh();
            // A null MXI sets the remarks to empty text, so no earlier comment is left showing.
            if (MXI != null)
                TBK_Remarks.Text = MXI.ReturnsComment;
            else
                TBK_Remarks.Text = "";
        }

   
    }
}
