/*
 * Holds a project's folder paths and returns them by name, calling CreateSaveDir with ProjPath and
 * the model's project name whenever Root is still unset.
 */
using Newtonsoft.Json;
using BradeZo.Model;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public class ProjectDir
        {
            public string Root { get; set; }
            public string Images { get; set; }
            public string Text { get; set; }
            public string Logs { get; set; }

            public string this[string name]
            {
                get
                {
                    if (Root == null) CreateSaveDir(ProjPath, DataModel.model.ProjectName);
                    // Names other than Root, Images and Text give an empty string.
                    switch (name)
                    {
                        case "Root":
                            return Root;
                        case "Images":
                            return Images;
                        case "Text":
                            return Text;
                        default:
                            return "";
                    }

                }
            }
        }
    }
}
