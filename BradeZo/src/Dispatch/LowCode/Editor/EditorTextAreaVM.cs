/*
 * Links the EditorTextArea view to an endpoint editor and, like the list box editor, types its
 * value as an ObservableCollection of strings.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;
using System.Collections.ObjectModel;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorTextAreaVM:EndpointEditor
    {
        private static Type viewType = typeof(EditorTextArea);
        public override Type ViewType
        {
            get
            {
                return viewType;
            }
        }
        public override Type ValueType { get; set; } = typeof(ObservableCollection<string>);
    }
}
