/*
 * Shows one method's signature as text and passes the method and its matched XML documentation to
 * the parameter and return-type child viewers. GetMethodXML looks the method up in the shared XML
 * document by its "M:" key and picks the overload whose documented parameter names match. Refresh
 * builds the signature string from reflection, then hands MethodInfo and the found info, which can
 * be null, to parasViewer and retuanViewer. MethodInfo must be set before Refresh.
 */
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// MethodDeclareViewer.xaml 的交互逻辑
    /// </summary>
    public partial class MethodDeclareViewer : UserControl
    {
        public MethodInfo MethodInfo { get; set; }

        public MethodDeclareViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when no element matches the key, or when no matched element lists the same
        /// parameter names in the same order.
        /// </summary>
        public static MemberXmlInfo GetMethodXML(MethodInfo info)
        {
            //每个成员需在文档中查找节点并进行注释内容解析
            List<XElement> eles = new List<XElement>();
            string keytype = "";
            // Nested type names use "+" in FullName, while the documentation key uses ".", so
            // Outer+Inner becomes Outer.Inner and the key reads like M:Ns.Outer.Inner.Run.
            if (info?.DeclaringType?.FullName == null)
                keytype = info.Name;
            else
                keytype = info.DeclaringType.FullName.Replace("+", ".") + "." + info.Name;
            // eles is read afterwards as the list of matches. Several elements can be collected
            // for overloaded names, which is why the parameter-name filter below is needed.
            BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eles, string.Format("{0}:{1}", "M", keytype));
            MemberXmlInfo mxinfo = null;
            if (eles.Count > 0)
            {
                var mlst = eles.Select(x => BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.GetWholeInfoFromXmlMember(x.ToString())).ToList();
                var paras = mlst.Select(x => x.Param.Select(a => a.Name)).ToList();

                // Overloads are told apart by parameter names joined with commas, not by types.
                // Run(int a, int b) maps to "a,b", and a parameterless method maps to the empty
                // string. When two overloads share identical names, the first match wins.
                string infoMapping = string.Join(",", info.GetParameters().Select(x => x.Name));
                mxinfo = mlst
                   .Where(x => string.Join(",", x.Param.Select(a => a.Name)) == infoMapping)
                   .FirstOrDefault();
            }
            return mxinfo;
        }
        public void Refresh()
        {
            var myMethodInfo = this.MethodInfo;
            MemberXmlInfo mx = GetMethodXML(MethodInfo);

            List<string> list = new List<string>();
            if (myMethodInfo.IsPublic) list.Add("public");
            if (myMethodInfo.IsPrivate) list.Add("private");
            if (myMethodInfo.IsStatic) list.Add("static");
            if (myMethodInfo.IsVirtual) list.Add("virtual");
            string returnTypeAlias = APIDocGenerator.GetTypeNameAlias(myMethodInfo.ReturnType);
            // An empty return alias is shown as "void".
            if (string.IsNullOrEmpty(returnTypeAlias)) returnTypeAlias = "void";
            list.Add(returnTypeAlias);
            string namestring = "";
            if (myMethodInfo.MemberType == MemberTypes.Constructor)
                namestring = APIDocGenerator.GetFriendlyName(myMethodInfo.DeclaringType);
            else
                namestring = myMethodInfo.Name;
            list.Add(namestring);
            string fullstr = string.Join(" ", list);

            string tempstr = "";
            // Generic arguments are listed by Name with no spaces, e.g. Map<TIn,TOut>, and placed
            // between the method name and the parameter list.
            if (myMethodInfo.IsGenericMethod)
            {
                List<string> genericlst = new List<string>();
                foreach (var i in myMethodInfo.GetGenericArguments())
                    genericlst.Add(i.Name);
                tempstr = "<" + string.Join(",", genericlst) + ">";

            }
            // Each parameter is written as "alias name", and the pieces are joined with ", "
            // inside the parentheses.
            List<string> lst = new List<string>();
            foreach (var para in myMethodInfo.GetParameters())
            {
                var name = APIDocGenerator.GetTypeNameAlias(para.ParameterType);

                if (name.Contains(".")) name = APIDocGenerator.GetTypeNameAlias(para.ParameterType);
                lst.Add(name + " " + para.Name);
            }


            string tempstr2 = string.Join(", ", lst);
            string temStr = string.Format("{0}{1}({2})", fullstr, tempstr, tempstr2);

            this.TB_Code.Text = temStr;
            // Both child viewers receive the same documentation object, which may be null. Their
            // properties are assigned before each child's own Refresh call.
            this.parasViewer.MethodInfo = this.MethodInfo;
            this.parasViewer.MXI = mx;

            this.parasViewer.Refresh();

            this.retuanViewer.ReturnType = this.MethodInfo.ReturnType;
            this.retuanViewer.MXI = mx;
            this.retuanViewer.Refresh();
        }

        private void TB_Code_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }
    }
}
