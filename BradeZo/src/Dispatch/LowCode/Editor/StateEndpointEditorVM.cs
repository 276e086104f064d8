/*
 * Links StateEndpointEditorView to an endpoint editor and exposes a settable StateIOBinding that
 * this class neither assigns nor reads.
 */
using BradeZo.Dispatch.LowCode.Controls;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class StateEndpointEditorVM : EndpointEditor
    {
        private static Type viewType = typeof(StateEndpointEditorView);
        public override Type ViewType
        {
            get
            {
                return viewType;
            }
        }

        public StateIOBinding IOBinding { get; set; }
    }
}
