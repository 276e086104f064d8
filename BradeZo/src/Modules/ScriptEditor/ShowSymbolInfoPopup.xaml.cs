/*
 * Shows documentation for a code symbol in a popup, with paging when the symbol has several
 * overloads. The popup holds a list of MemberXmlInfo entries and a current index. The Loaded
 * handler, Refresh and the Prev and Next buttons each pick the entry at that index and call
 * RefreshXmlInfo. RefreshXmlInfo turns the entry's type letter into a kind label, switches on that
 * label to append coloured sections to a new FlowDocument through SetText, and collapses the text
 * row when a kind has nothing to show. Opening and closing go through SetVisible.
 */
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using Microsoft.CodeAnalysis;
using BradeZo.Dispatch;
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ShowSymbolInfoPopup.xaml 的交互逻辑
    /// </summary>
    public partial class ShowSymbolInfoPopup : Popup
    {
        #region 属性定义...
        /// <summary>
        /// One entry per overload; the Loaded handler indexes this list without a null check, so it
        /// must hold at least one entry before the popup loads, while Refresh returns early on null
        /// or empty.
        /// </summary>
        List<MemberXmlInfo> mxiList = null;
        /// <summary>
        /// 要显示的XML注释信息
        /// </summary>
        public List<MemberXmlInfo> MxiList
        {
            get { return mxiList; }
            set {
                mxiList = value;
          

            }
        }

        EditorEntity editor;

        /// <summary>
        /// 父窗口
        /// </summary>
        public EditorEntity Editor
        {
            get { return editor; }
            set { editor = value; }
        }

        PCAutoCompleteView pcAutoCView = null;
        /// <summary>
        /// 变量提示窗口
        /// </summary>
        public PCAutoCompleteView Viewer
        {
            get { return pcAutoCView; }
            set { pcAutoCView = value; }
        }

        /// <summary>
        /// The entry currently shown; it is assigned before every RefreshXmlInfo call, and that
        /// method reads it without a null check.
        /// </summary>
        MemberXmlInfo xmlInfo = null;
        /// <summary>
        /// Maps the single-letter member kinds used as prefixes in .NET XML documentation IDs (M,
        /// F, T, E, P, N) to the labels shown in TBK_TypeName; it is filled lazily by
        /// RefreshXmlInfo.
        /// </summary>
        Dictionary<string, string> TypeNameDic = new Dictionary<string, string>();

        /// <summary>
        /// Colours are parsed from ARGB hex strings, and all five use full alpha.
        /// </summary>
        Brush titleColor = ("#FF969696").ToBrush();//标题颜色
        Brush textColor = ("#FFFFFFFF").ToBrush();//文本颜色
        Brush returnStrColor = ("#FF45C0EF").ToBrush();//字符串色
        Brush paraTypeColor = ("#FFB1F109").ToBrush();//参数类型颜色
        Brush paraCommentNameColor = ("#FFAE81FF").ToBrush();//参数注释颜色

        #endregion

        /// <summary>
        /// Zero-based position in mxiList; the Prev and Next handlers keep it within 0 to Count-1,
        /// and it is displayed one-based in the overload counter.
        /// </summary>
        int curIndex = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="pcAutoCView"></param>
        /// <param name="mxiList"></param>
        public ShowSymbolInfoPopup(EditorEntity parent, PCAutoCompleteView pcAutoCView, List<MemberXmlInfo> mxiList)
        {
            InitializeComponent();

            Editor = parent;
            this.MxiList = mxiList;
            this.pcAutoCView = pcAutoCView;
            // The popup starts closed and appears only after SetVisible(true).
            IsOpen = false;

        }

        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // A single entry needs no paging, so both buttons are collapsed here; Refresh uses
            // Hidden instead, which keeps their layout space.
            if (mxiList.Count == 1)
            {
                Btn_Prev.Visibility = Visibility.Collapsed;
                Btn_Next.Visibility = Visibility.Collapsed;
            }

            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();
      


        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // The index is reset before the null and empty checks; on those early returns the
            // buttons and the previously rendered content stay as they were.
            curIndex = 0;
            if (mxiList == null)
                return;
            if (mxiList.Count == 0)
                return;

            if (mxiList.Count == 1)
            {
                Btn_Prev.Visibility = Visibility.Hidden;
                Btn_Next.Visibility = Visibility.Hidden;
            }
            else
            {
                Btn_Prev.Visibility = Visibility.Visible;
                Btn_Next.Visibility = Visibility.Visible;
            }

            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();

        }

        /// <summary>
        /// Appends text to the end of fd: an empty TextRange at ContentEnd receives the text and
        /// then the formatting. Type "Italic" or "Bold" picks the style, and any other value gives
        /// plain text. Every branch sets colour, style and weight, so each piece's look depends
        /// only on its own arguments. A "\r" inside text starts a new line.
        /// </summary>
        private void SetText(Brush color, string type, string text, FlowDocument fd)
        {
            TextRange ScriptRangText;
            switch (type)
            {
                case "Italic"://斜体
                    ScriptRangText = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    ScriptRangText.Text = text;
                    ScriptRangText.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                    ScriptRangText.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                    ScriptRangText.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);

                    break;
                case "Bold"://粗体
                    ScriptRangText = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    ScriptRangText.Text = text;
                    ScriptRangText.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                    ScriptRangText.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    ScriptRangText.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);


                    break;
                default:
                    ScriptRangText = new TextRange(fd.ContentEnd, fd.ContentEnd);
                    ScriptRangText.Text = text;
                    ScriptRangText.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                    ScriptRangText.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);

                    ScriptRangText.ApplyPropertyValue(TextElement.ForegroundProperty, color);

                    break;
            }
        }


        /// <summary>
        /// 设置RichTextBox可见性
        /// </summary>
        /// <param name="visible"></param>
        public void HideRichTextBox(bool visible)
        {
            // Despite the method name, true shows the text row and false hides it. Row 1 gets a
            // star height when shown and zero height when hidden, so the popup shrinks to the
            // title when there is no body.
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
        /// 刷新注释信息
        /// </summary>
        public void RefreshXmlInfo()
        {
            #region 转换类型字符...
            // Count is zero only before the first fill, so the six entries are added once per
            // popup instance.
            if (TypeNameDic.Count == 0)
            {
                TypeNameDic.Add("M", "方法");
                TypeNameDic.Add("F", "字段");
                TypeNameDic.Add("T", "类型");
                TypeNameDic.Add("E", "事件");
                TypeNameDic.Add("P", "属性");
                TypeNameDic.Add("N", "命名空间");

            }
            // A letter with no mapping is shown as it stands and then falls to the default branch
            // of the switch below.
            if (TypeNameDic.ContainsKey(xmlInfo.Type))
            {
                TBK_TypeName.Text = TypeNameDic[xmlInfo.Type];
            }
            else
            {
                TBK_TypeName.Text = xmlInfo.Type;
            }

            string dispName = xmlInfo.ChildName;
            // Documentation IDs name constructors with ".#ctor", so for example "Foo.#ctor" is
            // labelled as a constructor and shown as "Foo".
            if (dispName.Contains(".#ctor"))
            {
                TBK_TypeName.Text = "构造函数";

                dispName = dispName.Replace(".#ctor", "");
            }
            #endregion

            TBK_Brief.Text = dispName;
            // An empty Remarks string gives a null tooltip, so no tooltip appears.
            TBK_Brief.ToolTip = xmlInfo.Remarks == "" ? null : xmlInfo.Remarks;

            FlowDocument mcFlow = new FlowDocument();
            mcFlow.LineHeight = 2;

            // The overload counter is shown only when there are several entries; for example,
            // curIndex 1 of 3 entries prints "2/3".
            if (mxiList.Count > 1)
            {
                HideRichTextBox(true);
                SetText(titleColor, "Italic", "重载: ", mcFlow);
                SetText(textColor, "", (curIndex + 1).ToString() + "/" + mxiList.Count.ToString() + "\r", mcFlow);
            }

            string fieldTypeLiteral = "";
            // The field type is resolved only when Symbol is a field symbol; it stays empty
            // otherwise, and both the field branch and the default branch depend on it.
            IFieldSymbol fs = xmlInfo.Symbol as IFieldSymbol;
            if (fs != null)
            {
                fieldTypeLiteral = CodeAnalysisAssit.GetTypeNameAlias(fs.Type);
            }

            // The switch tests the label text, so each case string must match the values stored in
            // TypeNameDic and the constructor label set above.
            switch (TBK_TypeName.Text)
            {
                case "构造函数":
                case "方法":
                    HideRichTextBox(true);

                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary + "", mcFlow);
                        SetText(titleColor, "Italic", "\r声明:\r", mcFlow);
                    }
                    else
                    {
                        SetText(titleColor, "Italic", "声明:\r", mcFlow);
                    }
                    Dictionary<CodeAnalysisAssit.MethodStringTypeEnum, List<string>> methodDic = null;
                    ConstructorInfo consInfo;
                    // A reflection member that is a ConstructorInfo or a MethodInfo is used first;
                    // otherwise IMI is passed to the other GetMethodDicString overload.
                    if (xmlInfo.MI != null)
                    {
                        consInfo = xmlInfo.MI as ConstructorInfo;
                        if (consInfo != null)
                            methodDic = CodeAnalysisAssit.GetMethodDicString(consInfo);
                        else
                            methodDic = CodeAnalysisAssit.GetMethodDicString((MethodInfo)xmlInfo.MI);
                    }
                    else if (xmlInfo.IMI != null)
                    {
                        methodDic = CodeAnalysisAssit.GetMethodDicString(xmlInfo.IMI);
                    }
                    if (methodDic != null)
                    {
                        // Builds the declaration as "ReturnType Name ( type name, type name )"
                        // from the first entry of the ReturnType and Func lists. ParaType and Para
                        // are read by the same index, so they must be the same length. Only the
                        // last parameter gets no comma; for example, (int a, string b) prints "int
                        // a," and then "string b".
                        SetText(returnStrColor, "", methodDic[CodeAnalysisAssit.MethodStringTypeEnum.ReturnType][0] + " ", mcFlow);
                        SetText(textColor, "", methodDic[CodeAnalysisAssit.MethodStringTypeEnum.Func][0] + " ( ", mcFlow);
                        List<string> paraType = methodDic[CodeAnalysisAssit.MethodStringTypeEnum.ParaType];
                        List<string> paraType2 = methodDic[CodeAnalysisAssit.MethodStringTypeEnum.Para];
                        for (int i = 0; i < paraType.Count; i++)
                        {

                            if (i == paraType.Count - 1)
                            {
                                SetText(paraTypeColor, "", paraType[i] + " ", mcFlow);
                                SetText(textColor, "", paraType2[i], mcFlow);
                            }
                            else
                            {
                                SetText(paraTypeColor, "", paraType[i] + " ", mcFlow);
                                SetText(textColor, "", paraType2[i] + ",", mcFlow);
                            }

                        }
                        SetText(textColor, "", " )", mcFlow);



                    }
                    else
                    {
                        // With no method information available, the raw KeyName is shown as the
                        // declaration.
                        SetText(textColor, "", xmlInfo.KeyName, mcFlow);
                    }


                    if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                    {
                        SetText(titleColor, "Italic", "\r返回值类型:\r", mcFlow);
                        SetText(returnStrColor, "", xmlInfo.ReturnStr, mcFlow);
                    }

                    if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                    {
                        SetText(textColor, "", "[" + xmlInfo.ReturnsComment + "]", mcFlow);
                    }

                    #region 参数注释...
                    // Param must be non-null; each entry prints "Name: Comment", with a line break
                    // between entries but none after the last.
                    if (xmlInfo.Param.Count > 0)
                    {
                        SetText(titleColor, "Italic", "\r参数注释:\r", mcFlow);

                        for (int i = 0; i < xmlInfo.Param.Count; i++)
                        {
                            var po = xmlInfo.Param[i];

                            SetText(paraCommentNameColor, "", po.Name + ": ", mcFlow);
                            if (i == xmlInfo.Param.Count - 1)
                                SetText(textColor, "", po.Comment, mcFlow);
                            else
                                SetText(textColor, "", po.Comment + "\r", mcFlow);

                        }
                    }
                    #endregion

                    break;
                // The field branch shows the summary and the resolved field type when a summary
                // exists. Otherwise a local symbol replaces the headline with its own name and
                // type, and if there is no local symbol, the field type is shown under the type
                // heading.
                case "字段":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary + "\r", mcFlow);
                        SetText(titleColor, "Italic", "类型:\r", mcFlow);

                        SetText(returnStrColor, "", fieldTypeLiteral, mcFlow);
                    }
                    else
                    {
                        HideRichTextBox(true);
                        if (xmlInfo.LocalSymbol != null)
                        {
                            TBK_Brief.Text = xmlInfo.LocalSymbol.Name;
                            SetText(titleColor, "Italic", "类型:\r", mcFlow);
                            SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type), mcFlow);

                        }
                        else
                        {
                            SetText(titleColor, "Italic", "类型:\r", mcFlow);
                            SetText(returnStrColor, "", fieldTypeLiteral, mcFlow);

                        }
                    }
                    break;
                // Namespaces, types and events show only a summary, and without one the text row
                // is hidden so only the headline remains.
                case "命名空间":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary, mcFlow);

                    }
                    else
                    {
                        HideRichTextBox(false);

                    }
                    break;
                case "类型":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary, mcFlow);

                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;
                case "事件":
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        HideRichTextBox(true);
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary, mcFlow);

                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;
                // The property branch always shows the text row, even if summary, value type and
                // value comment are all empty.
                case "属性":
                    HideRichTextBox(true);
                    if (xmlInfo.Summary != "" && xmlInfo.Summary != null)
                    {
                        SetText(titleColor, "Italic", "概要:\r", mcFlow);
                        SetText(textColor, "", xmlInfo.Summary + "\r", mcFlow);
                    }

                    if (xmlInfo.ReturnStr != "" && xmlInfo.ReturnStr != null)
                    {
                        SetText(titleColor, "Italic", "值类型:\r", mcFlow);
                        SetText(returnStrColor, "", xmlInfo.ReturnStr + "\r", mcFlow);
                    }

                    if (xmlInfo.ReturnsComment != "" && xmlInfo.ReturnsComment != null)
                    {
                        SetText(titleColor, "Italic", "值信息:\r", mcFlow);
                        if (xmlInfo.ReturnsComment != "")
                        {
                            SetText(textColor, "", xmlInfo.ReturnsComment, mcFlow);
                        }

                    }

                    break;
                // Reached for letters without a mapping. A symbol is labelled as a local variable
                // when a field type or a local symbol supplies its type, or as a function
                // parameter when it is a parameter symbol. Without a symbol, the text row is
                // hidden.
                default:
                    if (xmlInfo.Symbol != null)
                    {
                        HideRichTextBox(true);
                        TBK_Brief.Text = xmlInfo.Symbol.Name;
                        if (fieldTypeLiteral != null && fieldTypeLiteral != "")
                        {
                            TBK_TypeName.Text = "局部变量";
                            SetText(titleColor, "Italic", "类型:\r", mcFlow);
                            SetText(returnStrColor, "", fieldTypeLiteral, mcFlow);
                        }
                        else if (xmlInfo.LocalSymbol != null)//来自于自定义类型或内置类型
                        {
                            TBK_TypeName.Text = "局部变量";
                            SetText(titleColor, "Italic", "类型:\r", mcFlow);
                            SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type), mcFlow);

                        }
                        else
                        {
                            var cvt = xmlInfo.Symbol as IParameterSymbol;
                            if (cvt != null)
                            {
                                TBK_TypeName.Text = "函数参数";
                                SetText(titleColor, "Italic", "类型:\r", mcFlow);
                                SetText(returnStrColor, "", CodeAnalysisAssit.GetTypeNameAlias(cvt.Type), mcFlow);
                            }
                        }

                    }
                    else
                    {
                        HideRichTextBox(false);
                    }
                    break;
            }


            // Every refresh replaces the whole document, so nothing from the previous entry
            // remains.
            RTB_MainInfo.Document = mcFlow;
        }


        /// <summary>
        /// 设置可见性
        /// </summary>
        /// <param name="v"></param>
        public void SetVisible(bool v)
        {
            // Popup.IsOpen is a dependency property that must be set on its UI thread, so the
            // change is passed to ThreadInvoker.RunByUiThread; this lets SetVisible be called from
            // other threads.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (v)
                {
                    IsOpen = true;
                }
                else
                {
                    IsOpen = false;
                }
            });

        }

        /// <summary>
        /// 往前按钮按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_PrevClick(object sender, RoutedEventArgs e)
        {
            // At the first entry the index stays at 0 and the same entry is rendered again.
            if(curIndex>0)
            {
                curIndex--;
            }
            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();
        }

        /// <summary>
        /// 往后按钮按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_NextClick(object sender, RoutedEventArgs e)
        {
            // At the last entry the index stays at Count-1, so Next never reads past the list.
            if (curIndex +1 < mxiList.Count)
            {
                curIndex++;
            }
            xmlInfo = mxiList[curIndex];
            RefreshXmlInfo();
        }

    }
}
