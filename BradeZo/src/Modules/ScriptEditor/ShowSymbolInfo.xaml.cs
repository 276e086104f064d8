/*
 * A popup window that shows documentation for one code symbol, picked from a list of MemberXmlInfo
 * entries, and lets the user step through several entries such as overloads. A caller sets MxiList
 * and, for the first load, Editor. The Loaded handler or Refresh then picks entry curIndex, and
 * RefreshXmlInfo turns it into a FlowDocument of coloured runs built by SetText. RefreshXmlInfo
 * also labels the member kind in the header and sizes the popup to its longest line. A
 * per-instance DispatcherTimer hides the popup when it fires unless mouse movement has stopped it,
 * and leaving the window or pressing a key also hides it. The go-to button opens or refocuses one
 * API viewer that every instance shares.
 */
namespace BradeZo.Modules.ScriptEditor
{
    using static CodeAnalysis_Parser;
    using Microsoft.CodeAnalysis;
    using BradeZo.Modules.APIDocuments;
    using BradeZo.Viewer.View;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using BradeZo.Items;
    using static BradeZo.Items.CodeAnalysisAssit;
    /// <summary>
    /// ShowSymbolInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ShowSymbolInfo : Window
    {
        /// <summary>
        /// Static brushes shared by all instances: titleColor is used for italic section headings
        /// and textColor for ordinary body text.
        /// </summary>
        public static Brush titleColor = "#FF969696".ToBrush();
        public static Brush textColor = "#FFFFFFFF".ToBrush();
        private EditorEntity editor;
        /// <summary>
        /// Candidate entries for the symbol; curIndex indexes into this list, and a null or empty
        /// list hides the window.
        /// </summary>
        List<MemberXmlInfo> mxiList = null;
        /// <summary>
        /// Auto-hide timer, started each time content is shown and stopped by mouse movement over
        /// the window, so the popup stays while the pointer is on it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer time = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// The entry RefreshXmlInfo renders; it must be set before that method is called.
        /// </summary>
        MemberXmlInfo xmlInfo = null;
        /// <summary>
        /// Maps the single-letter member kind in MemberXmlInfo.Type to the Chinese label shown in
        /// TBK_TypeName; it is filled on the first RefreshXmlInfo call.
        /// </summary>
        private Dictionary<string, string> TypeNameDic = new Dictionary<string, string>();
        /// <summary>
        /// Brushes for return and value types, for parameter types in the declaration, and for
        /// parameter names in the parameter comment list.
        /// </summary>
        private Brush returnStrColor = "#FF45C0EF".ToBrush();
        private Brush paraTypeColor = "#FFB1F109".ToBrush();
        private Brush paraCommentNameColor = "#FFAE81FF".ToBrush();


        /// <summary>
        /// Index of the shown entry in mxiList; Refresh resets it to 0, and the previous and next
        /// buttons keep it between 0 and Count-1.
        /// </summary>
        int curIndex = 0;
        public ShowSymbolInfo()
        {
            InitializeComponent();
        }
        public List<MemberXmlInfo> MxiList { get => mxiList; set => mxiList = value; }
        public EditorEntity Editor
        {
            get => editor;
            set => editor = value;
        }

        /// <summary>
        /// On first load, shows entry curIndex and starts the auto-hide timer, hiding the previous
        /// and next buttons for a single entry. This is the only place Time_Tick is attached. With
        /// no entries the window is hidden instead. Editor must be set, since its Focus call has no
        /// null check; keyboard focus goes back to the editor and its Scintilla control.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (mxiList == null)
            {
                SetVisible(false);
            }
            else
            {
                if (mxiList.Count == 0)
                {
                    SetVisible(false);
                }
                else
                {
                    if (mxiList.Count == 1)
                    {
                        Btn_Prev.Visibility = Visibility.Collapsed;
                        Btn_Next.Visibility = Visibility.Collapsed;
                    }
                    xmlInfo = mxiList[curIndex];
                    RefreshXmlInfo();
                    this.Topmost = true;
                    // The interval is 600 seconds, so the popup hides after ten minutes unless the
                    // mouse moves over it first.
                    time.Interval = new TimeSpan(0, 0, 600);
                    time.IsEnabled = true;
                    time.Tick += new EventHandler(Time_Tick);
                    time.Start();
                    editor.Focus();
                    if (editor.ActiveDocument != null && editor.ActiveDocument.Scintilla != null)
                        editor.ActiveDocument.Scintilla.Focus();
                }
            }
        }

