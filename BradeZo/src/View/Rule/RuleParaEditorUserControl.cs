/*
 * Base class for rule parameter editors: it holds the parameter being edited, the hosting config
 * viewer and an optional trigger editor.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    public class RuleParaEditorUserControl : UserControl
    {
        public RuleParaN Model { get; set; }

        public RuleConfigViewer Parent { get; set; }

        public RuleTriggerEditorViewer EditorParent { get; set; }

        public Type ModelGenericType => Model.GenericType;
    }
}
