/*
 * Lists a method's parameters, one SingleParaViewer per parameter in declaration order. Each is
 * given the parameter type, its alias, its name and, when documentation is found, its comment.
 * MethodInfo is typed as MethodBase, so constructors fit too.
 */
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// ParasViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ParasViewer : UserControl
    {
        public ParasViewer()
        {
            InitializeComponent();
        }
        public MethodBase MethodInfo { get; set; }
        public MemberXmlInfo MXI { get; set; }
        public void Refresh()
        {
            // Clearing first lets Refresh be called again without duplicating entries.
            SP_Contaniner.Children.Clear();
            var paras = MethodInfo.GetParameters();
            for (int i = 0; i < paras.Length; i++)
            {
                var para = paras[i];

                var name = APIDocGenerator.GetTypeNameAlias(para.ParameterType);

                if (name.Contains(".")) name = APIDocGenerator.GetTypeNameAlias(para.ParameterType);

                SingleParaViewer singleParaViewer = new SingleParaViewer();
                singleParaViewer.Type = para.ParameterType;
                singleParaViewer.TypeString = name;
                singleParaViewer.Name = para.Name;
                // Comments are matched by parameter name. When MXI is null or has no entry for
                // that name, Remarks stays unset.
                if (MXI != null)
                {
                    var myp = MXI.Param.Where(x => x.Name == para.Name).FirstOrDefault();
                    if (myp != null) singleParaViewer.Remarks = myp.Comment;
                }
                this.SP_Contaniner.Children.Add(singleParaViewer);
                // The child is added to the panel before its own Refresh runs.
                singleParaViewer.Refresh();
            }

        }
    }
}
