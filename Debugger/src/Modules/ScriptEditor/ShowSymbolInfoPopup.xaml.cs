/*
 * Popup that describes a code symbol for the script editor. It holds a list of MemberXmlInfo
 * entries and renders one of them at a time into a FlowDocument. The Loaded handler, Refresh and
 * the Prev/Next buttons pick the entry at curIndex and call RefreshXmlInfo. RefreshXmlInfo sets
 * the kind label and brief name, appends styled runs through SetText, and uses HideRichTextBox to
 * decide whether the body row is shown. SetVisible opens or closes the popup through
 * ThreadInvoker.RunByUiThread.
 */
using CodeAnalysis_Parser;
using Debugger.Viewer.View;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Debugger.Modules.ScriptEditor {

    public partial class ShowSymbolInfoPopup:Popup {
        /// <summary>
        /// Entries to page through. The constructor stores the caller's list reference, and MxiList
        /// can replace it before Refresh is called.
        /// </summary>
        private List<MemberXmlInfo> mxiList=null;
        private PCAutoCompleteView pcAutoCView = null;
        public List<MemberXmlInfo> MxiList { get => mxiList; set => mxiList=value; }
        private EditorEntity editor;
        public EditorEntity Editor { get => editor; set => editor=value; }
        public PCAutoCompleteView Viewer { get => pcAutoCView; set => pcAutoCView=value; }

        /// <summary>
        /// Entry currently rendered; it is set to mxiList[curIndex] before every RefreshXmlInfo
        /// call in this class.
        /// </summary>
        private MemberXmlInfo xmlInfo = null;
        /// <summary>
        /// Maps the single-letter member kind in MemberXmlInfo.Type to its display label. The table
        /// is filled on the first RefreshXmlInfo call.
        /// </summary>
        private Dictionary<string,string> TypeNameDic = new Dictionary<string,string>();
        /// <summary>
        /// Brushes for the run kinds: section titles, plain text, return and value types, parameter
        /// types, and parameter names in the comment list.
        /// </summary>
        private Brush titleColor=CoreHelper.ToBrush("#FF969696");
        private Brush textColor=CoreHelper.ToBrush("#FFFFFFFF");
        private Brush returnStrColor=CoreHelper.ToBrush("#FF45C0EF");
        private Brush paraTypeColor=CoreHelper.ToBrush("#FFB1F109");
        private Brush paraCommentNameColor=CoreHelper.ToBrush("#FFAE81FF");
        public ShowSymbolInfoPopup(EditorEntity parent,PCAutoCompleteView pcAutoCView,List<MemberXmlInfo> mxiList) {
            InitializeComponent();
            Editor=parent;
            MxiList=mxiList;
            this.pcAutoCView = pcAutoCView;
            // The popup starts closed; SetVisible opens it.
            IsOpen =false;
        }
        /// <summary>
        /// Zero-based position in mxiList of the shown entry. Refresh resets it to 0, and the
        /// buttons keep it within 0..Count-1.
        /// </summary>
        private int curIndex = 0;
        private void WindowBase_Loaded(object sender, RoutedEventArgs e) {
            // A single entry has nothing to page through, so both buttons are collapsed and take
            // no layout space.
            if (mxiList.Count==1) {
                Btn_Prev.Visibility=Visibility.Collapsed;
                Btn_Next.Visibility=Visibility.Collapsed;
            }
            xmlInfo=mxiList[curIndex];
            RefreshXmlInfo();
        }
        public void Refresh() {
            // The index is reset before the checks. A null or empty list therefore leaves the
            // index at 0 and keeps the previous content on screen.
            curIndex=0;
            if (mxiList==null) {
                return;
            }
            if (mxiList.Count==0) {
                return;
            }
            if (mxiList.Count==1) {
                // Hidden, unlike the Collapsed used in the Loaded handler, keeps the buttons'
                // layout space.
                Btn_Prev.Visibility=Visibility.Hidden;
                Btn_Next.Visibility=Visibility.Hidden;
            }else {
                Btn_Prev.Visibility=Visibility.Visible;
                Btn_Next.Visibility=Visibility.Visible;
            }
            xmlInfo=mxiList[curIndex];
            RefreshXmlInfo();
        }
        /// <summary>
        /// Appends text at the end of fd as a new styled range. Each branch sets foreground, style
        /// and weight explicitly, so formatting from the previous run is not carried over. The type
        /// argument is "Italic", "Bold", or anything else for normal text. Example:
        /// SetText(titleColor,"Italic","x",fd) followed by SetText(textColor,"","y",fd) gives an
        /// italic x in the title brush, then an upright y in the text brush.
        /// </summary>
        private void SetText(Brush color,string type,string text,FlowDocument fd) {
            TextRange tr;
            switch (type) {
                case "Italic":
                    tr=new TextRange(fd.ContentEnd,fd.ContentEnd);
                    tr.Text=text;
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty,color);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty,FontWeights.Normal);
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty,FontStyles.Italic);
                    break;
                case "Bold":
                    tr=new TextRange(fd.ContentEnd,fd.ContentEnd);
                    tr.Text=text;
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty,color);
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty,FontStyles.Normal);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty,FontWeights.Bold);
                    break;
                default:
                    tr=new TextRange(fd.ContentEnd,fd.ContentEnd);
                    tr.Text=text;
                    tr.ApplyPropertyValue(TextElement.FontStyleProperty,FontStyles.Normal);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty,FontWeights.Normal);//重設為正常字體
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty,color);
                    break;
            }
        }

        //清除正文篇幅
        public void HideRichTextBox(bool visible) {
            // Passing false collapses the body row to zero height and hides its border, leaving
            // only the header. Passing true gives the row the remaining star space again.
            if (!visible) {
                MainGrid.RowDefinitions[1].Height=new GridLength(0);
                TextBorder.Visibility=Visibility.Collapsed;
            } else {
                MainGrid.RowDefinitions[1].Height=new GridLength(1,GridUnitType.Star);
                TextBorder.Visibility=Visibility.Visible;
            }
        }
        /// <summary>
        /// Renders xmlInfo in two parts: the header label and brief name, then a new FlowDocument
        /// whose sections depend on the kind label. The document is assigned to RTB_MainInfo at the
        /// end, so the old content is replaced as a whole. Requires xmlInfo to be set, and reads
        /// mxiList for the overload counter.
        /// </summary>
        public void RefreshXmlInfo() {
            if (TypeNameDic.Count==0) {
                TypeNameDic.Add("M","方法");
                TypeNameDic.Add("F","字段");
                TypeNameDic.Add("T","类型");
                TypeNameDic.Add("E","事件");
                TypeNameDic.Add("P","属性");
                TypeNameDic.Add("N","命名空间");
            }
            // A kind letter that is not in the table is shown as it is, and later falls through to
            // the default case.
            if (TypeNameDic.ContainsKey(xmlInfo.Type)) {
                TBK_TypeName.Text=TypeNameDic[xmlInfo.Type];
            } else {
                TBK_TypeName.Text=xmlInfo.Type;
            }
            string des=xmlInfo.ChildName;
            // Constructors arrive as member names containing ".#ctor". The label is overridden and
            // the marker removed, so "Foo.#ctor" becomes "Foo".
            if (des.Contains(".#ctor")) {
                TBK_TypeName.Text="构造函数";
                des=des.Replace(".#ctor","");
            }
            TBK_Brief.Text=des;
            // An empty remarks string gives no tooltip instead of an empty one.
            TBK_Brief.ToolTip=xmlInfo.Remarks==""?null:xmlInfo.Remarks;
            FlowDocument fd=new FlowDocument();
            fd.LineHeight=2;
            // With several entries the body starts with a counter. For example, curIndex 1 with 3
            // entries prints "2/3".
            if (mxiList.Count>1) {
                HideRichTextBox(true);
                SetText(titleColor,"Italic","重载: ",fd);
                SetText(textColor,"",curIndex+1+"/"+mxiList.Count+"\r",fd);
            }
            string symbol_type="";
            // Only field symbols produce a type alias here, and the field and default cases use
            // it. For any other symbol it stays empty.
            if (xmlInfo.Symbol is IFieldSymbol fs) {
                symbol_type=Debugger.Items.CodeAnalysisAssit.GetTypeNameAlias(fs.Type);
            }
            // Branches on the displayed label text rather than on the kind letter. The labels in
            // TypeNameDic and the constructor override must therefore match these case strings.
            switch (TBK_TypeName.Text) {
                case "构造函数":
                case "方法":
                    HideRichTextBox(true);
                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary,fd);
                        SetText(titleColor,"Italic","\r声明:\r",fd);
                    } else {
                        SetText(titleColor,"Italic","声明:\r",fd);
                    }
                    #region 方法
                    // Reflection data (MI) takes precedence over IMI, and a non-constructor MI is
                    // cast to MethodInfo. With neither, only KeyName is printed as the
                    // declaration.
                    Dictionary<Items.CodeAnalysisAssit.MethodStringTypeEnum,List<string>> methodDic=null;
                    if (xmlInfo.MI!=null) {
                        if (xmlInfo.MI is ConstructorInfo ci) {
                            methodDic=Debugger.Items.CodeAnalysisAssit.GetMethodDicString(ci);
                        } else {
                            methodDic=Debugger.Items.CodeAnalysisAssit.GetMethodDicString((MethodInfo)xmlInfo.MI);
                        }
                    } else if (xmlInfo.IMI!=null) {
                        methodDic=Debugger.Items.CodeAnalysisAssit.GetMethodDicString(xmlInfo.IMI);
                    }

                    if (methodDic!=null) {
                        SetText(returnStrColor,"",methodDic[Items.CodeAnalysisAssit.MethodStringTypeEnum.ReturnType][0]+" ",fd);//#FF45C0EF
                        SetText(textColor,"",methodDic[Items.CodeAnalysisAssit.MethodStringTypeEnum.Func][0]+" ( ",fd);

                        List<string> strParaType=methodDic[Items.CodeAnalysisAssit.MethodStringTypeEnum.ParaType];
                        List<string> strPara=methodDic[Items.CodeAnalysisAssit.MethodStringTypeEnum.Para];
                        // Pairs ParaType[i] with Para[i] and puts a comma after every parameter
                        // but the last. Two parameters print as "int a,string b" between the
                        // parentheses; no parameters give "Name (  )".
                        for (int i=0; i<strParaType.Count; i++) {
                            if (i==strParaType.Count-1) {
                                SetText(paraTypeColor,"",strParaType[i]+" ",fd);
                                SetText(textColor,"",strPara[i],fd);
                            } else {
                                SetText(paraTypeColor,"",strParaType[i]+" ",fd);
                                SetText(textColor,"",strPara[i]+",",fd);
                            }
                        }
                        SetText(textColor,""," )",fd);
                    } else {
                        SetText(textColor,"",xmlInfo.KeyName,fd);
                    }

                    if (xmlInfo.ReturnStr!=""&&xmlInfo.ReturnStr!=null) {
                        SetText(titleColor,"Italic","\r返回值类型:\r",fd);
                        SetText(returnStrColor,"",xmlInfo.ReturnStr,fd);//#FF45C0EF
                    }
                    // The returns comment is printed in brackets right after the return type. If
                    // there is no return type text, it follows the declaration instead.
                    if (xmlInfo.ReturnsComment!=""&&xmlInfo.ReturnsComment!=null) {
                        SetText(textColor,"","["+xmlInfo.ReturnsComment+"]",fd);
                    }
                    if (xmlInfo.Param.Count>0) {
                        SetText(titleColor,"Italic","\r参数注释:\r",fd);
                        // Each parameter comment goes on its own line, and the last one gets no
                        // trailing line break.
                        for (int j=0; j<xmlInfo.Param.Count; j++) {
                            MemberXmlInfo.ParamDefine param=xmlInfo.Param[j];
                            SetText(paraCommentNameColor,"",param.Name+": ",fd);//#FFAE81FF
                            if (j==xmlInfo.Param.Count-1)
                                SetText(textColor,"",param.Comment,fd);
                            else
                                SetText(textColor,"",param.Comment+"\r",fd);

                        }
                    }
                    #endregion
                    break;
                case "字段":
                    // A field with a summary shows the field symbol's type. Without a summary, a
                    // local symbol's own type is used when one is present, and its name replaces
                    // the brief text.
                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        HideRichTextBox(true);
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary+"\r",fd);
                        SetText(titleColor,"Italic","类型:\r",fd);
                        SetText(returnStrColor,"",symbol_type,fd);
                    } else {
                        HideRichTextBox(true);
                        if (xmlInfo.LocalSymbol!=null) {
                            TBK_Brief.Text=xmlInfo.LocalSymbol.Name;
                            SetText(titleColor,"Italic","类型:\r",fd);
                            SetText(returnStrColor,"",Items.CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type),fd);
                        } else {
                            SetText(titleColor,"Italic","类型:\r",fd);
                            SetText(returnStrColor,"",symbol_type,fd);
                        }
                    }
                    break;
                case "命名空间":
                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        HideRichTextBox(true);
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary,fd);
                    } else {
                        // No summary means there is nothing to show, so the body row is collapsed.
                        // The type and event cases follow the same pattern.
                        HideRichTextBox(false);
                    }
                    break;
                case "类型":
                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        HideRichTextBox(true);
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary,fd);
                    } else {
                        HideRichTextBox(false);
                    }
                    break;
                case "事件":
                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        HideRichTextBox(true);
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary,fd);
                    } else {
                        HideRichTextBox(false);
                    }
                    break;
                case "属性":
                    // Properties always show the body, even when the summary, value type and value
                    // comment are all empty.
                    HideRichTextBox(true);

                    if (xmlInfo.Summary!=""&&xmlInfo.Summary!=null) {
                        SetText(titleColor,"Italic","概要:\r",fd);
                        SetText(textColor,"",xmlInfo.Summary+"\r",fd);
                    }
                    if (xmlInfo.ReturnStr!=""&&xmlInfo.ReturnStr!=null) {
                        SetText(titleColor,"Italic","值类型:\r",fd);
                        SetText(returnStrColor,"",xmlInfo.ReturnStr+"\r",fd);//#FF45C0EF
                    }
                    if (xmlInfo.ReturnsComment!=""&&xmlInfo.ReturnsComment!=null) {
                        SetText(titleColor,"Italic","值信息:\r",fd);
                        if (xmlInfo.ReturnsComment!="") {
                            SetText(textColor,"",xmlInfo.ReturnsComment,fd);
                        }
                    }
                    break;
                default:
                    // Reached for kind letters without a label. A field-type alias or a local
                    // symbol relabels the entry as a local variable. Otherwise a parameter symbol
                    // is labelled as a function parameter, and any other symbol shows only its
                    // name over an empty body. Without a symbol the body is hidden.
                    if (xmlInfo.Symbol!=null) {
                        HideRichTextBox(true);
                        TBK_Brief.Text=xmlInfo.Symbol.Name;
                        
                        if (symbol_type!=null&&symbol_type!="") {
                            TBK_TypeName.Text="局部变量";
                            SetText(titleColor,"Italic","类型:\r",fd);
                            SetText(returnStrColor,"",symbol_type,fd);
                        } else if (xmlInfo.LocalSymbol!=null) {
                            TBK_TypeName.Text="局部变量";
                            SetText(titleColor,"Italic","类型:\r",fd);
                            SetText(returnStrColor,"",Items.CodeAnalysisAssit.GetTypeNameAlias(xmlInfo.LocalSymbol.Type),fd);
                        } else {
                            if (xmlInfo.Symbol is IParameterSymbol p) {
                                TBK_TypeName.Text="函数参数";
                                SetText(titleColor,"Italic","类型:\r",fd);
                                SetText(returnStrColor,"",Items.CodeAnalysisAssit.GetTypeNameAlias(p.Type),fd);
                            }
                        }
                    }else
                        HideRichTextBox(false);
                    break;
            }
            RTB_MainInfo.Document=fd;
        }
        public void SetVisible(bool v) {
            // The IsOpen change runs inside ThreadInvoker.RunByUiThread instead of being set
            // directly by the caller.
            Debugger.Dispatch.ThreadInvoker.Instance.RunByUiThread(() => {
                if (v) {
                    IsOpen=true;
                } else {
                    IsOpen=false;
                }
            });
        }

        private void Btn_PrevClick(object sender,RoutedEventArgs e) {
            // The index stays at 0 on the first entry, and the entry is re-rendered even when the
            // index did not move.
            if (curIndex>0) {
                curIndex--;
            }
            xmlInfo=mxiList[curIndex];
            RefreshXmlInfo();
        }

        private void Btn_NextClick(object sender,RoutedEventArgs e) {
            // The index stops at the last entry, Count-1, and the entry is re-rendered either way.
            if (curIndex+1<mxiList.Count) {
                curIndex++;
            }
            xmlInfo=mxiList[curIndex];
            RefreshXmlInfo();
        }
    }
}
