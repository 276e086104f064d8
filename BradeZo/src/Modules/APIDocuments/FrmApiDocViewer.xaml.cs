/*
 * Gathers reflection data about the application's own public types, and separately shows a text
 * string in a small window. APIGlobal is one shared instance whose Init scans the executing
 * assembly once, loads the XML comment file that sits beside it, drops namespaces and types
 * matched by its skip lists, and records an APIInfo for each remaining type and each of its public
 * nested types. APIInfoItemContainer is a display item for a tree of namespaces, types and members
 * that turns its reflection object into a dotted full name plus an icon character and colours.
 * APIDocsViewer shows whatever string was put in APIDocs before it loaded.
 */
using static BradeZo.Model.Global;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace BradeZo.Modules.APIDocuments
{
    public partial class APIDocsViewer : Window
    {
        /// <summary>
        /// This is read only once, when the window loads, so it must be set before the window is
        /// shown; later assignments do not reach the text box.
        /// </summary>
        public string APIDocs { get; set; } = "";

        public APIDocsViewer()
        {
            InitializeComponent();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Closing is the button's only effect; nothing is applied or handed back to the
            // caller.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TB_APIDocs.Text = APIDocs;
        }
    }

    /// <summary>
    /// A tree node: Type chooses which branch of FullName, IconText and IconColor applies, and
    /// Object holds the matching reflection object (a Type, PropertyInfo or MethodInfo) that
    /// FullName casts back to.
    /// </summary>
    public class APIInfoItemContainer
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public SafeListObserverable<APIInfoItemContainer> Members { get; set; } = new SafeListObserverable<APIInfoItemContainer>();
        public object Object { get; set; }
        public bool Inner { get; set; }
        public bool InheritFlag { get; set; }
        public bool HotFlag { get; set; }

        public APIInfoItemTypeEnum Type { get; set; }
        private string fullName = "";
        public string FullName
        {
            get
            {
                // An empty fullName means not yet computed, so the first read fixes the value and
                // later changes to Type or Object are ignored; a kind with no branch below leaves
                // it empty, and "" is then recomputed and returned on every read.
                if (string.IsNullOrEmpty(fullName))
                {
                    if (Type == APIInfoItemTypeEnum.NameSpace)
                        fullName = Name;
                    else if (Type == APIInfoItemTypeEnum.Type)
                    {
                        Type type = Object as Type;
                        // '+' separates nested types in reflection names, while the XML comment
                        // file uses '.'. For example "BradeZo.A+B" becomes "BradeZo.A.B".
                        fullName = type.FullName.Replace("+", ".");
                    }
                    else if (Type == APIInfoItemTypeEnum.Property)
                    {
                        // For a member, the result is the reflected type's dotted full name plus
                        // the member name, so property X on "BradeZo.A+B" gives "BradeZo.A.B.X";
                        // when that type has no full name, the plain Name is used.
                        PropertyInfo pinfo = Object as PropertyInfo;
                        if (pinfo.ReflectedType.FullName != null)
                            fullName = pinfo.ReflectedType == null ? pinfo.Name : pinfo.ReflectedType.FullName.Replace("+", ".") + "." + pinfo.Name;
                        else
                            fullName = Name;
                    }
                    else if (Type == APIInfoItemTypeEnum.Function)
                    {
                        MethodInfo pinfo = Object as MethodInfo;
                        if (pinfo.ReflectedType.FullName != null)
                            fullName = pinfo.ReflectedType == null ? pinfo.Name : pinfo.ReflectedType.FullName.Replace("+", ".") + "." + pinfo.Name;
                        else
                            fullName = Name;
                    }
                    else if (Type == APIInfoItemTypeEnum.Interface)
                    {
                        Type pinfo = Object as Type;
                        if (pinfo.FullName != null)
                            fullName = pinfo.FullName.Replace("+", ".");
                        else
                            fullName = Name;
                    }
                    else if (Type == APIInfoItemTypeEnum.Enum)
                    {
                        Type type = Object as Type;
                        fullName = type.FullName.Replace("+", ".");
                    }
                    else if (Type == APIInfoItemTypeEnum.Event)
                    {
                        // Events are keyed by Name alone, so whatever qualified form is wanted
                        // must already be stored in Name.
                        fullName = Name;
                    }
                }
                return fullName;
            }
        }
        private static Brush PropertyColor { get; set; } = "#a25bb5".ToBrush();
        private static Brush FunctionColor { get; set; } = "#5061b5".ToBrush();
        private static Brush EnumColor { get; set; } = "#65b5ad".ToBrush();
        private static Brush ControlColor { get; set; } = "#b59440".ToBrush();
        private static Brush NormalColor { get; set; } = "#A8A8A8".ToBrush();
        private static Brush NamespaceColor { get; set; } = "#A8A8A8".ToBrush();
        private static Brush InterfaceColor { get; set; } = "#B1A1E9".ToBrush();
        private static Brush NormalNameColor { get; set; } = "#F0F0F0".ToBrush();
        private static Brush InnerNameColor { get; set; } = "#60F0F0F0".ToBrush();
        /// <summary>
        /// Inner items draw their name with InnerNameColor, whose colour string carries an extra
        /// leading pair compared with NormalNameColor; all other items use NormalNameColor.
        /// </summary>
        public Brush NameColor => Inner ? InnerNameColor : NormalNameColor;
        public string IconText
        {
            get
            {
                // Each kind maps to one private-use character; any kind not listed here gets the
                // last one.
                if (Type == APIInfoItemTypeEnum.Property)
                    return "\uE777";
                else if (Type == APIInfoItemTypeEnum.Function)
                    return "\uE63C";
                else if (Type == APIInfoItemTypeEnum.Enum)
                    return "\uE676";
                else if (Type == APIInfoItemTypeEnum.Event)
                    return "\uE771";
                else if (Type == APIInfoItemTypeEnum.NameSpace)
                    return "\uE61C";
                else if (Type == APIInfoItemTypeEnum.Type)
                    return "\uE772";
                else if (Type == APIInfoItemTypeEnum.Interface)
                    return "\uE645";
                else
                    return "\uE64E";
            }
        }

        public Brush IconColor
        {
            get
            {
                // Events use ControlColor, and Type shares NormalColor with the fallback, so types
                // and unlisted kinds look alike; NamespaceColor holds the same value as
                // NormalColor.
                if (Type == APIInfoItemTypeEnum.Property)
                    return PropertyColor;
                else if (Type == APIInfoItemTypeEnum.Function)
                    return FunctionColor;
                else if (Type == APIInfoItemTypeEnum.Enum)
                    return EnumColor;
                else if (Type == APIInfoItemTypeEnum.Event)
                    return ControlColor;
                else if (Type == APIInfoItemTypeEnum.NameSpace)
                    return NamespaceColor;
                else if (Type == APIInfoItemTypeEnum.Type)
                    return NormalColor;
                else if (Type == APIInfoItemTypeEnum.Interface)
                    return InterfaceColor;
                else
                    return NormalColor;
            }
        }
    }

    /// <summary>
    /// The skip lists are public, static and mutable, so entries added before Init change what it
    /// records; matching is by substring, so the "BradeZo.App" entry also skips a type named
    /// "BradeZo.Apple".
    /// </summary>
    public class APIGlobal
    {
        // 单例模式
        private static APIGlobal instance = new APIGlobal();
        /// <summary>
        /// The instance is created with the class and never replaced, so every caller shares one
        /// APIInfos collection and one loaded flag.
        /// </summary>
        public static APIGlobal Instance
        {
            get
            {
                return instance;
            }
        }

        // 跳过的命名空间
        public static List<string> SkipNamespaces = new List<string>() { "BradeZo.Converter", "BradeZo.Windows", "BradeZo.Modules.UConsole", "BradeZo.Page", "BradeZo.Viewer.View.SubCategoryDir" };
        // 跳过的符号
        public static List<string> SkipTypes = new List<string>() { "BradeZo.App", "BradeZo.Associate", "BradeZo.MainWindow", "BradeZo.CustomScrollViewer", "AvalonDock.Layout", "BradeZo.Dispatch.LowCode", "System.Windows.Controls",
            "BradeZo.Modules.Castle", "BradeZo.Modules.RegisterDir", "BradeZo.Modules.APIDocuments", "BradeZo.Modules.APICallViewer", "BradeZo.Modules.Authority", "BradeZo.Modules.Exit",
            "BradeZo.Modules.FrpClient", "BradeZo.Modules.GitDir", "BradeZo.Modules.QACenter", "BradeZo.Modules.Settings", "BradeZo.Modules.LogViewer", "BradeZo.Modules.Solar", "BradeZo.Modules.LeafCreator",
            "BradeZo.Modules.Update", "BradeZo.Modules.QRCode", "BradeZo.Modules.Recorder", "BradeZo.Modules.UndoRedo", "BradeZo.Modules.DockingViewer",
            "BradeZo.Items.CargoSystem.Windows",  "BradeZo.Items.BoxTaskNS", "BradeZo.UControl", "BradeZo.Viewer.View.ROMConfigWin", "BradeZo.Viewer.View.SearchItem", "BradeZo.Viewer.View.SizeConfig" };

        /// <summary>
        /// Describes one reflected type; the constructor runs Parse immediately, so member data is
        /// read from reflection at the moment the object is built.
        /// </summary>
        public class APIInfo
        {
            public override string ToString()
            {
                return string.Format("Name:{0}, Namespace:{1}", Type.Name, Type.Namespace);
            }
            public Type Type { get; set; } // 类型

            // 构造函数
            public APIInfo(Type type)
            {
                Type = type;
                Parse();
            }

            // 类型描述
            public string GetTypeString(MemberTypes type)
            {
                // Gives the one-letter prefix that XML documentation member IDs begin with (T, M,
                // P, F, E); any other member kind returns an empty string.
                string ret = "";
                if (type == MemberTypes.Property) ret = "P";
                else if (type == MemberTypes.Method) ret = "M";
                if (type == MemberTypes.TypeInfo) ret = "T";
                if (type == MemberTypes.Field) ret = "F";
                if (type == MemberTypes.Event) ret = "E";
                return ret;
            }

            // 解析
            public void Parse()
            {
                // 获取类型所有公开方法-排除特殊方法、FrameworkElement和System.Windows的
                var methodsAll = Type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(x => !x.IsSpecialName && x.DeclaringType.Name != "FrameworkElement" && x.DeclaringType.FullName != null && !x.DeclaringType.FullName.Contains("System.Windows")).ToList();
                // Properties and events get no declaring-type filter, so those inherited from WPF
                // base classes stay in these arrays, unlike the methods above, which drop
                // special-name methods such as property accessors and event add/remove plus
                // anything declared in FrameworkElement or a System.Windows type.
                var propertyInfos = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                var eventInfos = Type.GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

                foreach (var methodInfo in methodsAll)
                {
                }
                foreach (var propertyInfo in propertyInfos)
                {
                }
                foreach (var eventInfo in eventInfos)
                {
                }
            }
        }

        /// <summary>
        /// Filled only by Init, group by group, with each outer type followed by its nested types.
        /// </summary>
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<APIInfo> APIInfos { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<APIInfo>(); // 所有类型信息
        public XDocument XmlDoc { get; set; } = null; // 文档系统

        public APIViewer CurrentWin { get; set; } // 当前窗体

        /// <summary>
        /// This is set at the start of Init, before the XML lookup, so a call that returns early
        /// for lack of the file still counts as done and later calls do nothing.
        /// </summary>
        bool loaded = false;

        public void GetNestedType(Type type, ref List<Type> list)
        {
            // Depth-first: all direct children of a level are added before any of their own
            // children, so A with nested B and C, where B holds D, yields B, C, D.
            Type[] types = type.GetNestedTypes(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (types.Length > 0)
            {
                list.AddRange(types);
                foreach (var inner in types)
                {
                    GetNestedType(inner, ref list);
                }
            }
        }

        // 初始化
        public void Init()
        {
            if (loaded == true) return;
            loaded = true;

            // 获取程序集中所有类型
            var allTypes = Assembly.GetExecutingAssembly()
                                            .GetTypes().Where(t => (t.IsClass || t.IsEnum) && t.IsPublic).ToList();
            // 通过命名空间前缀筛选
            var allClsAndNs = allTypes.GroupBy(x => x.Namespace).Where(x => x.Key.StartsWith("BradeZo")).ToList();
            // 文档-程序集注释
            string cfgPath = "";
            // The lib subfolder is tried first, then the application folder itself; if neither
            // holds BradeZo.xml, Init stops before recording any type and XmlDoc stays null.
            if (File.Exists(BradeZo.Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml"))
                cfgPath = BradeZo.Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml";
            else if (File.Exists(BradeZo.Associate.GetApplicationDirectory() + "\\BradeZo.xml"))
                cfgPath = BradeZo.Associate.GetApplicationDirectory() + "\\BradeZo.xml";
            if (cfgPath == "") return;
            XmlDoc = XDocument.Load(cfgPath);
            // 筛选命名空间
            foreach (var item in allClsAndNs)
            {
                var _namespace = item.Key;
                // Matching is by substring, not by prefix, so an entry such as "BradeZo.Page"
                // also skips "BradeZo.Pages" and any namespace below it.
                if (SkipNamespaces.Where(x => _namespace.Contains(x)).Any()) continue;
                // 获取父类及所有内部类并记录
                foreach (var type in item)
                {
                    // The check runs on the full name, so an entry also covers every type in
                    // namespaces below it; for example, "BradeZo.Modules.Update" skips each type
                    // under that namespace.
                    if (SkipTypes.Where(x => type.FullName.Contains(x)).Any()) continue;
                    APIInfo info = new APIInfo(type);
                    APIInfos.Add(info); // 添加父类
                    // 内部类
                    List<Type> nested = new List<Type>();
                    // IsPublic is false for nested types, so allTypes held only top-level ones and
                    // their public nested types are gathered here; a skipped outer type hits
                    // continue first, so its nested types are never visited.
                    GetNestedType(type, ref nested);
                    foreach (var typeNested in nested)
                    {
                        // A nested FullName uses '+', as in "BradeZo.A+B", so a dotted skip
                        // entry still matches it through the outer part of the name.
                        if (SkipTypes.Where(x => typeNested.FullName.Contains(x)).Any()) continue;
                        APIInfo infoNested = new APIInfo(typeNested);
                        APIInfos.Add(infoNested); // 添加子类
                    }
                }
            }
        }
    }
}
