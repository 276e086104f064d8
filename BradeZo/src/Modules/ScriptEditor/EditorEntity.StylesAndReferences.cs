/*
 * Sets up and drives the Scintilla editors in the script editor: themes, margins, fonts,
 * bookmarks, folding and mouse navigation, plus the type tables that feed keyword highlighting and
 * autocompletion. SetScintillaToCurrentOptions is the entry point for each document; it calls
 * InitColors, InitSyntaxColoring, InitNumberMargin, InitBookmarkMargin and InitCodeFolding in that
 * order, then applies the view menu toggles and hooks the editor events. Every color comes from an
 * application resource, is packed into a 0xRRGGBB int by ColorConverter and turned back into a
 * color by IntToColor or IntToMediaColor. Reference parsing runs in two steps:
 * ParseProjectAssemblyRef fills Objects from the project's assemblies, and
 * ParseKeywordsProjectAssemblyRef then turns Objects into keyword strings and autocomplete
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using AvalonDock.Layout;
using Newtonsoft.Json;
using BradeZo.Model;
using ScintillaNET;
using ScintillaNET.WPF;
using System.Windows.Input;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using Style = ScintillaNET.Style;
using Brushes = System.Windows.Media.Brushes;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// EditorEntity.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEntity : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Sidebar Methods

        private void unfoldLevelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Expands the fold at the caret's line in the active editor; does nothing when no
            // document is active.
            if (ActiveDocument == null) return;
            ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine].FoldLine(FoldAction.Expand);
        }

        private void foldAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Collapses every fold in the active editor. The guard makes the menu item a no-op
            // when no document is open.
            if (ActiveDocument == null) return;
            ActiveDocument.Scintilla.FoldAll(FoldAction.Contract);
        }

        private void unfoldAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Expands every fold in the active editor; skipped when no document is active.
            if (ActiveDocument == null) return;
            ActiveDocument.Scintilla.FoldAll(FoldAction.Expand);
        }
        #endregion Sidebar Methods



        public DocumentForm ActiveDocument
        {
            get
            {
                // Worked out again on every access: the first document whose IsActive is set, or
                // null when none is. Callers that read it several times in a row repeat this
                // search each time.
                return GetAllDocuments().FirstOrDefault(c => c.IsActive);
            }
        }
        public IEnumerable<DocumentForm> Documents
        {
            get
            {
				// Returns what GetAllDocuments returns on each read; nothing is cached here.
				return GetAllDocuments();
			}
        }

        public ObservableCollection<CompileResult> ResultDispInfo
        {
            get
            {
                return resultDispInfo;
            }
            set
            {
                resultDispInfo = value;
                // Raising the change notification lets bindings to the compile results pick up a
                // whole new collection, not just changes inside the old one.
                OnPropertyChanged("ResultDispInfo");
            }
        }





        #region Event Linking

		/// <summary>
		/// Toggle burkmark on margin click.
		/// </summary>
        private void TextArea_MarginClick(object sender, MarginClickEventArgs e)
        {
            // Acts on the active document's editor instead of the sender, so the click is applied
            // to whichever document IsActive names.
            if (ActiveDocument == null) return;
            ScintillaWPF scin = ActiveDocument.Scintilla;
			// Only the bookmark margin toggles markers; clicks on the line-number margin, which is
			// also sensitive, pass through with no effect.
			if (e.Margin == BOOKMARK_MARGIN)
                {
                // Do we have a marker for this line?
                Line line = scin.Lines[scin.LineFromPosition(e.Position)];
                // MarkerGet returns a bit mask of the markers on the line, so testing bit
                // BOOKMARK_MARKER tells whether this line already has a bookmark; a second click
                // on the same line removes what the first one added.
                if ((line.MarkerGet() & (1 << BOOKMARK_MARKER)) > 0)
                {
                    // Remove existing bookmark
                    line.MarkerDelete(BOOKMARK_MARKER);
                }
                else
                {
                    // Add bookmark
                    line.MarkerAdd(BOOKMARK_MARKER);
                }

            }
        }
        #endregion Event Linking
       
        #region Init

        void InitializeFileSystemObjects()
        {
            // Null-conditional, so nothing happens if the tree view does not exist yet.
            ScriptTreeView?.RefreshTreeView();
        }
        #endregion Init

        #region Main Menu Commands



        /// <summary>
        /// Flips only between Visible and Collapsed; any value other than Visible, Hidden included,
        /// comes back as Visible.
        /// </summary>
        static Visibility Toggle(Visibility v)
        {
            if (v == Visibility.Visible)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }
        private void showCompileInfo_Click(object sender, RoutedEventArgs e)
        {
            // Flips the compile-info display flag on each click.
            if(compileInfoDisp)
            compileInfoDisp = false;
        else compileInfoDisp = true;
        }
        private void FontChanged(object sender, RoutedEventArgs e)
        {
            // The menu item's header text is the font key passed to ChangeFont, so headers must
            // match the names handled in its switch; a header that matches none of them selects
            // the default font.
            MenuItem m = sender as MenuItem;
            string type = m.Header.ToString();
            ChangeFont(type);
        }
        #endregion Main Menu Commands
        
        #region Project Config

        /// <summary>
        /// Holds the project that was shown before the latest assignment to CurProjConfig.
        /// </summary>
        public ProjectConfigClass PrevProjConfig { get; set; }

        /// <summary>
        /// 当前显示的项目
        /// </summary>
        public ProjectConfigClass CurProjConfig
        {
            get
            {
                return curProjConfig;
            }
            // Each assignment moves the old value into PrevProjConfig first. Assigning the same
            // project twice leaves both properties pointing at it.
            set
            {
                //备份上一个显示的项目
                PrevProjConfig = curProjConfig;
                curProjConfig = value;
            }
        }
        #endregion Project Configuration


        #region Uncategorized

        /// <summary>
        /// Initialize the bookmark margin
        /// </summary>
        private void InitBookmarkMargin(ScintillaWPF ScintillaNet)
        {
            // Only the two bookmark colors below are used for drawing in this method.
            int Paper_BackColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器背景颜色"));
            int BookmarkBack_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_书签背景颜色"));
            int BookmarkFore_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_书签前景颜色"));

            // Margin BOOKMARK_MARGIN is made clickable so TextArea_MarginClick receives the
            // clicks. Its mask holds only the bookmark marker's bit, so no other marker is drawn
            // in this margin.
            Margin margin = ScintillaNet.Margins[BOOKMARK_MARGIN];
            margin.Width = 20;
            margin.Sensitive = true;
            margin.Type = MarginType.Symbol;
            margin.Mask = (1 << BOOKMARK_MARKER);

            // The bookmark is drawn as a circle in the theme's bookmark fill and outline colors.
            Marker marker = ScintillaNet.Markers[BOOKMARK_MARKER];
            marker.Symbol = MarkerSymbol.Circle;
            marker.SetBackColor(IntToColor(BookmarkBack_SetColor));
            marker.SetForeColor(IntToColor(BookmarkFore_SetColor));
            marker.SetAlpha(AnnotationsStyle);
        }

        /// <summary>
        /// Initialize the code folding margin
        /// </summary>
        private void InitCodeFolding(ScintillaWPF ScintillaNet)
        {
            // The fold margin and its highlight both use the editor background, so the margin
            // blends in with the text area.
            int Paper_BackColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器背景颜色"));
            int Tree_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器一般前景颜色"));

            ScintillaNet.SetFoldMarginColor(true, IntToMediaColor(Paper_BackColor));
            ScintillaNet.SetFoldMarginHighlightColor(true, IntToMediaColor(Paper_BackColor));

            // Enable code folding
            ScintillaNet.SetProperty("fold", "1");
            // The "fold" property turns on lexer folding, and "fold.compact" tells the lexer to
            // include trailing blank lines in the fold above them.
            ScintillaNet.SetProperty("fold.compact", "1");




            // Configure the fold margin (Margin 3)
            ScintillaNet.Margins[FOLDING_MARGIN].Type = MarginType.Symbol;
            // MaskFolders selects only the fold marker bits, so bookmarks and other markers stay
            // out of this margin.
            ScintillaNet.Margins[FOLDING_MARGIN].Mask = Marker.MaskFolders;
            ScintillaNet.Margins[FOLDING_MARGIN].Sensitive = true;
            ScintillaNet.Margins[FOLDING_MARGIN].Width = 20;

            // Set colors for all folding markers
            for (int i = 25; i <= 31; i++)
            {
                // Scintilla keeps marker numbers 25 to 31 for fold markers, so this loop colors
                // exactly the folder symbols set up below: the foreground fills the inside of each
                // box and the background draws the frame and tree lines.
                ScintillaNet.Markers[i].SetForeColor(IntToColor(Paper_BackColor)); // 旗形被框架内部的颜色
                ScintillaNet.Markers[i].SetBackColor(IntToColor(Tree_SetColor)); // 框架本身的颜色
            }
            // Configure folding markers with respective symbols

            ScintillaNet.Markers[Marker.FolderOpen].Symbol = MarkerSymbol.BoxMinus;
            // Plus and minus boxes mark fold heads, and the line, corner and T symbols draw the
            // tree that links them.
            ScintillaNet.Markers[Marker.Folder].Symbol = MarkerSymbol.BoxPlus;
            ScintillaNet.Markers[Marker.FolderSub].Symbol = MarkerSymbol.VLine;
            ScintillaNet.Markers[Marker.FolderTail].Symbol = MarkerSymbol.LCorner;
            ScintillaNet.Markers[Marker.FolderEnd].Symbol = MarkerSymbol.BoxPlusConnected;
            ScintillaNet.Markers[Marker.FolderOpenMid].Symbol = MarkerSymbol.BoxMinusConnected;
            ScintillaNet.Markers[Marker.FolderMidTail].Symbol = MarkerSymbol.TCorner;

            // Enable automatic folding
            ScintillaNet.AutomaticFold = (AutomaticFold.Show | AutomaticFold.Click | AutomaticFold.Change);
        }

        private void InitColors(ScintillaWPF ScintillaNet)
        {
            // The caret color is a WPF Color and is used as is, while the selection color goes
            // through the int packing and back to a WPF Color.
            System.Windows.Media.Color CaretFore_SetColor = (System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器光标颜色");
            int SelectText_BackColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_选中文本背景颜色"));
            ScintillaNet.CaretForeColor = CaretFore_SetColor;
            
            ScintillaNet.SetSelectionBackColor(true, IntToMediaColor(SelectText_BackColor));
        }

        /// <summary>
        /// Initialize the line number margin.
        /// </summary>
        private void InitNumberMargin(ScintillaWPF ScintillaNet)
        {
            // Line-number and indent-guide colors are read from the theme resources first and then
            // applied to their styles.
            int LineNumberBack_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_序号边栏背景颜色"));
            int LineNumberFore_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_序号边栏前景颜色"));
            int BraceBack_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_缩进引导线背景颜色"));
            int BraceFore_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_缩进引导线前景颜色"));

            

            // The line-number style is set apart from Default, so its size and colors are not
            // affected by later changes to the text font.
            ScintillaNet.Styles[ScintillaNET.Style.LineNumber].Size = 6;
            ScintillaNet.Styles[ScintillaNET.Style.LineNumber].BackColor = IntToColor(LineNumberBack_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.LineNumber].ForeColor = IntToColor(LineNumberFore_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.IndentGuide].ForeColor = IntToColor(BraceFore_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.IndentGuide].BackColor = IntToColor(BraceBack_SetColor);
            // The indent-guide style gets colors but is set invisible here.
            ScintillaNet.Styles[ScintillaNET.Style.IndentGuide].Visible = false;
            const int NUMBER_MARGIN = 1;

            // Margin 1 shows line numbers. Mask 0 keeps all markers out of it, and because it is
            // sensitive its clicks also reach TextArea_MarginClick.
            Margin margin = ScintillaNet.Margins[NUMBER_MARGIN];
            margin.Width = LINE_NUMBERS_MARGIN_WIDTH;
            margin.Type = MarginType.Number;
            margin.Sensitive = true;
            margin.Mask = 0;

            // These handlers are added each time the method runs, so running it twice for one
            // editor delivers each margin click and dwell twice.
            ScintillaNet.MarginClick += TextArea_MarginClick;

            // Setting this allows us to pick up the DwellStart and DwellEnd events.
            ScintillaNet.MouseDwellTime = 150;
            // With a 150 ms dwell time, DwellStart fires after the mouse has rested that long over
            // the text.
            ScintillaNet.DwellStart += ScintillaNet_DwellStart;

        }
        /// <summary>
        /// 安装字体
        /// </summary>
        /// <param name="fontFilePath">字体文件路径 </param>
        public static void AddFont(string fontFilePath,string fontName = "Default")
        {
            // A null, empty or missing path returns before any font work is done.
            if (fontFilePath == "")
                return;
            if (fontFilePath == null)
                return;
            if (!File.Exists(fontFilePath))
                return;

            string fontFamily="";
            // With the name "Default", the family name is read from the font file itself through a
            // private collection; the name of the first family in the file is used.
            if (fontName == "Default")
            {
                System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();//创建字体集
                pfc.AddFontFile(fontFilePath);//加入字体文件
                fontFamily= pfc.Families[0].Name;//name字段是字体名
            }
            else
            {
                fontFamily = fontName;
            }
            #region 检测是否已经安装了自定义字体，防止多次安装出问题
            bool ret = false;
            // When the requested family is not available, System.Drawing builds the font from a
            // substitute family, so a name that matches the request shows the font can already be
            // found and needs no install.
            using (Font fontTest = new System.Drawing.Font(fontFamily, 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel))
            {
                if (fontTest.Name == fontFamily)
                {
                    ret = true;//程序中找到安装的字体
                }
                else
                {
                    ret = false;//程序中没有找到安装的字体
                }
            }
            #endregion

            // Installs only when the check failed; the return value is ignored and any exception
            // is discarded, so a failed install leaves the editor on a fallback font.
            if (ret == false)//如果没有找到才安装
            {
                try
                {
                    int res = AddFontResource(fontFilePath);
                }
                catch
                {

                }
            }
        }

        public void ChangeFont(string font)
        {
            DocumentForm doc = ActiveDocument;
            // Everything below, including saving the setting, is skipped when there is no active
            // document or editor.
            if (doc!=null && doc.Scintilla!=null)
            {
                ScintillaWPF ScintillaNet = doc.Scintilla;

                // Maps the menu header to an editor font family; any header other than the two
                // listed gets the same family as "Monaco Font".
                switch (font)
                {
                    case "Source Code Pro Font":
                        CurrentFont = "Souce Code Pro Semibold Yahei";
                        break;
                    case "Monaco Font":
                        CurrentFont = "YaHei Monaco Hybird";
                        break;
                    default:
                        CurrentFont = "YaHei Monaco Hybird";
                        break;
                }
                // Saves the choice by writing the whole local config as indented JSON to local.cfg
                // in the application directory. Any write or serialization failure is discarded,
                // so the change still applies for this session.
                try
                {
                    string path = Associate.GetApplicationDirectory();
                    DataModel.model.LocalConfigInfo.ScriptFont = CurrentFont;
                    string str = JsonConvert.SerializeObject(DataModel.model.LocalConfigInfo, Formatting.Indented);
                    File.WriteAllText(path + "\\local.cfg", str);
                }
                catch
                {

                }

                // Only the Default style of the active editor is changed here; other open
                // documents keep their font.
                ScintillaNet.Styles[ScintillaNET.Style.Default].Font = CurrentFont;
            }
        }
        public string GetFont()
        {
            // An empty CurrentFont means the font has not been resolved yet. Once it holds a
            // value, later calls return it without reading the config.
            if (CurrentFont == "")
            {
                // A stored non-empty ScriptFont wins. Otherwise the default family is chosen and
                // written to local.cfg; if the config object is missing, that write throws and the
                // catch drops it, while CurrentFont keeps the default.
                if (DataModel.model.LocalConfigInfo != null && DataModel.model.LocalConfigInfo.ScriptFont != "")
                {
                    CurrentFont = DataModel.model.LocalConfigInfo.ScriptFont;
                }
                else
                {
                    CurrentFont = "YaHei Monaco Hybird";
                    try
                    {
                        string path = Associate.GetApplicationDirectory();
                        DataModel.model.LocalConfigInfo.ScriptFont = CurrentFont;
                        string str = JsonConvert.SerializeObject(DataModel.model.LocalConfigInfo, Formatting.Indented);
                        File.WriteAllText(path + "\\local.cfg", str);
                    }
                    catch
                    {

                    }
                }
            }
            return CurrentFont;
        }
        public int ColorConverter(System.Windows.Media.Color color)
        {
            // Packs a color into 0xRRGGBB and drops alpha, e.g. R=0x12, G=0x34, B=0x56 gives
            // 0x123456; IntToColor and IntToMediaColor unpack the same layout.
            return color.R << 16 | color.G << 8 | color.B;
        }

        /// <summary>
        /// 初始化语法高亮
        /// </summary>
        /// <param name="ScintillaNet"></param>
        /// <param name="_fontSize">null则使用资源文件定义的字体大小</param>
        private void InitSyntaxColoring(ScintillaWPF ScintillaNet,int? _fontSize = null)
        {
            // An explicit _fontSize overrides the theme's text size resource.
            int FontSize_SetColor = _fontSize ?? Convert.ToInt32(Application.Current.FindResource("脚本编辑器文本字体大小"));
            int Paper_BackColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器背景颜色"));
            int Foreground_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器一般前景颜色"));

            int Default_Color = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_默认颜色"));
            int Identifier_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_识别符颜色"));
            int SC_COMMENT_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_注释颜色"));
            int SC_COMMENTLINE_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_行注释颜色"));
            int SC_COMMENTDOC_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_文本注释颜色"));
            int SC_OPERATOR_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_数字颜色"));
            int SC_STRING_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_字符串颜色"));
            int SC_STRINGEOL_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_字符颜色"));
            int SC_Type_Mask_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_预处理颜色"));
            int SC_COMMENTDOCKEYWORD_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_注释文本关键字颜色"));
            int SC_Annotation_Mask_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_运算符颜色"));
            int SC_Decorator_Mask_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_正则颜色"));
            int SC_COMMENTLINEDOC_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_行文本注释颜色"));
            int SC_WORD_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_第一文字颜色"));
            int SC_WORD2_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_第二文字颜色"));
            int SC_COMMENTDOCKEYWORDERROR_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_注释文本关键字错误颜色"));
            int SC_GLOBALCLASS_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_全局类型颜色"));     
            int SC_TASKMARKER_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_任务标注颜色"));       
            int ANNOTATION_STYLE_BACK_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_附注前景颜色"));   
            int ANNOTATION_STYLE_FORE_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_附注背景颜色"));
            int ANNOTATION_EXCEPTION_STYLE_FORE_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_异常附注前景颜色"));
            int ANNOTATION_EXCEPTION_STYLE_BACK_SetColor = ColorConverter((System.Windows.Media.Color)Application.Current.FindResource("脚本编辑器_文本_异常附注背景颜色"));

            // Both bundled fonts are checked and installed, if needed, before any style names
            // them, so the family chosen by GetFont can be found.
            AddFont(Associate.GetApplicationDirectory() + "\\Resources\\Fonts\\Souce Code Pro Semibold Yahei.ttf", "Default");
            AddFont(Associate.GetApplicationDirectory() + "\\Resources\\Fonts\\YaHeiMonacoHybrid.ttf", "Default");
            // Reset the styles。样式使用环境外观资源定义
            ScintillaNet.StyleResetDefault();

            // StyleResetDefault first clears Default. Then Default gets font, size, background and
            // text color, and StyleClearAll copies Default into every style. Only after that are
            // per-token foregrounds set, so every token shares the background and font; in the
            // other order the copy would wipe the token colors.
            ScintillaNet.Styles[ScintillaNET.Style.Default].Font = GetFont();
            ScintillaNet.Styles[ScintillaNET.Style.Default].Size = FontSize_SetColor;
            ScintillaNet.Styles[ScintillaNET.Style.Default].BackColor = IntToColor(Paper_BackColor);
            ScintillaNet.Styles[ScintillaNET.Style.Default].ForeColor = IntToColor(Default_Color);
            ScintillaNet.StyleClearAll();

            // Configure the CPP (C#) lexer styles
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Identifier].ForeColor = IntToColor(Identifier_SetColor);
            // Each token style of the C++ lexer takes its foreground from the matching theme
            // resource.
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Comment].ForeColor = IntToColor(SC_COMMENT_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.CommentLine].ForeColor = IntToColor(SC_COMMENTLINE_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.CommentDoc].ForeColor = IntToColor(SC_COMMENTDOC_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Number].ForeColor = IntToColor(SC_OPERATOR_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.String].ForeColor = IntToColor(SC_STRING_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Character].ForeColor = IntToColor(SC_STRINGEOL_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Preprocessor].ForeColor = IntToColor(SC_Type_Mask_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Operator].ForeColor = IntToColor(SC_Annotation_Mask_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Regex].ForeColor = IntToColor(SC_Decorator_Mask_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.CommentLineDoc].ForeColor = IntToColor(SC_COMMENTLINEDOC_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Word].ForeColor = IntToColor(SC_WORD_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.Word2].ForeColor = IntToColor(SC_WORD2_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.CommentDocKeyword].ForeColor = IntToColor(SC_COMMENTDOCKEYWORD_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.CommentDocKeywordError].ForeColor = IntToColor(SC_COMMENTDOCKEYWORDERROR_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.GlobalClass].ForeColor = IntToColor(SC_GLOBALCLASS_SetColor);
            ScintillaNet.Styles[ScintillaNET.Style.Cpp.TaskMarker].ForeColor = IntToColor(SC_TASKMARKER_SetColor);
            // Normal and exception annotations get their own colors and font. Hotspot makes
            // annotation text clickable.
            ScintillaNet.Styles[AnnotationsStyle].BackColor = IntToColor(ANNOTATION_STYLE_BACK_SetColor);
            ScintillaNet.Styles[AnnotationsStyle].ForeColor = IntToColor(ANNOTATION_STYLE_FORE_SetColor);
            ScintillaNet.Styles[AnnotationsStyle].Font = "微软雅黑";
            ScintillaNet.Styles[AnnotationsStyle].Hotspot = true;

            ScintillaNet.Styles[AnnotationsExceptionStyle].BackColor = IntToColor(ANNOTATION_EXCEPTION_STYLE_BACK_SetColor);
            ScintillaNet.Styles[AnnotationsExceptionStyle].ForeColor = IntToColor(ANNOTATION_EXCEPTION_STYLE_FORE_SetColor);
            ScintillaNet.Styles[AnnotationsExceptionStyle].Font = "微软雅黑";
            ScintillaNet.Styles[AnnotationsExceptionStyle].Hotspot = true;

            // Set the lexer
            ScintillaNet.Lexer = ScintillaNET.Lexer.Cpp;
            
            // Keyword list 0 of the C++ lexer is filled from KnownKeywordsSet1 and drawn in the
            // Word style set above.
            ScintillaNet.Scintilla.SetKeywords(0, KnownKeywordsSet1);
        }

        /// <summary>
        /// 为文档设置常规样式
        /// </summary>
        private void SetScintillaToCurrentOptions(DocumentForm doc, int? _fontSize = null)
        {
            // Sets up one document's editor; each call adds the event handlers below again, so it
            // is meant to run once per document.
            const int NUMBER_MARGIN = 1;
            ScintillaWPF ScintillaNet = doc.Scintilla;
            ScintillaNet.KeyDown += ScintillaNet_KeyDown;
            // The wrap mode set below is overwritten by the word-wrap menu check further down.
            ScintillaNet.InsertCheck += ScintillaNet_InsertCheck;
            //Turn off wrap
            ScintillaNet.WrapMode = ScintillaNET.WrapMode.None;
            //Highlight Indent Guides
            ScintillaNet.IndentationGuides = ScintillaNET.IndentView.LookBoth;

            //Set Color
            InitColors(ScintillaNet);
            // Configure the default style
            InitSyntaxColoring(ScintillaNet, _fontSize);

            //Initial Margins
            InitNumberMargin(ScintillaNet);
            // The init calls run in sequence: InitSyntaxColoring resets every style, so it runs
            // after InitColors and before the margin setup that changes the line-number style.
            InitBookmarkMargin(ScintillaNet);
            InitCodeFolding(ScintillaNet);

            // The view menu decides the final state: the line-number margin width set by
            // InitNumberMargin is zeroed here when the menu item is unchecked.
            if (lineNumbersMenuItem.IsChecked)
                doc.Scintilla.Margins[NUMBER_MARGIN].Width = LINE_NUMBERS_MARGIN_WIDTH;
            else
                doc.Scintilla.Margins[NUMBER_MARGIN].Width = 0;

            // Whitespace marks are shown at all times or never, following the menu item.
            if (whitespaceMenuItem.IsChecked)
                doc.Scintilla.ViewWhitespace = ScintillaNET.WhitespaceMode.VisibleAlways;
            else
                doc.Scintilla.ViewWhitespace = ScintillaNET.WhitespaceMode.Invisible;

            if (wordWrapMenuItem.IsChecked)
                doc.Scintilla.WrapMode = ScintillaNET.WrapMode.Word;
            else
                doc.Scintilla.WrapMode = ScintillaNET.WrapMode.None;

            // End-of-line marks follow their menu item, and the shared zoom level is applied so a
            // new document matches the others.
            doc.Scintilla.ViewEol = endOfLineMenuItem.IsChecked;

            doc.Scintilla.Zoom = _zoomLevel;
            //拦截键盘字符，做代码提示
            doc.Scintilla.CharAdded += Scintilla_CharAdded;
            // UpdateUI is raised after caret, selection or content changes, next to CharAdded for
            // typed characters.
            doc.Scintilla.UpdateUI += Scintilla_UpdateUI;

            doc.Scintilla.KeyDown += Scintilla_KeyDown;
            doc.Scintilla.KeyUp += Scintilla_KeyUp;
            doc.Scintilla.MouseDown += Scintilla_MouseDown;
            // Selection and close events are hooked on the document itself, not on its editor.
            doc.IsSelectedChanged += Doc_IsSelectedChanged;
            doc.Closed += Doc_Closed;
        }

        /// <summary>
        /// 关闭时，刪除临時文件。
        /// </summary>
        private void Doc_Closed(object sender, EventArgs e)
        {
            // Only files ending in ".cstmp" are deleted when closed; the check is case-sensitive,
            // and a failed delete is ignored so closing continues.
            DocumentForm doc = sender as DocumentForm;
            if (doc.FilePath.EndsWith(".cstmp"))
            {
                try
                {
                    File.Delete(doc.FilePath);
                }
                catch
                {

                }
            }
        }

        #region Themes

        private void Scintilla_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The mouse's back and forward side buttons move to the previous and next document.
            if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
            {
                MoveDocPrev();
            }
            if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
            {
                MoveDocNext();
            }
        }

        #endregion Themes

        void SetIndent(ScintillaNET.Scintilla scin, int line, int indent)
        {
            // Sends the indentation message straight to Scintilla; indent is in columns, not
            // characters, so with tabs a single tab can count for several columns.
            scin.DirectMessage(SCI_SETLINEINDENTATION, new IntPtr(line), new IntPtr(indent));
        }

        int GetIndent(ScintillaNET.Scintilla scin, int line)
        {
            // Returns the line's indentation in columns as given by the direct message.
            return scin.DirectMessage(SCI_GETLINEINDENTATION, new IntPtr(line), IntPtr.Zero).ToInt32();
        }

        #endregion Themes

        public static Color IntToColor(int rgb)
        {
            // Unpacks 0xRRGGBB with alpha forced to 255, e.g. 0x123456 becomes opaque (0x12, 0x34,
            // 0x56); the byte casts keep only the low 8 bits of each shift.
            return System.Drawing.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
        public static System.Windows.Media.Color IntToMediaColor(int rgb)
        {
            // Same unpacking as IntToColor, but to a WPF color.
            return System.Windows.Media.Color.FromArgb((byte)255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
        public static System.Windows.Media.Color IntToMediaColorARGB(uint argb)
        {
            // Reads alpha from the top byte, so 0x80FF0000 gives half-transparent red; a value
            // built by ColorConverter has alpha 0 and would be fully transparent here.
            return System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public Point GetScriptEditOffset()
        {
            // PointToScreen returns device pixels; TransformFromDevice converts them to
            // device-independent units, e.g. at 150% scaling (300, 150) becomes (200, 100).
            Point p = MainBorder.PointToScreen(new Point(0, 0));
            p = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(p);
            return p;
        }

        /// <summary>
        /// 得到扩展的Symbolinfo显示的位置
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Point GetSymbolInfoLocation(int position)
        {
            // Returns (0, 0) when no document is active.
            var caretPos = position;
            if (ActiveDocument == null) return new Point(0, 0);
            // X and Y are the pixel position of the given text position in the editor's client
            // area.
            System.Drawing.Point loc = new System.Drawing.Point(ActiveDocument.Scintilla.PointXFromPosition(caretPos), ActiveDocument.Scintilla.Scintilla.PointYFromPosition(caretPos));
            // Moving down by the font height plus 2 pixels puts the point just below the line that
            // holds the position.
            loc.Offset(0, ActiveDocument.Scintilla.Scintilla.Font.Height + 2);
            Point src = new Point(loc.X, loc.Y);
            // Converted to device-independent units before the fixed (18, 36) offset is added, so
            // that offset is in WPF units.
            src = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(src);
            src.Offset(18, 36);
            return src;
        }

        public void GetMethodInfoFromType(Type type)
        {
            // GetMethods returns the public methods, inherited ones included, and each is stored
            // with the type it was read from.
            foreach (MethodInfo method in type.GetMethods())
            {
                methodDic.Add(method, type);
            }
        }

        /// <summary>
        /// 分析引用类
        /// </summary>
        public void ParseKeywordsProjectAssemblyRef()
        {
            // Both keyword strings and the autocomplete list are rebuilt from scratch. Objects
            // must already be filled by ParseProjectAssemblyRef, or the results are empty.
            KeywordsSet2_Reference = "";
            KeywordsSet3_Reference = "";
            ReferenceAutoCList.Clear();
            string a = "";

            List<string> _set2KeyList = new List<string>();
            List<string> _set3KeyList = new List<string>();

            foreach (var item in Objects)
            {
                // Types that are neither public nor nested public are skipped.
                if (!item.Value.IsPublic && !item.Value.IsNestedPublic)
                {
                }
                else
                {
                    // Drops the generic arity suffix, e.g. "List`1" becomes "List", so the keyword
                    // matches how the name is written in code.
                    if (item.Key.Contains("`"))
                    {
                        a = item.Key;
                        a = a.Substring(0, a.IndexOf("`"));
                    }
                    else a = item.Key;
                    // Names longer than 9 characters that end in "Attribute" add only their stem
                    // to list 2 and skip autocomplete, e.g. "ObsoleteAttribute" adds "Obsolete".
                    // "Attribute" itself, or a name with it in the middle, goes on to the checks
                    // below.
                    if (a.Contains("Attribute"))
                    {
                        if (a.Length > 9)
                        {
                            int index = a.LastIndexOf("Attribute");
                            if (a.LastIndexOf("Attribute") == a.Length - 9)
                            {
                                _set2KeyList.Add(a.Substring(0, index));

                                continue;
                            }
                        }
                    }
                    // Enums go to keyword list 3, while interfaces, classes and everything else go
                    // to list 2. Only the last case is tagged KeyWord instead of Type for
                    // autocomplete.
                    if (item.Value.IsEnum)
                    {
                        ReferenceAutoCList.Add(new PCAutoCompleteInfo(a, PCAutoCompleteInfo.ItemTypeEnum.Type));
                        _set3KeyList.Add(a);
                    }
                    else if (item.Value.IsInterface)
                    {
                        ReferenceAutoCList.Add(new PCAutoCompleteInfo(a, PCAutoCompleteInfo.ItemTypeEnum.Type));
                        _set2KeyList.Add(a);
                    }
                    else if (item.Value.IsClass)
                    {
                        ReferenceAutoCList.Add(new PCAutoCompleteInfo(a, PCAutoCompleteInfo.ItemTypeEnum.Type));
                        _set2KeyList.Add(a);
                    }
                    else
                    {
                        ReferenceAutoCList.Add(new PCAutoCompleteInfo(a, PCAutoCompleteInfo.ItemTypeEnum.KeyWord));
                        _set2KeyList.Add(a);
                    }
                }
            }

            // Joined with single spaces, the form Scintilla expects for a keyword list.
            KeywordsSet2_Reference = string.Join(" ", _set2KeyList);
            KeywordsSet3_Reference = string.Join(" ", _set3KeyList);
        }
        public CodeAnalysis_Parser Parser
        {
            // Read-only; the parser is set elsewhere.
            get { return parser; }
        }

        /// <summary>
        /// 测试文件是否已在窗口上打开
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public DocumentForm GetFileIsOpenInFrom(string filePath)
        {
            // Compares paths by ordinal, ignoring case, and returns the first match or null.
            // filePath must not be null, since Equals is called on it.
            foreach (DocumentForm doc in Documents)
            {
                if (filePath.Equals(doc.FilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return doc;
                }
            }
            return null;
        }
        public static Encoding GetEncoding(string filename)
        {
            // Reads up to four leading bytes. A file shorter than that leaves the rest at zero, so
            // an empty file falls through to ASCII.
            byte[] ss = new byte[4];
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                fs.Read(ss, 0, 4);
            }
            //获取文件编码的BOM信息 
            if (ss[0] == 0x2b && ss[1] == 0x2f && ss[2] == 0x76) return Encoding.UTF7;
            else if (ss[0] == 0xef && ss[1] == 0xbb && ss[2] == 0xbf) return Encoding.UTF8;
            else if (ss[0] == 0xff && ss[1] == 0xfe) return Encoding.Unicode;
            else if (ss[0] == 0xfe && ss[1] == 0xff) return Encoding.BigEndianUnicode;
            else if (ss[0] == 0 && ss[1] == 0 && ss[2] == 0xfe && ss[3] == 0xff) return Encoding.UTF32;
            else return Encoding.ASCII;

        }
        public string GetFileText(string fileName)
        {
            DocumentForm doc = null;
            string strCode = "";
            // An open document's editor text is used over the file on disk, so unsaved edits are
            // included; an unreadable file gives an empty string.
            doc = GetFileIsOpenInFrom(fileName);
            if (doc == null)
            {
                try
                {
                    strCode = File.ReadAllText(fileName);
                }
                catch
                { }
            }
            else
                strCode = doc.Scintilla.Text;
            return strCode;
        }

        public int RelativePostionConvertToAbsolute(ProjectConfigClass cfg, string fileName, int position)
        {
            // EachFilePosition gives each file's start offset as Item1, e.g. Item1 = 120 and
            // position 15 give 135. A file not in the map returns the position unchanged.
            if (cfg.EachFilePosition.ContainsKey(fileName))
            {
                return cfg.EachFilePosition[fileName].Item1 + position;
            }
            else
            {
                return position;
            }
        }

        /// <summary>
        /// 分析引用类,得到的是所有可以使用的类型
        /// </summary>
        public void ParseProjectAssemblyRef()
        {
            // Returns with Objects unchanged when no project is loaded.
            if (curProjConfig == null) return;
            List<string> assemblyPathList = new List<string>();

            Objects.Clear();
            assemblyRefList.Clear();

            // The running assembly goes first, so its type names take priority in Objects over
            // names from referenced assemblies.
            Assembly assEntry = Assembly.GetExecutingAssembly();
            assemblyRefList.Add(assEntry);

            foreach (var item in curProjConfig.Collections.ReferenceAssCollection)
            {
                // Script-folder references are resolved through the loader's search; a null result
                // is skipped. Other references go through CheckAssembly and are kept only if their
                // file exists on disk.
                if (item.Type == AssemblyReference.ReferenceType.ScriptFolder)
                {
                    Assembly ass = Model.Global.Instance.PCLoaderGlobal.SearchAssembly(item.FilePath);
                    if (ass != null)
                        assemblyRefList.Add(ass);
                }
                else
                {
                    CodeCompiler.CheckAssembly(item);
                    if (System.IO.File.Exists(item.FilePath))
                        assemblyPathList.Add(item.FilePath);
                }
            }

            foreach (string localPath in assemblyPathList)
            {
                try
                {
                    // Assemblies that fail to load are skipped without error.
                    Assembly ass = Assembly.LoadFile(localPath);
                    if (ass != null)
                        assemblyRefList.Add(ass);
                }
                catch (Exception)
                {
                }
            }
            foreach (Assembly ass in assemblyRefList)
            {
                Type[] TypeList = ass.GetTypes();

                foreach (Type type in TypeList)
                {
                    // Types flagged as special names are left out.
                    if (type.IsSpecialName)
                    {
                        continue;
                    }
                    // The condition reduces to public, interface or class, so non-public classes
                    // are kept here; ParseKeywordsProjectAssemblyRef drops them later.
                    if (!(!type.IsPublic && !type.IsInterface) || type.IsClass)
                    {
                        // Keyed by simple name without namespace, so for repeated names only the
                        // first type seen is kept.
                        if (!Objects.ContainsKey(type.Name)) Objects.Add(type.Name, type);
                    }
                }
            }
        }

        /// <summary>
        /// 获取字符串宽度
        /// </summary>
        /// <param name="showString"></param>
        /// <returns></returns>
        public int GetStringWidth(string showString)
        {
            // Measures the string in Consolas at a size of the control's Width / 20, e.g. a width
            // of 800 measures at size 40.
            var formattedText = new FormattedText(
                showString,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new System.Windows.Media.FontFamily("Consolas"),
                FontStyles.Normal,
                FontWeights.Normal,
                FontStretches.Normal),
                Width / 20,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display);
            // The measured width is cut down to a whole number of device-independent units.
            return (int)formattedText.Width;
        }
    }
}
