/*
 * Shows a property's type as a navigation link. Once PropertyInfo is set, Refresh gives
 * navigateTypeViewer the PropertyType and the alias name from APIDocGenerator, then refreshes it.
 */
using Microsoft.CodeAnalysis;
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// PropertyValueViewer.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyValueViewer : UserControl
    {

        public PropertyInfo PropertyInfo { get; set; }
        /// <summary>
        /// 文档内容
        /// </summary>
        public MemberXmlInfo XMLInfo { get;set; }
        public PropertyValueViewer()
        {
            InitializeComponent();

        }
        /// <summary>
        /// PropertyInfo must be set before this is called; XMLInfo is not read here.
        /// </summary>
        public void Refresh()
        {
            string typeName = APIDocGenerator.GetTypeNameAlias(PropertyInfo.PropertyType);
            navigateTypeViewer.ShowText = typeName;
            navigateTypeViewer.Type = PropertyInfo.PropertyType;
            navigateTypeViewer.Refresh();

        }
    }
}
