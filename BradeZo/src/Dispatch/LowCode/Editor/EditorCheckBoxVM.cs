/*
 * Links the EditorCheckBox view to an endpoint editor through one static Type returned by
 * ViewType.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorCheckBoxVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorCheckBox);

        public override Type ViewType
        {
            get { return viewType; }
        }
    }
}
