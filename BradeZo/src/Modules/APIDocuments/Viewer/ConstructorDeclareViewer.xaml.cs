/*
 * Renders a C#-style declaration line for a reflected constructor. When the constructor has
 * parameters, it also hands the constructor and its XML documentation to a nested parameter
 * viewer. Callers set ConstructorInfo and then call Refresh, which reads it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Numerics;

using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System.Windows.Controls.Primitives;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// ConstructorDeclareViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ConstructorDeclareViewer : UserControl
    {
        public ConstructorInfo ConstructorInfo { get; set; }
        public ConstructorDeclareViewer()
        {
            InitializeComponent();
        }
        public void Refresh()
        {
            var method = ConstructorInfo;
            var mxi = APIViewer.GetConstructorXML(ConstructorInfo);
            var modifiers = new List<string>();
            // Modifiers come from the reflection flags in a fixed order (public, private, static,
            // virtual), followed by the declaring type's name in place of a return type. For
            // example, a static type initializer of Foo is private and static, giving 'private
            // static Foo', where Foo is whatever GetFriendlyName returns.
            if (method.IsPublic) modifiers.Add("public");
            if (method.IsPrivate) modifiers.Add("private");
            if (method.IsStatic) modifiers.Add("static");
            if (method.IsVirtual) modifiers.Add("virtual");
            var returnType = "";
            if (method.MemberType == MemberTypes.Constructor)
                returnType = APIDocGenerator.GetFriendlyName(method.DeclaringType);
            else
                returnType = method.Name;
            modifiers.Add(returnType);

            //返回类型及类+空格 
            string modifierStr = string.Join(" ", modifiers);
            var methodGeneric_typeArgs = "";

            if (method.IsGenericMethod)
            {
                List<string> types = new List<string>();
                foreach (var type in method.GetGenericArguments())
                    types.Add(type.Name);
                methodGeneric_typeArgs = "<" + string.Join(",", types) + ">";
            }

            var paras = new List<string>();
            // Each parameter becomes its aliased type name, a space and its name, and the list is
            // joined with ', '. The final text reads as the modifiers, any generic arguments, then
            // the parameter list in parentheses.
            foreach (var param in method.GetParameters())
            {
                string name = APIDocGenerator.GetTypeNameAlias(param.ParameterType);
                if (name.Contains("."))
                    name = APIDocGenerator.GetTypeNameAlias(param.ParameterType);
                paras.Add(name + " " + param.Name);
            }
            string parameterStr = string.Join(", ", paras);

            //代码声明
            var code = string.Format("{0}{1}({2})", modifierStr, methodGeneric_typeArgs, parameterStr);
            TB_Code.Text = code;

            // With no parameters, the parameter viewer is collapsed and given no data.
            if (method.GetParameters().Length == 0)
            {
                parasViewer.Visibility = Visibility.Collapsed;
            }
            else
            {
                parasViewer.MethodInfo = ConstructorInfo;
                parasViewer.MXI = mxi;
                parasViewer.Refresh();
            }
        }

        private void TB_Code_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
