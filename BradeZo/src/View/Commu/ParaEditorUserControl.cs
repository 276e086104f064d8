/*
 * Base for parameter editors: it carries the Para being edited and the owning CommuConfigViewer.
 * ModelGenericType throws while Model is null.
 */
using BradeZo.Model.Commu;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using static BradeZo.Viewer.View.ItemSelecttion;

namespace BradeZo.View.Commu
{
    public class ParaEditorUserControl : UserControl
    {
        public Para Model { get; set; }

        public CommuConfigViewer Parent { get; set; }

        public Type ModelGenericType => Model.GenericType;

        public ParaEditorUserControl()
        {

        }
    }
}
