/*
 * Shows a borderless popup window describing the code symbol under the editor caret or pointer,
 * using one or more MemberXmlInfo entries that callers place in MxiList before showing it or
 * calling Refresh. Refresh (or the first Loaded event) positions the window, resets to the first
 * entry and calls RefreshXmlInfo. RefreshXmlInfo picks a kind label and fills a FlowDocument with
 * colored runs through SetText, then sizes the window to the longest line. The Prev and Next
 * buttons step through overloads. A DispatcherTimer, the mouse and the keyboard hide the window
 * through SetVisible, which parks it off-screen rather than closing it, so the same instance is
 * reused.
 */
using CodeAnalysis_Parser;
using Debugger.Items;
using Debugger.Modules.ScriptEditor.EditorWindow;
using Microsoft.CodeAnalysis;
using ScintillaNET;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static Debugger.Viewer.View.CoreHelper;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// ShowSymbolInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ShowSymbolInfo : Window
    {
        #region 文本颜色
        /// <summary>
        /// Shared brushes for the italic section headings (titleColor) and for plain body text
        /// (textColor) in the info document.
        /// </summary>
        public static Brush titleColor = "#FF969696".ToBrush();
        public static Brush textColor = "#FFFFFFFF".ToBrush();
        #endregion
        /// <summary>
        /// Editor that gets keyboard focus back after the popup first loads, so typing continues in
        /// the Scintilla control.
        /// </summary>
        private EditorEntity editor;

        /// <summary>
        /// 方法参数
        /// </summary>
        private List<MemberXmlInfo> mxiList = null;
        /// <summary>
        /// Auto-hide timer. Its Tick handler is attached only in WindowBase_Loaded, and Refresh
        /// restarts the same timer.
        /// </summary>
        private DispatcherTimer time = new();
        public ShowSymbolInfo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be assigned before Refresh or the Loaded event runs. RefreshXmlInfo and the Prev
        /// and Next handlers read its Count and index into it without a null check.
        /// </summary>
        public List<MemberXmlInfo> MxiList { get => mxiList; set => mxiList = value; }
        public EditorEntity Editor { get=>editor; set=> editor=value; } 

        /// <summary>
        /// Runs once, when the window first loads, and does the same work as Refresh for the
        /// current list. If the list is null or empty, it hides the window and subscribes no timer
        /// handler.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (mxiList == null)
            { 
                SetVisible(false);
            }
            else if(mxiList.Count==0)
            {
                SetVisible(false);
            }
            else
            {
                // With a single entry there is nothing to page through. Otherwise the buttons keep
                // their XAML default visibility.
                if(mxiList.Count == 1)
                {
                    this.Btn_Prev.Visibility = Visibility.Collapsed;
                    this.Btn_Next.Visibility = Visibility.Collapsed;
                }
                xmlInfo = mxiList[curIndex];
                RefreshXmlInfo();
                this.Topmost = true;//设置最顶端显示
                // TimeSpan(hours, minutes, seconds) with 600 seconds gives a ten-minute auto-hide
                // delay.
                time.Interval = new TimeSpan(0, 0, 600);
                time.IsEnabled = true;
                time.Tick += new EventHandler(Time_Tick);
                time.Start();
                editor.Focus();
                if (editor.ActiveDocument != null && editor.ActiveDocument.Scintilla != null)
                    editor.ActiveDocument.Scintilla.Focus();
            }           
        }
        /// <summary>
        /// Index of the entry in mxiList currently shown. Refresh resets it to 0, and the Prev and
        /// Next buttons keep it within 0..Count-1.
        /// </summary>
        int curIndex = 0;
        /// <summary>
        /// Reuses the window for a new symbol at the screen point given. The window is made visible
        /// and positioned before the list is checked. For a null or empty list, SetVisible(false)
        /// then overrides Left with 6000, so the window ends up hidden and off-screen.
        /// </summary>
        public void Refresh(Point point)
        {
            curIndex = 0;
            // Stops any countdown left from the previous display, so the new display gets the full
            // interval.
            time.IsEnabled = false;
            time.Stop();
            SetVisible(true);
            this.Left = point.X;
            this.Top = point.Y;
            if (mxiList == null)
            {
                SetVisible(false);
            }
            else if (mxiList.Count == 0)
            {
                SetVisible(false);
            }
            else
            {
                // Unlike Loaded, this sets both buttons explicitly, because a previous call may
                // have collapsed them.
                if (mxiList.Count == 1)
                {
                    this.Btn_Prev.Visibility = Visibility.Collapsed;
                    this.Btn_Next.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Btn_Prev.Visibility = Visibility.Visible;
                    this.Btn_Next.Visibility = Visibility.Visible;
                }

                xmlInfo = mxiList[curIndex];
                RefreshXmlInfo();
                this.Topmost = true;//设置最顶端显示
                time.Interval = new TimeSpan(0, 0, 600);
                time.IsEnabled = true;
                time.Start();
            }
        }

        /// <summary>
        /// Appends text at the end of the FlowDocument as a new run. Each call starts a fresh range
        /// at ContentEnd, so consecutive calls build the document in call order, and embedded "\r"
        /// characters start new lines. The type "Italic" gives italic normal weight, "Bold" gives
        /// bold upright, and any other string, such as "", gives plain upright text. All three set
        /// the foreground color.
        /// </summary>
        private void SetText(Brush color,string type,string text,FlowDocument fd)
        {
            TextRange tr;
            switch (type)
            {
                case "Italic":
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    tr.Text = text;
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Italic);
                    break;
                case "Bold":
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    tr.Text = text;
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Bold);
                    break;
                default:
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    tr.Text = text;
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                    tr.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    break;
            }                    
        }
        /// <summary>
        /// The argument true shows the text area by giving grid row 1 star height. False collapses
        /// the row to zero height and hides its border, leaving only the header.
        /// </summary>
        public void HideRichTextBox(bool visible)
        {
            if (!visible)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0);
                TextBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                TextBorder.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Brushes for return and value types, parameter types, and parameter names in the comment
        /// list.
        /// </summary>
        private Brush returnStrColor = "#FF45C0EF".ToBrush();
        private Brush paraTypeColor = "#FFB1F109".ToBrush();
        private Brush paraCommentNameColor = "#FFAE81FF".ToBrush();
        /// <summary>
        /// Filled lazily on the first RefreshXmlInfo call. It maps the single-letter member kind
        /// prefixes (M, F, T, E, P, N) to the display labels that the switch below matches on.
        /// </summary>
        Dictionary<string, string> TypeNameDic = new Dictionary<string, string>();
        /// <summary>
        /// Entry being rendered. It must be non-null before RefreshXmlInfo runs, because its Type
        /// and ChildName are read without checks.
        /// </summary>
        MemberXmlInfo xmlInfo = null;
        /// <summary>
        /// Rebuilds the header (kind label and name) and the body document for xmlInfo. The kind
        /// label written to TBK_TypeName then selects the body layout, and the window width is
        /// recomputed from the finished text.
        /// </summary>
        public void RefreshXmlInfo()
        {
            if(TypeNameDic.Count==0)
            {
                TypeNameDic.Add("M","方法");
                TypeNameDic.Add("F","字段");
                TypeNameDic.Add("T","类型");
                TypeNameDic.Add("E","事件");
                TypeNameDic.Add("P","属性");
                TypeNameDic.Add("N","命名空间");
            }
            // An unknown kind letter is shown as-is, and it then falls to the switch's default
            // branch.
            if (TypeNameDic.ContainsKey(xmlInfo.Type))
            {
                TBK_TypeName.Text = TypeNameDic[xmlInfo.Type];
            }
            else
            {
                TBK_TypeName.Text = xmlInfo.Type;
            }
            var ChildName = xmlInfo.ChildName;
            // A constructor entry is relabeled as a constructor and the marker is stripped from
            // the name. For example, "List.#ctor" becomes "List".
            if (ChildName.Contains(".#ctor"))
            {
                TBK_TypeName.Text = "构造函数";
                ChildName = ChildName.Replace(".#ctor", "");
            }           
            TBK_Brief.Text = ChildName;

            // Stores null rather than an empty string, so no empty tooltip pops up when there are
            // no remarks.
            TBK_Brief.ToolTip = xmlInfo.Remarks == "" ? null : xmlInfo.Remarks;

            var fd = new FlowDocument();
            //行高
            fd.LineHeight = 2;
            #region 重载
            // Overload header such as "2/3" when curIndex is 1 of three entries. The trailing "\r"
            // ends the line.
            if (mxiList.Count > 1)
            {
                HideRichTextBox(true);
                SetText(titleColor, "Italic","重载: ", fd);
                SetText(textColor, "", (curIndex + 1).ToString() +"/"+ mxiList.Count.ToString()+"\r",fd);
            }
            #endregion
            #region 获取类型名称
            string TypeName = "";

            // Only field symbols produce a TypeName here. For every other symbol it stays "",
            // which the field and default branches test.
            if(xmlInfo.Symbol is IFieldSymbol fs)
            {
                TypeName = CodeAnalysisAssit.GetTypeNameAlias(fs.Type);
            }
            #endregion
            // Branches on the label just written to TBK_TypeName, so the constructor relabel above
            // sends constructors into the method layout.
            switch (TBK_TypeName.Text)//故意沿用上一级的值 没地方写了。
            {
                case "方法":
                case "构造函数":
                    {
                        HideRichTextBox(true);

                        // Treats the method as an extension method when the reflection member
                        // carries ExtensionAttribute, or when IMI reports IsExtensionMethod.
                        bool isExtend = false;
                        if (xmlInfo.MI != null && xmlInfo.MI.IsDefined(typeof(ExtensionAttribute), true))
                            isExtend = true;
                        else
                        if (xmlInfo.IMI != null && xmlInfo.IMI.IsExtensionMethod)
                            isExtend = true;

                        //有概要的情况
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            SetText(titleColor, "Italic","概要:\r",fd);
                            SetText(textColor, "", xmlInfo.Summary + (isExtend ? "   [扩展方法]" : ""),fd);
                            SetText(titleColor, "Italic","\r声明:\r",fd);                         
                        }
                        else
                        {
                            SetText(titleColor, "Italic", "声明:\r",fd);
                        }
                        string str = "";
                        Dictionary<CodeAnalysisAssit.MethodStringTypeEnum, List<string>> dic = null;
                        if (xmlInfo.MI != null)
                        {
                            // Builds a generic argument suffix from the argument names. For
                            // example, a method with arguments T and U gets "<T,U>", which is
                            // appended after the method name below.
                            if (xmlInfo.MI.IsGenericMethod)
                            {
                                var method = xmlInfo.MI as MethodInfo;
                                var methodstr = method.ToString();
                                str += "<";
                                var ls = new List<string>();
                                foreach (var item in method.GetGenericArguments())
                                {
                                    ls.Add(item.Name);
                                }
                                str += string.Join(",", ls);
                                str += ">";
                            }

                            // MI is handed to the constructor overload when it is a
                            // ConstructorInfo, and to the MethodInfo overload otherwise.
                            var cons = xmlInfo.MI as ConstructorInfo;
                            if (cons != null)
                            {
                                dic = CodeAnalysisAssit.GetMethodDicString(cons);
                            }
                            else
                            {
                                dic = CodeAnalysisAssit.GetMethodDicString(xmlInfo.MI as MethodInfo);
                            }
                        }
                        else if (xmlInfo.IMI != null)
                        {
                            dic = CodeAnalysisAssit.GetMethodDicString(xmlInfo.IMI);
                        }

                        if (dic != null)
                        {
                            // Only the first element of the ReturnType and Func lists is used.
                            // ParaType and Para are read as parallel lists indexed by the same i.
                            SetText(returnStrColor, "", dic[CodeAnalysisAssit.MethodStringTypeEnum.ReturnType][0] + " ",fd);
                            SetText(textColor, "", dic[CodeAnalysisAssit.MethodStringTypeEnum.Func][0] +str+ " (" ,fd);                     

                            var paraTypeList = dic[CodeAnalysisAssit.MethodStringTypeEnum.ParaType];
                            var paraList = dic[CodeAnalysisAssit.MethodStringTypeEnum.Para];
                            // Every parameter except the last is followed by ", ". For example,
                            // types [int, string] and names [a, b] render as "int a, string b".
                            // The first parameter gets a "this " prefix for an extension method,
                            // but only in the non-last branch.
                            for (int i = 0; i < paraTypeList.Count; i++)
                            {
                                if (i == paraTypeList.Count - 1)
                                {
                                    SetText(paraTypeColor, "", paraTypeList[i] + " ", fd);
                                    SetText(textColor, "", paraList[i], fd);
                                }
                                else
                                {
                                    bool isExtend2 = false;
                                    if (i == 0)
                                    {
                                        if (xmlInfo.MI != null && xmlInfo.MI.IsDefined(typeof(ExtensionAttribute), true))
                                            isExtend2 = true;
                                        else
                                        if (xmlInfo.IMI != null && xmlInfo.IMI.IsExtensionMethod)
                                            isExtend2 = true;
                                    }

                                    SetText(paraTypeColor, "", (isExtend2 ? "this " : "") + paraTypeList[i] + " ", fd);
                                    SetText(textColor, "", paraList[i] + ", ", fd);
                                }                               
                            }
                            SetText(textColor, "",")",fd);
                        }
                        else
                        {
                            // Without a method signature dictionary, the raw KeyName is shown as
                            // the declaration.
                            SetText(textColor, "", xmlInfo.KeyName,fd);
                        }

                        if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                        {
                            SetText(titleColor, "Italic","\r返回值类型:\r",fd);                           
                            SetText(returnStrColor, "", xmlInfo.ReturnStr,fd);
                        }

                        if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                        {
                            SetText(textColor, "","["+xmlInfo.ReturnsComment+"]",fd);
                        }

                        // Lists each documented parameter as "name: comment", one per line, with
                        // no line break after the last one.
                        if (xmlInfo.Param.Count>0)
                        {
                            SetText(titleColor, "Italic","\r参数注释:\r",fd);
                            for (int i = 0; i < xmlInfo.Param.Count; i++)
                            {
                                var item = xmlInfo.Param[i];
                                SetText(paraCommentNameColor, "", item.Name + ": ",fd);
                                if (i == xmlInfo.Param.Count - 1)
                                    SetText(textColor, "", item.Comment,fd);                                
                                else
                                    SetText(textColor, "",item.Comment+ "\r",fd);
                            }
                        }
                    }
                    break;
                case "字段":
                    {
                        // In the field layout, a summary is followed by the field's own type
                        // (TypeName). Without a summary, a local symbol, if present, replaces the
                        // header name and supplies the type.
                        bool mainInfo = false;
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            HideRichTextBox(true);
                            SetText(titleColor, "Italic","概要:\r" ,fd);                           
                            SetText( textColor, "",xmlInfo.Summary+ "\r",fd);
                            SetText(titleColor, "Italic","类型:\r",fd);
                            SetText(returnStrColor, "", TypeName,fd);
                        }
                        else
                        {
                            HideRichTextBox(true);
                            if(xmlInfo.LocalSymbol !=null)
                            {
                                TBK_Brief.Text = xmlInfo.LocalSymbol.Name;
                                SetText(titleColor, "Italic", "类型:\r", fd);
                                SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type), fd);
                            }
                            else
                            {
                                SetText(titleColor, "Italic", "类型:\r", fd);
                                SetText(returnStrColor, "", TypeName, fd);
                            }                            
                        }
                    }
                    break;
                // Namespaces, types and events show only their summary. Without one, the text area
                // is collapsed and just the header remains.
                case "命名空间":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic","概要:\r",fd);                       
                        SetText(textColor, "", xmlInfo.Summary,fd);
                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;               
                case "类型":
                case "事件":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic", "概要:\r", fd);
                        SetText(textColor, "", xmlInfo.Summary, fd);
                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;
                // Properties may show up to three sections: summary, value type (ReturnStr) and
                // value description (ReturnsComment). Each section is added only when its text is
                // non-empty.
                case "属性":
                    HideRichTextBox(true);
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        SetText(titleColor, "Italic","概要:\r",fd);                        
                        SetText(textColor, "", xmlInfo.Summary + "\r",fd);
                    }
                    
                    if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                    {
                        SetText(titleColor, "Italic","值类型:\r",fd);                        
                        SetText(returnStrColor, "", xmlInfo.ReturnStr + "\r",fd);
                    }

                    if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                    {
                        SetText(titleColor, "Italic","值信息:\r",fd);
                        if (xmlInfo.ReturnsComment != "")
                        {
                            SetText(textColor, "", xmlInfo.ReturnsComment,fd);
                        }
                    }
                    break;
                // Reached for unknown kind letters. When a symbol is present, the header name
                // becomes the symbol name. The label becomes local variable when a field type or
                // LocalSymbol is available, or function parameter for an IParameterSymbol.
                default:
                    if(xmlInfo.Symbol!=null)
                    {
                        HideRichTextBox(true);
                        TBK_Brief.Text = xmlInfo.Symbol.Name;
                        if (TypeName != null && TypeName != "")
                        {
                            TBK_TypeName.Text = "局部变量";
                            SetText(titleColor, "Italic","类型:\r",fd);                           
                            SetText(returnStrColor, "", TypeName,fd);
                        }                       
                        else if (xmlInfo.LocalSymbol != null)
                        {
                            TBK_TypeName.Text = "局部变量";
                            SetText(titleColor, "Italic","类型:\r",fd);
                            SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type),fd);
                        }           
                        else
                        {
                            if(xmlInfo.Symbol is IParameterSymbol ips)
                            {
                                TBK_TypeName.Text = "函数参数";
                                SetText(titleColor, "Italic","类型:\r",fd);
                                SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(ips.Type),fd);
                            }                            
                        }
                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;
            }
            // Width is fitted to the longest line of the plain text, split on \r and \n, plus 32
            // for padding, and capped at 800. For example, a 500-wide line gives 532 and a
            // 900-wide line gives 800. Any exception leaves the current width unchanged.
            try
            {
                var filePathRange = new TextRange(fd.ContentStart, fd.ContentEnd).Text;                
                string[] strs = filePathRange.Split('\r', '\n');
                string str = strs.MaxBy(x => x.Length);
                // MeasureString reads the font settings of the document still assigned to
                // RTB_MainInfo, because fd is assigned only after this block.
                double dWidth = this.MeasureString(str).Width + 32;
                dWidth = dWidth > 800 ? 800 : dWidth;         
                this.self.Width = dWidth;          
            }
            catch { }
            
            RTB_MainInfo.Document = fd;
        }

        /// <summary>
        /// Measures one line of text with the rich text box's document font and the control's DPI
        /// scale. Without the DPI scale, widths would be wrong on scaled displays.
        /// </summary>
        private Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface(RTB_MainInfo.Document.FontFamily, RTB_MainInfo.Document.FontStyle, RTB_MainInfo.Document.FontWeight, RTB_MainInfo.Document.FontStretch),
                RTB_MainInfo.Document.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                System.Windows.Media.VisualTreeHelper.GetDpi(RTB_MainInfo).PixelsPerDip);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Hiding uses Hidden rather than Collapsed and moves the window to x = 6000, off-screen.
        /// The move happens only when the window is currently Visible, so repeated hide calls
        /// change nothing.
        /// </summary>
        public void SetVisible(bool v)
        {
            if (v)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                if(this.Visibility==Visibility.Visible)
                {
                    this.Visibility = Visibility.Hidden;
                    this.Left = 6000;
                }                
            }
        }
        /// <summary>
        /// Fires once after the interval. The timer is stopped first so the popup hides once and
        /// does not tick again until Refresh restarts it.
        /// </summary>
        private void Time_Tick(object sender, EventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
            SetVisible(false);
        }

        /// <summary>
        /// Moves to the previous overload without wrapping. At index 0, the first entry is simply
        /// redrawn.
        /// </summary>
        private void Btn_PrevClick(object sender, RoutedEventArgs e)
        {
            if (curIndex > 0)
            {
                curIndex--;
            }
            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();
        }
        public EditorEntity ScriptEditor { get; set; }
        private void Btn_GoToClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Moves to the next overload without wrapping. With three entries at index 2, the index
        /// stays 2 and that entry is redrawn.
        /// </summary>
        private void Btn_NextClick(object sender, RoutedEventArgs e)
        {
            if (curIndex + 1 < mxiList.Count)
            {
                curIndex++;
            }
            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Any pointer movement over the popup cancels auto-hide, so the popup stays until the
        /// pointer leaves or a key is pressed.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetVisible(false);
        }

        /// <summary>
        /// Lets the user drag the popup by its border. DragMove throws when the left button is not
        /// down, and the empty catch absorbs that.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Any key press while the popup has focus hides it. The key is not marked handled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SetVisible(false);
        }
    }
}
