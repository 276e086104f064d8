/*
 * Links the EditorCode view to an endpoint editor and declares the edited value to be a string by
 * overriding ValueType.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorCodeVM:EndpointEditor
    {
        private static Type viewType = typeof(EditorCode);
        public override Type ViewType
        {
            get { return viewType; }
        }
        public override Type ValueType { get; set; } = typeof(string);
    }
}