        /// <summary>
        /// Reuses the window for a new symbol. It restarts from the first entry, stops any pending
        /// hide, shows the window and moves it to point. It then shows or collapses the overload
        /// buttons by entry count, since an earlier single-entry list may have collapsed them. A
        /// null or empty list hides the window again straight away.
        /// </summary>
        public void Refresh(Point point)
        {

            curIndex = 0;

            // Stopping first keeps a tick left over from the previous display from hiding the new
            // one.
            time.IsEnabled = false;
            time.Stop();
            SetVisible(true);
            
            this.Left = point.X;
            this.Top = point.Y;
            if (mxiList == null)
            {
                SetVisible(false);
            }
            else
            {
                if (mxiList.Count == 0)
                {
                    SetVisible(false);
                }
                else
                {
                    if (mxiList.Count == 1)
                    {
                        Btn_Prev.Visibility = Visibility.Collapsed;
                        Btn_Next.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Btn_Prev.Visibility = Visibility.Visible;
                        Btn_Next.Visibility = Visibility.Visible;
                    }
                    xmlInfo = mxiList[curIndex];
                    RefreshXmlInfo();
                    this.Topmost = true;
                    // Only the interval and start are redone here; the Tick handler attached in
                    // the Loaded handler still applies.
                    time.Interval = new TimeSpan(0, 0, 600);
                    time.IsEnabled = true;

                    time.Start();
                }
            }
        }

