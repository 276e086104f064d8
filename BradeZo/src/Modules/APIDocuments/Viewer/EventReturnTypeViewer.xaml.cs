/*
 * Shows an event's handler delegate type as a navigable entry: Refresh gives the nested type
 * viewer both the aliased display text and the Type itself, then asks it to redraw.
 */
using Microsoft.CodeAnalysis;
using BradeZo.Modules.ScriptEditor;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using static Microsoft.CodeAnalysis.IncrementalGeneratorInitializationContext;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// EventReturnTypeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class EventReturnTypeViewer : UserControl
    {
        public EventReturnTypeViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before Refresh, which reads it without a null check.
        /// </summary>
        public EventInfo EventInfo { get; set; }
        public BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.MemberXmlInfo XMLInfo { get; set; }
        public void Refresh()
        {
            var returnTypeName = APIDocGenerator.GetTypeNameAlias(EventInfo.EventHandlerType);
            navigateTypeViewer.ShowText = returnTypeName;
            navigateTypeViewer.Type = EventInfo.EventHandlerType;

           
            navigateTypeViewer.Refresh();

           
        }
    }
}
