/*
 * Links the EditorDataViewer view to an endpoint editor whose value is typed object and is never
 * persisted.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorDataViewerVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorDataViewer);
        public override Type ViewType
        {
            get { return viewType; }
        }
        /// <summary>
        /// Returning null and ignoring the token in Deserialize means nothing for this editor is
        /// saved or restored.
        /// </summary>
        public override JObject Serialize()
        {
            return null;
        }
        public override void Deserialize(JToken jvalue)
        {
        }
        public override Type ValueType { get; set; } = typeof(object);
    }
}