        /// <summary>
        /// Appends text at the end of fd in the given brush. Type "Italic" gives italic text at
        /// normal weight, "Bold" gives bold upright text, and any other value gives plain text.
        /// Sections are separated by carriage returns inside text, not by new paragraphs, and
        /// RefreshXmlInfo later splits on them to find the widest line.
        /// </summary>
        private void SetText(Brush color, string type, string text,FlowDocument fd)
        {
            TextRange tr;
            switch (type)
            {
                case "Italic":
                    // A TextRange with both ends at ContentEnd inserts the text there, so each
                    // call adds after everything appended before it.
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd) { Text = text };
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                    break;
                case "Bold":
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd) { Text = text };
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    break;
                default:
                    tr = new TextRange(fd.ContentEnd, fd.ContentEnd) { Text = text };
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                    break;
            }
        }
        /// <summary>
        /// True shows the text area by giving row 1 of MainGrid star height. False collapses that
        /// row to zero height and collapses TextBorder, leaving only the header row.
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
        /// Rebuilds the whole popup for xmlInfo: it sets the kind label and brief name, fills a new
        /// FlowDocument, then sizes and assigns it. The switch keys on TBK_TypeName.Text, not on
        /// xmlInfo.Type, so the label set first decides the section layout. Kinds missing from
        /// TypeNameDic fall through to the default branch.
        /// </summary>
        public void RefreshXmlInfo()
        {

            if (TypeNameDic.Count == 0)
            {
                TypeNameDic.Add("M", "方法");
                TypeNameDic.Add("F", "字段");
                TypeNameDic.Add("T", "类型");
                TypeNameDic.Add("E", "事件");
                TypeNameDic.Add("P", "属性");
                TypeNameDic.Add("N", "命名空间");
            }
            // Unknown kinds are shown as their raw Type string.
            if (TypeNameDic.ContainsKey(xmlInfo.Type))
            {
                TBK_TypeName.Text = TypeNameDic[xmlInfo.Type];
            }
            else
            {
                TBK_TypeName.Text = xmlInfo.Type;
            }
            string newname = xmlInfo.ChildName;
            // Constructor entries carry a .#ctor suffix in their name. The label becomes the
            // constructor label and the suffix is removed, so List.#ctor is shown as List and uses
            // the method layout.
            if (newname.Contains(".#ctor"))
            {
                TBK_TypeName.Text = "构造函数";//类型构造函数
                newname = newname.Replace(".#ctor", "");
            }

            TBK_Brief.Text = newname;
            // An empty Remarks gives no tooltip instead of an empty one.
            TBK_Brief.ToolTip = xmlInfo.Remarks == "" ? null : xmlInfo.Remarks;

            FlowDocument mcFlowDoc = new FlowDocument();
            mcFlowDoc.LineHeight = 2;
            // With several entries the body starts with an overload counter; the second of three
            // shows 2/3, and the text area is always shown.
            if (mxiList.Count > 1)
            {
                HideRichTextBox(true);
                SetText(titleColor, "Italic", "重载: ", mcFlowDoc);
                SetText(textColor, "", (curIndex + 1).ToString() + "/" + mxiList.Count.ToString() + "\r", mcFlowDoc);
            }
            string typeName = "";
            // typeName is only filled for field symbols. The field and default branches print it,
            // and when it is empty they look for a local or parameter symbol instead.
            if (xmlInfo.Symbol is IFieldSymbol fs)
            {
                typeName = fs.Type.GetTypeNameAlias();
            }
            switch (TBK_TypeName.Text)
            {
                // Constructors and methods share one layout: an optional summary, then a
                // declaration line built from reflection (MI) or Roslyn (IMI) data, then the
                // return type and its comment, then one line per documented parameter.
                case "构造函数":
                case "方法":
                    {
                        HideRichTextBox(true);
                        bool isExtension = false;
                        // A method counts as an extension when its reflection info carries
                        // ExtensionAttribute or its Roslyn symbol reports IsExtensionMethod; this
                        // adds a marker after the summary.
                        if (xmlInfo.MI != null && xmlInfo.MI.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), true))
                            isExtension = true;
                        else if (xmlInfo.IMI != null && xmlInfo.IMI.IsExtensionMethod)
                            isExtension = true;

                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary + (isExtension ? "   [扩展方法]" : "") , mcFlowDoc);
                            SetText(titleColor, "Italic", "\r声明:\r", mcFlowDoc);
                        }
                        else
                        {
                            SetText(titleColor, "Italic", "声明:\r", mcFlowDoc);
                        }

                        string genericMethodStr = "";
                        Dictionary<MethodStringTypeEnum, List<string>> dic = null;

                        // Reflection data takes precedence over the Roslyn symbol when both are
                        // present.
                        if (xmlInfo.MI != null)
                        {
                            // Builds the generic argument list that is appended after the name; a
                            // method with arguments T and U gives <T,U>.
                            if (xmlInfo.MI.IsGenericMethod)
                            {
                                MethodInfo gMi = xmlInfo.MI as MethodInfo;
                                string str = gMi.ToString();
                                genericMethodStr += "<";
                                List<string> ts = new List<string>();
                                var gts = gMi.GetGenericArguments();
                                for (int i = 0; i < gts.Length; i++)
                                {
                                    Type gT = gts[i];
                                    ts.Add(gT.Name);
                                }
                                genericMethodStr += string.Join(",", ts);
                                genericMethodStr += ">";
                            }
                            // GetMethodDicString is called on the ConstructorInfo or MethodInfo
                            // form. It yields the dictionary whose ReturnType, Func, ParaType and
                            // Para lists are read below.
                            var ci = xmlInfo.MI as ConstructorInfo;
                            if (ci != null)
                                dic = ci.GetMethodDicString();
                            else
                                dic = (xmlInfo.MI as MethodInfo).GetMethodDicString();

                        }
                        else if (xmlInfo.IMI != null)
                        {
                            dic = xmlInfo.IMI.GetMethodDicString();
                        }

                        // Without signature data, the declaration falls back to KeyName.
                        if (dic != null)
                        {
                            SetText(returnStrColor, "", dic[MethodStringTypeEnum.ReturnType][0] + ' ', mcFlowDoc);
                            SetText(textColor, "", dic[MethodStringTypeEnum.Func][0] + genericMethodStr + " (", mcFlowDoc);

                            // Parameter types and names are read by the same index, so both lists
                            // must be the same length. Each pair is written as type then name,
                            // with a comma after every pair but the last, giving for example int
                            // a, string b.
                            List<string> t = dic[MethodStringTypeEnum.ParaType];
                            List<string> p = dic[MethodStringTypeEnum.Para];
                            for (int i = 0; i < t.Count; i++)
                            {
                                if (i == t.Count - 1)
                                {
                                    SetText(paraTypeColor, "", t[i] + ' ', mcFlowDoc);
                                    SetText(textColor, "", p[i], mcFlowDoc);
                                }
                                else
                                {
                                    bool isEx = false;
                                    // In this branch, the first parameter of an extension method
                                    // gets a this prefix, as in a C# declaration.
                                    if (i == 0)
                                    {
                                        if (xmlInfo.MI != null && xmlInfo.MI.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), true))
                                            isEx = true;
                                        else if (xmlInfo.IMI != null && xmlInfo.IMI.IsExtensionMethod)
                                            isEx = true;
                                    }
                                    SetText(paraTypeColor, "", (isEx ? "this " : "") +  t[i] + ' ', mcFlowDoc);
                                    SetText(textColor, "", p[i] + ", ", mcFlowDoc);
                                }
                            }
                            SetText(textColor, "", ")", mcFlowDoc);
                        }
                        else
                        {
                            SetText(textColor, "", xmlInfo.KeyName, mcFlowDoc);
                        }

                        // ReturnStr and ReturnsComment are checked separately, so the bracketed
                        // comment can appear even without the return-type heading.
                        if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                        {
                            SetText(titleColor, "Italic", "\r返回值类型:\r", mcFlowDoc);
                            SetText(returnStrColor, "", xmlInfo.ReturnStr, mcFlowDoc);
                        }
                        if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                        {
                            SetText(textColor, "", "[" + xmlInfo.ReturnsComment + "]", mcFlowDoc);
                        }

                        // Param must not be null. Its entries print as name: comment, one per
                        // line, with no line break after the last.
                        if (xmlInfo.Param.Count > 0)
                        {
                            SetText(titleColor, "Italic", "\r参数注释:\r", mcFlowDoc);
                            for (int i = 0; i < xmlInfo.Param.Count; i++)
                            {
                                MemberXmlInfo.ParamDefine pd = xmlInfo.Param[i];
                                SetText(paraCommentNameColor, "", pd.Name + ": ", mcFlowDoc);

                                if (i == xmlInfo.Param.Count - 1)
                                    SetText(textColor, "", pd.Comment, mcFlowDoc);
                                else
                                    SetText(textColor, "", pd.Comment + "\r", mcFlowDoc);
                            }
                        }

                        break;
                    }

                // Fields show the summary and declared type. With no summary, a local symbol, if
                // present, replaces the brief name and supplies the type.
                case "字段":
                    {
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            HideRichTextBox(true);
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary + "\r", mcFlowDoc);
                            SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                            SetText(returnStrColor, "", typeName, mcFlowDoc);
                        }
                        else
                        {
                            HideRichTextBox(true);
                            if (xmlInfo.LocalSymbol != null)
                            {
                                TBK_Brief.Text = xmlInfo.LocalSymbol.Name;
                                SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                                SetText(returnStrColor, "", xmlInfo.LocalSymbol.Type.GetTypeNameAlias(), mcFlowDoc);
                            }
                            else
                            {
                                SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                                SetText(returnStrColor, "", typeName, mcFlowDoc);
                            }
                        }
                        break;
                    }
                // Namespaces, types and events show only a summary; without one the text area is
                // collapsed and only the header remains.
                case "命名空间":
                    {
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            HideRichTextBox(true);
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary, mcFlowDoc);
                        }
                        else
                        {
                            HideRichTextBox(false);
                        }
                        break;
                    }
                case "类型":
                    {
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            HideRichTextBox(true);
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary, mcFlowDoc);
                        }
                        else
                        {
                            HideRichTextBox(false);
                        }
                        break;
                    }
                case "事件":
                    {
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            HideRichTextBox(true);
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary, mcFlowDoc);
                        }
                        else
                        {
                            HideRichTextBox(false);
                        }
                        break;
                    }
                // Properties show whichever of summary, value type and value comment are present,
                // each under its own heading.
                case "属性":
                    {
                        HideRichTextBox(true);
                        if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                        {
                            SetText(titleColor, "Italic", "概要:\r", mcFlowDoc);
                            SetText(textColor, "", xmlInfo.Summary + "\r", mcFlowDoc);
                        }
                        if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                        {
                            SetText(titleColor, "Italic", "值类型:\r", mcFlowDoc);
                            SetText(returnStrColor, "", xmlInfo.ReturnStr + "\r", mcFlowDoc);
                        }
                        if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                        {
                            SetText(titleColor, "Italic", "值信息:\r", mcFlowDoc);

                            if (xmlInfo.ReturnsComment != "")
                            {
                                SetText(textColor, "", xmlInfo.ReturnsComment, mcFlowDoc);
                            }

                        }
                        break;
                    }
                // Other kinds are relabelled from the symbol: a field type or a local symbol gives
                // the local-variable label, and a parameter symbol gives the function-parameter
                // label. A symbol matching none of these shows only its name. With no symbol at
                // all, the text area is collapsed.
                default:
                    {
                        if (xmlInfo.Symbol != null)
                        {
                            HideRichTextBox(true);
                            TBK_Brief.Text = xmlInfo.Symbol.Name;
                            if (typeName != null && typeName != "")
                            {
                                TBK_TypeName.Text = "局部变量";
                                SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                                SetText(returnStrColor, "", typeName, mcFlowDoc);
                            }
                            else if (xmlInfo.LocalSymbol != null)
                            {
                                TBK_TypeName.Text = "局部变量";
                                SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                                SetText(returnStrColor, "", xmlInfo.LocalSymbol.Type.GetTypeNameAlias(), mcFlowDoc);
                            }
                            else if (xmlInfo.Symbol is IParameterSymbol ips)
                            {
                                TBK_TypeName.Text = "函数参数";
                                SetText(titleColor, "Italic", "类型:\r", mcFlowDoc);
                                SetText(returnStrColor, "", ips.Type.GetTypeNameAlias(), mcFlowDoc);
                            }
                        }
                        else
                        {
                            HideRichTextBox(false);
                        }

                        break;
                    }

            }
  
            // Sets self.Width from the widest line. The document text is split on carriage returns
            // and line feeds, and the piece with the most characters is measured. Then 32 is added
            // and the result is capped at 800, so a width of 300 gives 332 and 900 gives 800. Any
            // exception leaves the previous width.
            try
            {
                string text = new TextRange(mcFlowDoc.ContentStart, mcFlowDoc.ContentEnd).Text;

                string[] txs = text.Split(new char[]{'\r', '\n'});
                var tx = txs.MaxBy(x => x.Length)!;
                var size = MeasureString(tx);
                double w = size.Width + 32;
                w = w > 800 ? 800 : w;
                self.Width= w;
            }
            catch
            {
            }
            // The new document is assigned only after measuring, so MeasureString reads font
            // settings from the document displayed before.
            RTB_MainInfo.Document = mcFlowDoc;
        }

        /// <summary>
        /// Measures candidate as a single line, using the font family, style, weight, stretch and
        /// size of the current RTB_MainInfo document and the control's DPI scale.
        /// </summary>
        private Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(RTB_MainInfo.Document.FontFamily, RTB_MainInfo.Document.FontStyle, RTB_MainInfo.Document.FontWeight, RTB_MainInfo.Document.FontStretch),
                RTB_MainInfo.Document.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                VisualTreeHelper.GetDpi(RTB_MainInfo).PixelsPerDip);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// True always shows the window. False hides it only if it is visible, and also moves it to
        /// a left position of 6000; Refresh sets Left and Top again when it shows the window.
        /// </summary>
        public void SetVisible(bool v)
        {
            if (v)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                if (this.Visibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Hidden;
                    this.Left = 6000;
                }
            }
        }

        /// <summary>
        /// Fires once: the timer is stopped before hiding, so it does not tick again until
        /// restarted.
        /// </summary>
        private void Time_Tick(object sender, EventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
            SetVisible(false); ;
        }

        /// <summary>
        /// Steps to the previous entry, staying on the first when already there, and re-renders it;
        /// mxiList must be non-null here.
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
        /// <summary>
        /// Static, so one API viewer is shared by every popup. Its Exit callback clears it, so the
        /// next click creates a new one.
        /// </summary>
        static APIViewer APIViewer { get; set; }
        /// <summary>
        /// Opens the API viewer focused on the brief name shown in the header, or retargets the
        /// existing one. Topmost is set before Show and cleared afterwards, bringing a new viewer
        /// to the front without keeping it above other windows. Exceptions are swallowed.
        /// </summary>
        private void Btn_GoToClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (APIViewer == null)
                {
                    APIViewer = new APIViewer();
                    APIViewer.Exit = () =>
                    {
                        APIViewer = null;
                    };
                    APIViewer.Topmost = true;
                    APIViewer.FocusName = TBK_Brief.Text;
                    APIViewer.Show();
                    APIViewer.Topmost = false;
                    APIViewer.Focus();
                }
                else
                {
                    APIViewer.FocusName = TBK_Brief.Text;
                    APIViewer.Topmost = true;
                    APIViewer.Focus();
                }
               
      
            }
            catch
            {
            }
        }

        /// <summary>
        /// Steps to the next entry, staying on the last when already at the end, and re-renders it.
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
        /// Moving the mouse over the popup cancels the auto-hide, so it stays open while being
        /// read.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
        }

        /// <summary>
        /// Leaving the window hides it at once.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            SetVisible(false); 
        }

        /// <summary>
        /// Lets the user drag the popup by the border. DragMove throws when the left button is no
        /// longer pressed, and that exception is ignored.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch(Exception ex)
            {
          
            }
        }

        /// <summary>
        /// Any key pressed while the popup has keyboard focus hides it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SetVisible(false); ;
        }
    }
}
