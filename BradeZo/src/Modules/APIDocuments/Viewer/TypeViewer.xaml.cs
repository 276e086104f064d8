/*
 * Builds the top of a type's documentation page from reflection. Refresh writes a declaration line
 * into TB_Code and adds links for the base type and each interface to SP. It then fills SP_Inhert
 * with the chain from object down to the type, and SP_Cons with one ConstructorDeclareViewer per
 * public constructor. Type must be set before Refresh; XMLInfo is not read here.
 */
using BradeZo.Dispatch;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// TypeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class TypeViewer : UserControl
    {
        public TypeViewer()
        {
            InitializeComponent();
        }

        public Type Type { get; set; }
        /// <summary>
        /// 文档备注内容
        /// </summary>
        public Modules.ScriptEditor.CodeAnalysis_Parser.MemberXmlInfo XMLInfo { get; set; }
        /// <summary>
        /// One brush shared by every comma separator between links.
        /// </summary>
        Brush textBlockColor = CoreHelper.ToBrush("#619BE9");
        public void Refresh()
        {
            List<string> tbs = new List<string>();
            tbs.Add("public");
            // Static classes are marked abstract and sealed in metadata, so this pair of flags
            // detects them.
            if (Type.IsAbstract && Type.IsSealed) tbs.Add("static");
            tbs.Add("class");
            string typeName = APIDocGenerator.GetTypeNameAlias(Type);
            tbs.Add(typeName);

            List<string> tis = new List<string>();
            foreach (Type ti in Type.GetInterfaces())
            {

                var typeNameT = APIDocGenerator.GetTypeNameAlias(ti);
                tis.Add(typeNameT);
            }

            // Object as a base is not shown; interfaces have no BaseType, so they get no base
            // link.
            bool hasBaseType = Type.BaseType != null && Type.BaseType != typeof(object);
            bool isNext = false;
            if (hasBaseType || Type.GetInterfaces().Count() > 0)
                isNext = true;
            // The colon is added only when links follow, so a class Foo that derives from Bar
            // shows "public class Foo: " followed by a Bar link.
            string declare = string.Join(" ", tbs) + (isNext ? ": " : "");
            TB_Code.Text = declare;
            if (hasBaseType)
            {
                NavigateViewer baseTypeLink = new NavigateViewer();
                baseTypeLink.ShowText = Type.BaseType.Name;
                baseTypeLink.Type = Type.BaseType;
                baseTypeLink.Margin = new Thickness(2);
                SP.Children.Add(baseTypeLink);
                baseTypeLink.Refresh();

                // A comma follows the base link only when interface links come after it.
                if (Type.GetInterfaces().Count() > 0)
                {
                    var separator = new TextBlock();
                    separator.Text = ", ";
                    separator.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    separator.Foreground = textBlockColor;
                    separator.Margin = new Thickness(0);
                    SP.Children.Add(separator);
                }
            }

            // Tracks position so commas go between interface links and not after the last; three
            // interfaces get two commas.
            int index = 0;
            foreach (Type it in Type.GetInterfaces())
            {
                NavigateViewer interfaceLink = new NavigateViewer();
                interfaceLink.ShowText = it.Name;
                interfaceLink.Type = it;
                interfaceLink.Margin = new Thickness(2);
                SP.Children.Add(interfaceLink);
                interfaceLink.Refresh();
                if (!(index == Type.GetInterfaces().Count() - 1))
                {
                    var separator = new TextBlock();
                    separator.Text = ", ";

                    separator.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    separator.Foreground = textBlockColor;
                    separator.Margin = new Thickness(0);
                    SP.Children.Add(separator);
                }

                index++;
            }
       
            #region 继承树
            List<Type> TypeInheritTree = new List<Type>();
            var currType = Type;
            // Walks BaseType up to null or object, then adds object once and reverses, so the list
            // starts at the root. For C : B : A it becomes object, A, B, C; for an interface it is
            // object and the interface.
            while (currType != null && currType != typeof(object))
            {
                TypeInheritTree.Add(currType);
                currType = currType.BaseType;

            }
            TypeInheritTree.Add(typeof(object));
            TypeInheritTree.Reverse();
            foreach (var ti in TypeInheritTree)
            {
                var tin = APIDocGenerator.GetTypeNameAlias(ti);
                NavigateTypeViewer navigateTypeViewer = new NavigateTypeViewer();
                navigateTypeViewer.ShowText = tin;
                navigateTypeViewer.Type = ti;
                SP_Inhert.Children.Add(navigateTypeViewer);
                navigateTypeViewer.Refresh();

                // A small icon glyph goes between entries; the last entry is the type itself, so
                // nothing follows it.
                if (ti != TypeInheritTree.LastOrDefault())
                {
                    TextBlock tb = new TextBlock();
                    // Looks up the style by resource key; the cast leaves it null if the resource
                    // is not a Style.
                    tb.Style = Application.Current.FindResource("普通图标文本样式") as Style;
                    tb.Text = "\ue6e6";
                    tb.FontSize = 6;
                    SP_Inhert.Children.Add(tb);
                }
            }
            #endregion

            #region 构造函数
            //接口、枚举类型可以有构造函数，禁用掉
            if (!Type.IsInterface && !Type.IsEnum)
            {
                // Reads public instance constructors only; the surrounding check skips interfaces
                // and enums.
                var cs = Type.GetConstructors();
                foreach (var ci in cs)
                {
                    // Each viewer gets its ConstructorInfo before Refresh, which needs it.
                    ConstructorDeclareViewer cdv = new ConstructorDeclareViewer();
                    cdv.ConstructorInfo = ci;
                    SP_Cons.Children.Add(cdv);
                    cdv.Refresh();
                }
            }
            #endregion
        }
    }
}
