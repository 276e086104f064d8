/*
 * Links GroupEndpointEditorView to an endpoint editor and exposes a settable GroupIOBinding that
 * this class neither assigns nor reads.
 */
using BradeZo.Dispatch.LowCode.Controls;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class GroupEndpointEditorVM : EndpointEditor
    {
        private static Type viewType = typeof(GroupEndpointEditorView);
        public override Type ViewType
        {
            get
            {
                return viewType;
            }
        }

        public GroupIOBinding IOBinding { get; set; }
    }
}
