/*
 * Links the EditorListBox view to an endpoint editor and declares its value as an
 * ObservableCollection of strings through ValueType.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorListBoxVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorListBox);
        public override Type ViewType
        {
            get
            {
                return viewType;
            }
        }
        public override Type ValueType { get; set; } = typeof(System.Collections.ObjectModel.ObservableCollection<string>);
    }
}
