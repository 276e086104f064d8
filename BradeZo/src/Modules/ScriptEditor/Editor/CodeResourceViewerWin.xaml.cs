/*
 * Shows a tree outline of the classes in a parsed C# syntax tree and moves the script editor to a
 * member when the user selects it. RefreshDataSource takes the tree and its top-level member list
 * and walks the tree with CommentsWalker to map declarations to comment text. It then rebuilds
 * InfoCollection on the UI thread through the recursive TypeReference. TypeReference asks
 * GetFileAndLine for each node's source file and 1-based line, using the current project
 * configuration's per-file position ranges. Expanded node names are kept in Expands across
 * rebuilds, and the vertical and horizontal scroll positions are saved and restored so that a
 * refresh or a selection does not make the view jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using static BradeZo.Model.Global;
using System.Windows;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis;

namespace BradeZo.Modules.ScriptEditor.Editor
{
    /// <summary>
    /// CodeResourceViewerWin.xaml 的交互逻辑
    /// </summary>
    public partial class CodeResourceViewerWin : UserControl
    {
        /// <summary>
        /// Root list bound to TV_Items. RefreshDataSource clears and refills this same instance
        /// rather than replacing it, so the binding made on the first refresh keeps working.
        /// </summary>
        public SafeListObserverable<CodeStructInfoContainer> InfoCollection { get; set; } = new SafeListObserverable<CodeStructInfoContainer>();
        /// <summary>
        ///代码结构成员 
        /// </summary>
        public List<MemberDeclarationSyntax> Structs { get; set; } = new List<MemberDeclarationSyntax>();
        /// <summary>当前工程配置</summary>
        ProjectConfigClass currentCfg = null;
        /// <summary>代码树信息</summary>
        Microsoft.CodeAnalysis.SyntaxTree SyntaxTree = null;
        public bool CloseFlag {get;set;} = false;//是否关闭
        public double RecordHeight { get; set; } = double.NaN;//记录展开时的高度
        /// <summary>
        /// Maps each declaration node to its short comment text. It is rebuilt from CommentsWalker
        /// on every refresh before TypeReference reads it, so TypeReference must not run before the
        /// first refresh.
        /// </summary>
        Dictionary<MemberDeclarationSyntax, string> Comments { get; set; }
        /// <summary>
        /// Names of the tree nodes that are currently expanded. Because nodes are matched by name
        /// alone, two members with the same name share one expanded state when the tree is rebuilt.
        /// </summary>
        List<string> Expands = new List<string>();
        CodeStructInfoContainer selecttedItem = null;

        /// <summary>
        /// The horizontal offset saved in TV_Items_RequestBringIntoView, restored once by
        /// TreeViewScrollViewerScrollChanged.
        /// </summary>
        double treeViewHorizScrollPos = 0;
        bool treeViewResetHorizScroll = false;
        /// <summary>
        /// Found lazily in TV_Items_RequestBringIntoView. It stays null until an item is first
        /// brought into view, so the vertical offset is neither saved nor restored before that.
        /// </summary>
        ScrollViewer treeViewScrollViewer = null;

        public CodeResourceViewerWin()
        {
            InitializeComponent();
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a routed event that also bubbles up from nested items. OriginalSource is
            // the item that actually expanded, not the outer item that received the event.
            var par = e.OriginalSource as TreeViewItem;
            var info = (par.DataContext as CodeStructInfoContainer);
            Expands.Add(info.Name);
            // Distinct keeps one entry per name, so the single Remove in TV_Items_Collapsed is
            // enough to clear it.
            Expands = Expands.Distinct().ToList();
        }

        private void TV_Items_Collapsed(object sender, RoutedEventArgs e)
        {
            var par = e.OriginalSource as TreeViewItem;
            var info = (par.DataContext as CodeStructInfoContainer);
            if (Expands.Contains(info.Name))
                Expands.Remove(info.Name);
        }

        #region public method
        /// <summary>
        /// 根据代码结构更新数据源
        /// </summary>
        /// <param name="structsInfo"></param>
        public void RefreshDataSource((Microsoft.CodeAnalysis.SyntaxTree, List<MemberDeclarationSyntax>)? structsInfo)
        {
            if (structsInfo != null)
            {
                // The configuration is read before building so that GetFileAndLine can use its
                // per-file position ranges for the new tree.
                currentCfg = Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.GetCurrentCfg();
                // The tree is rebuilt from the passed structure list on every call.
                if (structsInfo.HasValue)
                {
                    Structs = structsInfo.HasValue ? structsInfo.GetValueOrDefault().Item2 : null;//代码结构
                    SyntaxTree = structsInfo.HasValue ? structsInfo.GetValueOrDefault().Item1 : null;//代码树对象

                    // Building and binding touch TV_Items and its ScrollViewer, so the whole
                    // rebuild runs on the UI thread. The fields Structs and SyntaxTree set above
                    // are read inside this delegate.
                    Dispatch.ThreadInvoker.Instance.RunByUiThread(new Action(() =>
                    {
                        if (SyntaxTree != null)
                        {
                            //注释代码块
                            var syntaxRoot = SyntaxTree.GetRoot();
                            // The walker visits every trivia in the tree, including structured
                            // documentation trivia, and groups the comment strings by the
                            // declaration they belong to.
                            CommentsWalker testWalker = new CommentsWalker();
                            testWalker.Visit(syntaxRoot);

                            // The vertical offset is saved before the collection is cleared,
                            // because clearing and refilling would otherwise leave the tree
                            // scrolled elsewhere.
                            double temp = 0;
                            if (treeViewScrollViewer != null)
                                temp = treeViewScrollViewer.VerticalOffset;//获取当前滚动条垂直位置
                            Comments = testWalker.GetCommentBlocks();
                            SafeListObserverable<CodeStructInfoContainer> sources = new SafeListObserverable<CodeStructInfoContainer>();

                            //过渡临时成员 避免ui操作冲突
                            InfoCollection.Clear();
                            // Only top-level class declarations get a root entry. Other top-level
                            // members, such as namespaces, interfaces or enums, are skipped here.
                            // Classes nested inside a class are reached by TypeReference's
                            // recursion.
                            foreach (MemberDeclarationSyntax member in Structs)
                            {
                                var classNode = member as Microsoft.CodeAnalysis.CSharp.Syntax.ClassDeclarationSyntax;
                                if (classNode != null)
                                {
                                    var typeItem = TypeReference(classNode);
                                    InfoCollection.Add(typeItem);
                                }
                            }

                            // The source is assigned only once. Later refreshes reuse the same
                            // InfoCollection instance, which was cleared and refilled above.
                            if (TV_Items.ItemsSource == null)
                                TV_Items.ItemsSource = InfoCollection;//数据来源

                            if (treeViewScrollViewer != null)
                                treeViewScrollViewer.ScrollToVerticalOffset(temp);//恢复到之前的滚动条垂直位置
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Returns the source file that contains the declaration and the declaration's 1-based line
        /// within that file. If no file range contains the declaration's start, it returns ("", 0).
        /// If an exception is thrown, whatever values had been reached so far are returned, so the
        /// line may still be 0.
        /// </summary>
        public (string, int) GetFileAndLine(MemberDeclarationSyntax syntax)
        {
            int lineNumber = 0;
            string filePath = "";
            try
            {
                while (true)
                {
                    // EachFilePosition gives each file's [StartPos, EndPos) character range inside
                    // the single combined tree. The first range that holds the declaration's start
                    // position wins.
                    foreach (var item in currentCfg.EachFilePosition)
                    {
                        if (syntax.SpanStart >= item.Value.StartPos && syntax.SpanStart < item.Value.EndPos)
                        {
                            filePath = item.Key;
                            break;
                        }
                    }

                    if (filePath != "")
                    {
                        var result = SyntaxTree!.GetLineSpan(syntax.Span);
                        var getpath = currentCfg.EachFilePosition[filePath].StartPos;
                        var result2 = SyntaxTree!.GetLineSpan(new Microsoft.CodeAnalysis.Text.TextSpan(getpath, length: 1));

                        lineNumber = result.StartLinePosition.Line - result2.StartLinePosition.Line + 1; 
                        break;
                    }
                    else return ("",0);
                }
            }
            catch
            {

            }
            return (filePath, lineNumber);
        }

        /// <summary>
        /// Builds the node for one class, then recurses into nested classes and adds a child for
        /// each field, property, event, method, enum and interface. Other member kinds, such as
        /// constructors or structs, get no entry. A member whose handling throws is skipped, and
        /// the rest of the class is still built.
        /// </summary>
        public CodeStructInfoContainer TypeReference(ClassDeclarationSyntax typeS)
        {
            var typePath = GetFileAndLine(typeS);
            CodeStructInfoContainer typeItem = new CodeStructInfoContainer()
            {
                Name = typeS.Identifier.ValueText,
                Type = CodeStructInfoTypeEnum.Type,
                Object = typeS,
                FilePath = typePath.Item1,
                LineNumber = typePath.Item2,
                Comment = Comments.ContainsKey(typeS) ? Comments[typeS] : "",
                IsExpanded = Expands.Contains(typeS.Identifier.ValueText),
            };

            // Children are first collected in the container's own Members list and then replaced
            // by a sorted copy at the end.
            var para = typeItem.Members;
            foreach (var member in typeS.Members)
            {
                var nType = member as ClassDeclarationSyntax;
                try
                {
                    if (nType != null)
                    {
                        var typeItem2 = TypeReference(nType);
                        para.Add(typeItem2);
                    }
                    else
                    {
                        var fieldType = member as FieldDeclarationSyntax;
                        if (fieldType != null)
                        {
                            // Only the last declared variable names the entry. For example, "int
                            // a, b;" shows as "b".
                            var nameType = fieldType.Declaration.Variables.LastOrDefault().Identifier.ValueText.ToString();
                            var path = GetFileAndLine(fieldType);

                            var fieldItem = new CodeStructInfoContainer()
                            {
                                Name = nameType,
                                Type = CodeStructInfoTypeEnum.Field,
                                Object = fieldType,
                                FilePath= path.Item1,
                                LineNumber= path.Item2,
                                Comment = Comments.ContainsKey(member) ? "[" + fieldType.Declaration.Type.ToString() + "]" + Comments[member] : "[" + fieldType.Declaration.Type.ToString() + "]",
                                IsExpanded = Expands.Contains(nameType),
                            };
                            para.Add(fieldItem);
                        }
                        else
                        {
                            var propertyType = member as PropertyDeclarationSyntax;
                            if (propertyType != null)
                            {
                                if(propertyType.GetLeadingTrivia().Count>0)
                                {
                                    var triviaData = propertyType.GetLeadingTrivia();
                                    var docComment = triviaData.FirstOrDefault(t => t.Kind() == SyntaxKind.SingleLineDocumentationCommentTrivia);
                                    if(docComment!=default)
                                    {
                                        var excu= docComment.GetStructure();
                                    }
                                }

                                var path = GetFileAndLine(propertyType);
                                var propertyItem = new CodeStructInfoContainer()
                                {
                                    Name = propertyType.Identifier.ValueText,
                                    Type = CodeStructInfoTypeEnum.Property,
                                    Object = propertyType,
                                    FilePath = path.Item1,
                                    LineNumber = path.Item2,
                                    Comment = Comments.ContainsKey(member) ? "[" + propertyType.Type.ToString() + "]" + Comments[member] : "[" + propertyType.Type.ToString() + "]",
                                    IsExpanded = Expands.Contains(propertyType.Identifier.ValueText)
                                };
                                para.Add(propertyItem);
                            }
                            else
                            {
                                var eventType = member as EventDeclarationSyntax;
                                if (eventType != null)
                                {
                                    var path = GetFileAndLine(eventType);
                                    var propertyItem = new CodeStructInfoContainer()
                                    {
                                        Name = eventType.Identifier.ValueText,
                                        Type = CodeStructInfoTypeEnum.Event,
                                        Object = eventType,
                                        FilePath = path.Item1,
                                        LineNumber = path.Item2,
                                        Comment = Comments.ContainsKey(member) ? Comments[member] : "",
                                        IsExpanded = Expands.Contains(eventType.Identifier.ValueText)
                                    };
                                    para.Add(propertyItem);
                                }
                                else
                                {
                                    var methodType = member as MethodDeclarationSyntax;
                                    if (methodType != null)
                                    {
                                        var path = GetFileAndLine(methodType);
                                        var propertyItem = new CodeStructInfoContainer()
                                        {
                                            Name = methodType.Identifier.ValueText,
                                            Type = CodeStructInfoTypeEnum.Function,
                                            Object = methodType,
                                            FilePath = path.Item1,
                                            LineNumber = path.Item2,
                                            Comment = Comments.ContainsKey(member) ? Comments[member] : "",
                                            IsExpanded = Expands.Contains(methodType.Identifier.ValueText)
                                        };
                                        para.Add(propertyItem);
                                    }
                                    else
                                    {
                                        var enumType = member as EnumDeclarationSyntax;
                                        if (enumType != null)
                                        {
                                            var path = GetFileAndLine(enumType);
                                            var propertyItem = new CodeStructInfoContainer()
                                            {
                                                Name = enumType.Identifier.ValueText,
                                                Type = CodeStructInfoTypeEnum.Enum,
                                                Object = enumType,
                                                FilePath = path.Item1,
                                                LineNumber = path.Item2,
                                                Comment = Comments.ContainsKey(member) ? Comments[member] : "",
                                                IsExpanded = Expands.Contains(enumType.Identifier.ValueText)
                                            };
                                            para.Add(propertyItem);
                                        }
                                        else
                                        {
                                            var interfaceType = member as InterfaceDeclarationSyntax;
                                            if (interfaceType != null)
                                            {
                                                var path = GetFileAndLine(interfaceType);
                                                var propertyItem = new CodeStructInfoContainer()
                                                {
                                                    Name = interfaceType.Identifier.ValueText,
                                                    Type = CodeStructInfoTypeEnum.Interface,
                                                    Object = interfaceType,
                                                    FilePath = path.Item1,
                                                    LineNumber = path.Item2,
                                                    Comment = Comments.ContainsKey(member) ? Comments[member] : "",
                                                    IsExpanded = Expands.Contains(interfaceType.Identifier.ValueText)
                                                };
                                                para.Add(propertyItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            SafeListObserverable<CodeStructInfoContainer> para1 = new SafeListObserverable<CodeStructInfoContainer>();
            // OrderBy is stable, so members are grouped by the numeric order of
            // CodeStructInfoTypeEnum, and members of the same kind keep their declaration order.
            para1.AddRange(para.OrderBy(x => x.Type).ToList());
            typeItem.Members = para1;

            return typeItem;
        }

        #endregion

        public ScriptTreeView Tree { get; set; }

        //关闭面板按钮点击 
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (!CloseFlag)
            {
                CloseFlag = true;
                this.Height = 26;
                Tree.MainGrid.RowDefinitions[2].Height = new GridLength(26, GridUnitType.Pixel);
            }
            else
            {
                CloseFlag = false;
                // NaN restores automatic sizing, so the control again takes the height that its
                // grid row gives it.
                this.Height = double.NaN;
                Tree.MainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void TV_Items_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void TV_Items_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void TV_Items_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void TV_Items_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// 选中树【右侧相应脚本文件定位并选中】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TV_Items_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting a node moves the script editor to the file and line that GetFileAndLine
            // stored for it.
            selecttedItem = TV_Items.SelectedItem as CodeStructInfoContainer;
            if(selecttedItem!=null)
            {
                // GetFileAndLine added one to produce a 1-based line, so subtracting one here
                // passes the 0-based count. A node whose file was not found still calls the
                // editor, with an empty path and -1.
                Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.FocusSelecttedTextFromLineNumber(selecttedItem.FilePath, selecttedItem.LineNumber-1);
            }
        }

        private void TV_Items_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (treeViewScrollViewer == null)
            {
                // Retrieve the ScrollViewer from the TreeView - this will then be used to retain the horizontal scroll position.
                // Much easier to retrieve it here than earlier - must be after the treeview has been fully instantiated, so do it the first
                // time an item is brought into view.
                treeViewScrollViewer = (TV_Items.Template.FindName("_tv_scrollviewer_", TV_Items)) as ScrollViewer;
                if (treeViewScrollViewer != null)
                {
                    // Set up a ScrollChanged event handler on the ScrollViewer so that we can reset the horizontal scroll position if needed.
                    treeViewScrollViewer.ScrollChanged += new ScrollChangedEventHandler(TreeViewScrollViewerScrollChanged);
                }
            }
            
            // This flag will be cleared once the horizontal scroll position has been retained.
            treeViewResetHorizScroll = true;
            // Save the current horizontal scroll position.
            treeViewHorizScrollPos = treeViewScrollViewer.HorizontalOffset;
        }

        /// <summary>
        /// Restores the saved horizontal offset at most once per RequestBringIntoView, then clears
        /// the flag. Any later scroll changes, including the one caused by this restore, are left
        /// alone.
        /// </summary>
        private void TreeViewScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (treeViewResetHorizScroll)
                treeViewScrollViewer.ScrollToHorizontalOffset(treeViewHorizScrollPos);
            treeViewResetHorizScroll = false;
        }

        public partial class CommentsWalker : CSharpSyntaxWalker
        {
            /// <summary>
            /// The trivia kinds that count as comments. VisitTrivia records only trivia whose kind
            /// is in this set.
            /// </summary>
            private static readonly HashSet<SyntaxKind> _commentTypes;
            /// <summary>
            /// Raw comment strings for each owning declaration, in visit order. GetCommentBlocks
            /// condenses them into one short text per declaration.
            /// </summary>
            public Dictionary<MemberDeclarationSyntax, List<string>> commentsBlocks = new Dictionary<MemberDeclarationSyntax, List<string>>();

            /// <summary>
            /// StructuredTrivia depth makes the walker also descend into structured trivia such as
            /// documentation comments, so their inner trivia pass through VisitTrivia too.
            /// </summary>
            public CommentsWalker()
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
            }

            /// <summary>
            /// 获得声明节点与注释列表映射
            /// </summary>
            /// <returns></returns>
            public Dictionary<MemberDeclarationSyntax, string> GetCommentBlocks()
            {
                // Declarations without any string containing "summary" map to "". Otherwise,
                // strings containing "summary" or "param name" are dropped, the rest are joined,
                // "///" is removed and "//" becomes a space. The text is then cut to 20 characters
                // plus "..." and wrapped as " [text]". For example, the pieces "<summary>", "///
                // 打开文件" and "</summary>" give " [打开文件]".
                Dictionary<MemberDeclarationSyntax, string> s = new Dictionary<MemberDeclarationSyntax, string>();
                foreach (var item in commentsBlocks)
                {
                    var comments = item.Value;
                    string com = "";
                    if (comments.Where(x => x.Contains("summary")).Any())
                    {
                        comments = comments.Where(x => !x.Contains("summary")).ToList();
                        comments = comments.Where(x => !x.Contains("param name")).ToList();
                        var getf = string.Join("", comments);
                        getf = getf.Replace("///", "");
                        getf = getf.Replace("//", " ");
                        // The text is truncated before TrimStart, so leading spaces left by
                        // removing "///" count toward the 20 characters.
                        if (getf.Length > 20) getf = new string(getf.Take(20).ToArray()) + "...";
                        getf = getf.TrimStart();
                        com += " [" + getf + "]";
                    }
                    s.Add(item.Key, com);
                }
                return s;
            }

            public override void VisitTrivia(SyntaxTrivia trivia)
            {
                // Check whether the incoming trivia is a comment.
                var cKind = trivia.Kind();
                // Each comment trivia is attributed to one owner. The owner is the nearest
                // enclosing member that is not a namespace or type declaration; failing that, the
                // nearest type declaration; failing that, the nearest namespace. Comments outside
                // all three are ignored.
                if (_commentTypes.Contains(cKind))
                {
                    MemberDeclarationSyntax parentNode = null;

                    // Retrieve the token associated with the comment.
                    var mEls = trivia.Token.Parent;

                    // Start with checking if it is a member declaration inside type declaration (ie: class, struct or enum)
                    var uppermostMember = TryToGetContainingNode<MemberDeclarationSyntax>(mEls, n => !(n is NamespaceDeclarationSyntax || n is TypeDeclarationSyntax));
                    if (uppermostMember != null)
                    {
                        parentNode = uppermostMember;
                    }
                    // Check if it is a type declaration inside a namespace or global type declaration with no namepsace (i.e.: global class)
                    else
                    {
                        var typeDeclaration = TryToGetContainingNode<TypeDeclarationSyntax>(mEls, null);
                        if (typeDeclaration != null)
                            parentNode = typeDeclaration;
                        else
                        {
                            var namespaceDeclaration = TryToGetContainingNode<NamespaceDeclarationSyntax>(mEls, null);
                            if (namespaceDeclaration != null)
                                parentNode = namespaceDeclaration;
                        }
                    }

                    if (parentNode != null)
                    {
                        // Get the comment's string representation from the trivia.
                        string commentString;
                        using (StringWriter writer = new StringWriter())
                        {
                            // WriteTo produces the trivia's full source text, including its
                            // comment markers. GetCommentBlocks relies on those markers when it
                            // strips "///" and "//".
                            trivia.WriteTo(writer);
                            commentString = writer.ToString();
                        }
                        if (!commentsBlocks.ContainsKey(parentNode))
                            commentsBlocks.Add(parentNode, new List<string>());
                        // Add the comment's string representation to the list of comments for this member.
                        commentsBlocks[parentNode].Add(commentString);
                    }
                }

                // Calling the base keeps the walker descending into structured trivia, which the
                // StructuredTrivia depth set in the constructor relies on.
                base.VisitTrivia(trivia);
            }

            /// <summary>
            /// The nearest node of type T at or above node that passes the filter (any, without
            /// one), or null.
            /// </summary>
            private static T TryToGetContainingNode<T>(SyntaxNode node, Func<T, bool> filter) where T : SyntaxNode
            {
                return node?.AncestorsAndSelf().OfType<T>().FirstOrDefault(n => filter == null || filter(n));
            }
        }
    }
}
