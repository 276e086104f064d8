/*
 * Displays an event's declaration and passes the same event and its XML info down to the nested
 * handler-type viewer. Refresh does nothing when EventInfo is null, so the previous text stays in
 * place.
 */
using BradeZo.Modules.ScriptEditor;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static Microsoft.CodeAnalysis.IncrementalGeneratorInitializationContext;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// EventTypeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class EventTypeViewer : UserControl
    {
        public EventTypeViewer()
        {
            InitializeComponent();
        }
        public EventInfo EventInfo { get; set; }
        public BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.MemberXmlInfo XMLInfo { get; set; }
        public void Refresh()
        {
            if (EventInfo != null)
            {
                var eventInfo = EventInfo;

                //代码声明
                List<string> modifiers = new List<string>();
                // The line is always written as public event, whatever the event's real accessors.
                // An event Changed whose handler type aliases to H renders as 'public event H
                // Changed;'.
                modifiers.Add("public");
                modifiers.Add("event");
                var returnTypeName = APIDocGenerator.GetTypeNameAlias(eventInfo.EventHandlerType);
                modifiers.Add(returnTypeName);
                modifiers.Add(eventInfo.Name);
                string modifierStr = string.Join(" ", modifiers);
                var code = modifierStr + ";";
                TB_Code.Text = code;
                // The nested viewer reads these in its own Refresh, so both are assigned before it
                // is called.
                eventhandlerViewer.EventInfo = eventInfo;
                eventhandlerViewer.XMLInfo = XMLInfo;


                eventhandlerViewer.Refresh();
            }
        }
    }
}
