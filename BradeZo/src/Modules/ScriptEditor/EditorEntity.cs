/*
 * Drives the script editor's code intelligence on a Scintilla control, backed by the Roslyn
 * project held in parser: completion on typed characters, a symbol-info popup, F12 navigation,
 * bracket and quote pairing, and /// documentation stubs. The symbol features resolve the Roslyn
 * document for ActiveDocument.FilePath through parser, get its semantic model, and look up the
 * symbol at an offset with SymbolFinder. When that lookup finds nothing, they fall back to a name
 * search with FindDeclarationsAsync. Work that touches the editor or WPF windows goes through
 * ThreadInvoker.Instance.RunByUiThread, and some callers poll a flag until that work has run.
 * Reflection over the reference assemblies supplies MethodBase overloads, which are matched to
 * documentation IDs for the popup.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Newtonsoft.Json;
using BradeZo.Dispatch;
using BradeZo.Items;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using Document = Microsoft.CodeAnalysis.Document;
using Line = ScintillaNET.Line;

namespace BradeZo.Modules.ScriptEditor;

/// <summary>
/// EditorEntity.xaml 的交互逻辑
/// </summary>
public partial class EditorEntity : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// CharAdded handler that picks a completion source for the character just typed. A '.' asks
    /// for member completion of the current document, separators ask for global completion, and
    /// other characters go through PreviousTokenIsNeed. The project files are pushed into parser on
    /// every keystroke, so the lookups see the current text.
    /// </summary>
    public async void AutoCProcessUseAnalysis(object sender, CharAddedEventArgs e)
    {
        // Without a file list there is nothing to analyze, so no completion is offered for this
        // keystroke.
        var allfiles = curProjConfig.GetFiles();
        if (allfiles == null) return;
        parser.RefreshProject(allfiles);

        Scintilla Scintilla = sender as Scintilla;
        if (ActiveDocument == null) return;
        int CurrentPosition = Scintilla.CurrentPosition;
        // CurrentPosition - 1 is the offset of the character just added. It is converted from the
        // editor-relative offset into the absolute offset that GetGlobalAutoC and
        // PreviousTokenIsNeed receive.
        int absolutePos = RelativePostionConvertToAbsolute(this.curProjConfig, ActiveDocument.FilePath, CurrentPosition - 1);

        int lineNum = Scintilla.LineFromPosition(CurrentPosition);
        string lineString = Scintilla.Lines[lineNum].Text;

        int C = e.Char;

        int pos;
        switch (C)
        {
            // Member access: the completion list is built from the Roslyn document for the active
            // file, at the caret.
            case '.':
            {
                await PrintCompletionResults(parser.GetDocFromName(ActiveDocument.FilePath), CurrentPosition, Scintilla);
            }
                break;
            default:
            {
                pos = CurrentPosition;
                string word = Scintilla.GetWordFromPosition(pos).ToLower();
                // The bounds check excludes position 0 and the end of the text, so a character
                // typed as the last one in the buffer gets no completion here.
                if (pos > 0 && pos < Scintilla.Text.Length)
                {
                    // The caret already sits after the inserted character, so Text[pos - 1] is the
                    // character just typed, not the one before it.
                    char prevChar = Scintilla.Text[pos - 1];
                    if (prevChar == ';')
                    {
                        // After a ';' the completion minimum fragment length is set from
                        // AnnotationsStyle, and nothing else is offered for this keystroke.
                        AutoComplete.MinFragmentLength = AnnotationsStyle;
                        break;
                    }

                    if (word != null && word != "")
                    {
                        Line lineTo = ActiveDocument.Scintilla.Lines[Scintilla.CurrentLine];
                        string lineText = lineTo.Text.Trim(' ', '\t', '\n', '\r');
                        // When the word under the caret is the only text on its line (compared
                        // case-insensitively after trimming whitespace), global completion is
                        // requested; for example, typing 'Con' on an otherwise empty line.
                        if (word.ToLower() == lineText.ToLower())
                        {
                            GetGlobalAutoC(absolutePos);
                        }
                    }

                    // A space, line break, brace, '(', ',' or tab starts a new token, so the
                    // global list is shown. This check runs even when the request above already
                    // ran.
                    if (prevChar == ' ' || prevChar == '\r' || prevChar == '\n' || prevChar == '{' || prevChar == '}' ||
                        prevChar == '\t' || prevChar == '(' || prevChar == ',')
                    {
                        GetGlobalAutoC(absolutePos);
                    }
                    else
                    {
                        // Any other character: the line text and both positions are stored in the
                        // AutoC fields before awaiting PreviousTokenIsNeed. Member completion is
                        // printed only when it returns true.
                        AutoCLineString = lineString;
                        AutoCCharPosition = absolutePos;
                        AutoCCurrentPosition = CurrentPosition;
                        if (await PreviousTokenIsNeed(lineString, absolutePos))
                        {
                            await PrintCompletionResults(parser.GetDocFromName(ActiveDocument.FilePath), CurrentPosition,
                                Scintilla);
                        }
                    }
                }
            }
                break;
        }
    }

    /// <summary>
    /// Resolves the symbol at position, gathers its documentation into MemberXmlInfo entries, and
    /// shows or moves the ShowSymbolInfo popup near it. When no entry can be built, the popup is
    /// hidden. Editor reads are done inside UI-thread callbacks, while the Roslyn calls run in this
    /// method.
    /// </summary>
    public async Task FindSymbols(Scintilla scintilla, int position)
    {
        string sWord = "";
        // Without a loaded project there is nothing to resolve against, so the popup is left as it
        // is.
        if (parser.ProjectItem == null) return;
        Document curDoc = null;
        bool processed = false;
        bool returnFlag = false;

        // The word at the caret and the Roslyn document are read inside the UI-thread callback.
        // The processed flag tells the wait loop below that the callback has finished.
        ThreadInvoker.Instance.RunByUiThread(() =>
        {
            sWord = scintilla.GetWordFromPosition(scintilla.CurrentPosition);

            if (ActiveDocument == null) return;
            curDoc = parser.GetDocFromName(ActiveDocument.FilePath);
            if (curDoc == null)
            {
                // The active file has no Roslyn document, so the popup is hidden.
                SymbolInfo?.SetVisible(false);
                returnFlag = true;
                processed = true;
                return;
            }

            processed = true;
        });

        // Polls every 10 ms until the callback sets processed, for at most AnnotationsStyle - 1
        // rounds. If the limit runs out first, curDoc may still be null, and the method returns
        // below.
        for (int cnt = 1; cnt < AnnotationsStyle; cnt++)
        {
            if (processed)
            {
                break;
            }

            await Task.Delay(10);
        }

        if (curDoc == null) return;

        SemanticModel? model = await curDoc.GetSemanticModelAsync();
        // A null symbol, or one whose display string is '?', counts as unresolved and triggers the
        // fallbacks below.
        ISymbol? symbol =
            await SymbolFinder.FindSymbolAtPositionAsync(model, position, parser.ProjectItem.Solution.Workspace);

        string displayName = symbol == null ? "" : symbol.ToDisplayString();
        if (symbol == null || displayName == "?")
        {
            // Exceptions from either fallback are swallowed, which leaves symbol as it was,
            // possibly null.
            try
            {
                // First fallback: a case-insensitive declaration search over the whole project for
                // the word at the caret. The first match is taken, so a name declared in several
                // places resolves to just one of them.
                List<ISymbol> symbols =
                    (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                if (symbols.Count > 0)
                    symbol = symbols.FirstOrDefault();
                else
                {
                    if (symbol == null || displayName == "?")
                    {
                        // Second fallback: pos is walked back one character at a time while it
                        // stays on the starting line. At the first position where the word differs
                        // from sWord, the symbol there is resolved and the walk ends.
                        int pos = position;
                        int oldline = scintilla.LineFromPosition(pos);
                        int line = oldline;
                        while (line == oldline)
                        {
                            bool process = false;
                            string word = "";
                            // Each step reads the line and the word on the UI thread. It then
                            // waits in 5 ms steps until that callback has run, so both values are
                            // current before they are compared.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                line = scintilla.LineFromPosition(pos);
                                word = scintilla.GetWordFromPosition(pos);
                                process = true;
                            });
                            while (true)
                            {
                                if (process)
                                {
                                    break;
                                }

                                await Task.Delay(5);
                            }

                            if (word != sWord)
                            {
                                symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, pos,
                                    parser.ProjectItem.Solution.Workspace);
                                break;
                            }

                            pos--;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        // A local symbol is also kept in its typed form and stored on every entry built below.
        ILocalSymbol LocalSymbol = null;
        if (symbol is ILocalSymbol)
        {
            LocalSymbol = symbol as ILocalSymbol;
        }

        // References are looked up only for a found symbol. The first ReferencedSymbol's
        // Definition supplies the documentation ID and the XML. With no references, mxiList stays
        // empty and the popup is hidden.
        IEnumerable<ReferencedSymbol>? references = null;
        if (symbol != null)
            references = await SymbolFinder.FindReferencesAsync(symbol, curDoc.Project.Solution);

        List<CodeAnalysis_Parser.MemberXmlInfo> mxiList = new List<CodeAnalysis_Parser.MemberXmlInfo>();
        List<MethodBase> miList = new List<MethodBase>();
        IMethodSymbol methodSymbol = null;
        string returnStr = "";
        // For a method, the return-type alias is taken, along with the reflection overloads of the
        // same name on the containing type in its assembly. miList comes back null when that
        // assembly or type is not among the references.
        if (symbol is IMethodSymbol)
        {
            methodSymbol = symbol as IMethodSymbol;
            var its = methodSymbol.ContainingType;
            var ias = symbol.ContainingAssembly;
            returnStr = CodeAnalysisAssit.GetTypeNameAlias(methodSymbol.ReturnType);
            miList = GetMethodInfoFromReferenceAssembliesList(methodSymbol.Name, its.Name, ias.Name);
        }

        // For a property, only its type alias is taken as the return string.
        if (symbol is IPropertySymbol)
        {
            var propertyS = (symbol as IPropertySymbol);
            returnStr = CodeAnalysisAssit.GetTypeNameAlias(propertyS.Type);
        }

        CodeAnalysis_Parser.MemberXmlInfo mxiTmp;
        if (references != null && references.Count() > 0)
        {
            bool isRef = false;
            var commentId = references.First().Definition.GetDocumentationCommentId();
            var comment = references.First().Definition.GetDocumentationCommentXml();
            // When the definition yields empty XML, the comment is looked up through parser by
            // assembly name and documentation ID. isRef marks that it came from there.
            if (comment == "" && symbol.ContainingAssembly != null)
            {
                comment = parser.GetCommentFromMember(symbol.ContainingAssembly.Name, commentId);
                isRef = true;
            }

            if (comment != "")
            {
                // The parsed XML becomes one entry. GetMIFromParamStructure picks the reflection
                // overload whose parameters match the ID in the parsed name.
                mxiTmp = CodeAnalysis_Parser.GetInfoFromXmlMember(comment);
                if (methodSymbol != null) mxiTmp.IMI = methodSymbol;
                mxiTmp.LocalSymbol = LocalSymbol;
                mxiTmp.Symbol = symbol;
                mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                mxiTmp.MI = GetMIFromParamStructure(miList, mxiTmp);
                mxiTmp.ReturnStr = returnStr;
                if (mxiTmp != null)
                {
                    // For an externally documented method (kind 'M'), each overload comment that
                    // parser returns becomes its own entry, matched to its own MethodBase. If
                    // parser returns none, the single entry is used.
                    if (isRef && mxiTmp.Type == "M")
                    {
                        var comments = parser.GetCommentWithOverloadFromMember(symbol.ContainingAssembly.Name, commentId);
                        if (comments == null || comments.Count == 0)
                        {
                            mxiList.Add(mxiTmp);
                        }
                        else
                        {
                            foreach (var item in comments)
                            {
                                mxiTmp = CodeAnalysis_Parser.GetInfoFromXmlMember(item);
                                mxiTmp.MI = GetMIFromParamStructure(miList, mxiTmp);
                                if (methodSymbol != null) mxiTmp.IMI = methodSymbol;
                                mxiTmp.LocalSymbol = LocalSymbol;
                                mxiTmp.Symbol = symbol;
                                mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                                mxiTmp.ReturnStr = returnStr;
                                if (mxiTmp != null) mxiList.Add(mxiTmp);
                            }
                        }
                    }
                    else
                    {
                        mxiList.Add(mxiTmp);
                    }
                }
            }
            else
            {
                // No XML: an entry is still built so the popup can show the symbol. With a
                // documentation ID, the kind is the prefix before ':' ('M' from
                // 'M:Ns.Type.Run(System.Int32)'), and the ID itself becomes the name.
                if (commentId != null)
                {
                    mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                    string type = "";
                    if (commentId != "" && commentId.Contains(":"))
                    {
                        type = commentId.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];
                    }

                    // Without XML there is no ID to match overloads against, so the first
                    // reflection method, if any, is used.
                    if (miList is { Count: > 0 }) mxiTmp.MI = miList[0];
                    if (methodSymbol != null) mxiTmp.IMI = methodSymbol;
                    mxiTmp.LocalSymbol = LocalSymbol;
                    mxiTmp.Symbol = symbol;
                    mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                    mxiTmp.Type = type;
                    mxiTmp.Name = commentId;
                    mxiTmp.ReturnStr = returnStr;
                    mxiList.Add(mxiTmp);
                }
                else
                {
                    // No documentation ID: the plain symbol name is used, and Type stays unset.
                    mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                    if (miList != null && miList.Count != 0) mxiTmp.MI = miList[0];
                    if (methodSymbol != null) mxiTmp.IMI = methodSymbol;
                    mxiTmp.LocalSymbol = LocalSymbol;
                    mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                    mxiTmp.Name = symbol.Name;
                    mxiTmp.Symbol = symbol;
                    mxiTmp.ReturnStr = returnStr;
                    mxiList.Add(mxiTmp);
                }
            }
        }

        // Creating and placing the popup happens on the UI thread, because it touches WPF windows
        // and the editor.
        ThreadInvoker.Instance.RunByUiThread(() =>
        {
            if (mxiList is { Count: > 0 })
            {
                bool c = false;
                // c records that the window was just created. A new window is placed manually and
                // shown, while an existing one is moved and refreshed with the new list.
                if (SymbolInfo == null)
                {
                    SymbolInfo = new ShowSymbolInfo();
                    SymbolInfo.Editor = this;
                    SymbolInfo.MxiList = mxiList;
                    c = true;
                }
                else
                {
                    SymbolInfo.Editor = this;
                    SymbolInfo.MxiList = mxiList;
                }

                var locationPoint = GetSymbolInfoLocation(position);

                // PointToScreen gives device pixels. TransformFromDevice converts them to
                // device-independent units, so they can be added to the symbol location and used
                // as Window.Left and Top.
                var p = MainBorder.PointToScreen(new Point());
                p = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(p);

                Point point = new Point(locationPoint.X + p.X, locationPoint.Y + p.Y);
                if (c)
                {
                    SymbolInfo.Left = point.X;
                    // The same vertical offset of 38 is applied here and in the Refresh call
                    // below, so new and reused windows land in the same place.
                    SymbolInfo.Top = point.Y + 38;
                    SymbolInfo.WindowStartupLocation = WindowStartupLocation.Manual;
                    SymbolInfo.Show();
                }
                else SymbolInfo.Refresh(point + new System.Windows.Vector(0, 38));

                // Focus goes back to the editor after the popup is shown or moved, so typing
                // continues in the text.
                scintilla.Focus();
            }
            else
            {
                SymbolInfo?.SetVisible(false);
            }
        });
    }

    // 自动插入匹配字符
    private async void InsertMatchedChars(object sender, CharAddedEventArgs e)
    {
        Scintilla scintilla = sender as Scintilla;
        // pos is the caret after the inserted character. The typed character is at pos - 1, the
        // one before it at pos - 2, and the one after the caret at pos.
        int pos = scintilla.CurrentPosition;

        // At pos 1 the typed character is the first in the text and has no predecessor, so
        // lastChar falls back to the character at pos.
        bool isAtLineStart = pos == 1;
        bool isAtDocEnd = pos == scintilla.Text.Length;

        // 取前后字符
        int lastChar = isAtLineStart ? scintilla.GetCharAt(pos) : scintilla.GetCharAt(pos - 2);
        int nextChar = scintilla.GetCharAt(pos);

        // 判断上一个字符是否允许插入（空格/制表符/换行）
        bool prevAllow = lastChar is (int)' ' or 9 or (int)'\n' or (int)'\r';

        // 判断下一个字符是否允许插入（空格/换行/文档结束）  
        bool nextAllow = nextChar is (int)' ' or 9 or (int)'\n' or (int)'\r' || isAtDocEnd;

        // 匹配规则
        bool isMatchPair = (lastChar == '(' && nextChar == ')') ||
                           (lastChar == '{' && nextChar == '}') ||
                           (lastChar == '[' && nextChar == ']');

        // isValidBrace allows pairing right after an opening bracket followed by whitespace or the
        // end of text, or right before a closing bracket preceded by whitespace. For example,
        // typing '"' between the parentheses of 'f()' sees lastChar '(' and nextChar ')', which is
        // a matching pair, so the closing quote is added.
        bool isValidBrace = (lastChar == '(' && nextAllow) ||
                            (lastChar == '{' && nextAllow) ||
                            (lastChar == '[' && nextAllow) ||
                            (prevAllow && nextChar == ')') ||
                            (prevAllow && nextChar == '}') ||
                            (prevAllow && nextChar == ']');

        // These conditions gate only the quote cases. The bracket cases below check only whether
        // the next character is a quote.
        bool shouldInsertMatched = (prevAllow && nextAllow) || isMatchPair || isValidBrace;

        // 下一个字符是否为引号
        bool insideStringOrComment = nextChar == '"' || nextChar == '\'';

        // Opening brackets get their closer inserted at the caret, and Scintilla leaves the caret
        // in front of text inserted at its own position, so it stays between the pair. Nothing is
        // inserted when the caret sits right before a quote character.
        switch (e.Char)
        {
            case (int)'(':
                if (insideStringOrComment) return;
                scintilla.InsertText(pos, ")");
                break;
            case (int)'{':
                if (insideStringOrComment) return;
                scintilla.InsertText(pos, "}");
                break;
            case (int)'[':
                if (insideStringOrComment) return;
                scintilla.InsertText(pos, "]");
                break;
            case (int)'"':
                // A quote typed between two identical quotes removes the one at the caret. Typing
                // the closing quote inside an auto-inserted pair therefore leaves just the pair,
                // with the caret after it.
                if (lastChar == '"' && nextChar == '"') // 相邻双引号处理  
                {
                    scintilla.DeleteRange(pos, 1);
                    scintilla.GotoPosition(pos);
                }
                else if (shouldInsertMatched) scintilla.InsertText(pos, "\"");
                break;
            case (int)'\'':
                if (lastChar == '\'' && nextChar == '\'') // 相邻单引号处理  
                {
                    scintilla.DeleteRange(pos, 1);
                    scintilla.GotoPosition(pos);
                }
                else if (shouldInsertMatched) scintilla.InsertText(pos, "'");
                break;
            // Completing '///' alone on a line that has a line below it replaces that text with
            // the stub lines from GetAutoComments, indented like the next line.
            case (int)'/':
                int lineNo = scintilla.LineFromPosition(pos);
                Line currLine = ActiveDocument.Scintilla.Lines[lineNo];
                Line nextLine = null;
                if (lineNo + 1 < ActiveDocument.Scintilla.Lines.Count)
                {
                    nextLine = ActiveDocument.Scintilla.Lines[lineNo + 1];
                }

                if (currLine != null)
                {
                    string Text = currLine.Text;
                    Text = Text.Trim('\r', '\n', ' ', '\t');
                    if (Text == "///" && nextLine != null)
                    {
                        // The indent is the run of spaces and tabs before the first other
                        // character of the next line. When that character is at index 0, or is not
                        // found, no indent is added.
                        char viildChar =
                            nextLine.Text.Where(x => ' ' != x && '\t' != x).FirstOrDefault();
                        int idx = nextLine.Text.IndexOf(viildChar);
                        string resultSpace = "";
                        if (idx > 0)
                        {
                            resultSpace = nextLine.Text.Substring(0, idx);
                        }

                        // This awaits the stub lines, and the insertion happens when they are
                        // ready, back on the UI thread.
                        var result = await GetAutoComments(pos, scintilla);

                        if (result != null && result.Count > 0)
                        {
                            List<string> Lines = new List<string>();
                            foreach (var item in result)
                            {
                                Lines.Add(item.Insert(0, resultSpace));
                            }

                            // The stub lines are joined with the platform newline, get one more
                            // newline at the end, and are inserted at the start of the '///' line,
                            // pushing it down.
                            string ret = string.Join(Environment.NewLine, Lines);
                            ret += Environment.NewLine;
                            scintilla.InsertText(currLine.Position, ret);
                            // Text inserted before the caret moves the caret along, so the current
                            // line is now the original '///' line. Its range from Position to
                            // EndPosition is then deleted.
                            var currLine1 = ActiveDocument.Scintilla.Lines[scintilla.CurrentLine];
                            scintilla.DeleteRange(currLine1.Position, currLine1.EndPosition - currLine1.Position);
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Builds XML documentation stub lines for the declaration on the line after position. Each
    /// token of that line is resolved to a symbol, and the kinds found decide the stub, with method
    /// ranked above property, field and type. An empty list means no stub: there is no Roslyn
    /// document, no token resolves, or the method is an operator.
    /// </summary>
    public async Task<List<string>> GetAutoComments(int position, Scintilla scintilla)
    {
        List<string> ret = new List<string>();
        // This reads the line below the '///' line. InsertMatchedChars calls this only when such a
        // line exists.
        int line = ActiveDocument.Scintilla.LineFromPosition(position) + 1;
        Line currLine = ActiveDocument.Scintilla.Lines[line];
        // Splitting on whitespace and brackets turns 'public void Run(int n)' into public, void,
        // Run, int, n.
        string[] strs = currLine.Text.Split(new[] { ' ', '\r', '\n', '\t', '(', ')', '{', '}' },
            StringSplitOptions.RemoveEmptyEntries);
        Document curDoc = parser.GetDocFromName(ActiveDocument.FilePath);
        if (curDoc == null) return ret;

        SemanticModel? model = await curDoc.GetSemanticModelAsync();
        bool isField = false;
        bool isMethod = false;
        bool isProperty = false;
        bool isType = false;
        foreach (string str in strs)
        {
            // IndexOf finds the first occurrence, so a repeated token such as a second 'int' is
            // looked up at its first place in the line. The offset is that column added to the
            // line's start position.
            int idx = currLine.Text.IndexOf(str);
            int offset = currLine.Position + idx;
            // This first pass only records which symbol kinds occur among the tokens.
            var symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, offset, parser.ProjectItem.Solution.Workspace);
            if (symbol != null)
            {
                if (symbol is IFieldSymbol)
                {
                    isField = true;
                }
                else if (symbol is IMethodSymbol)
                {
                    isMethod = true;
                }
                else if (symbol is IPropertySymbol)
                {
                    isProperty = true;
                }
                else if (symbol is ITypeSymbol)
                {
                    isType = true;
                }
            }
            else
            {
                // Fallback: a case-insensitive declaration search for the word at the token's
                // offset. An exception leaves the token unresolved.
                if (symbol == null)
                {
                    try
                    {
                        string sWord = scintilla.GetWordFromPosition(offset);
                        List<ISymbol> symbols =
                            (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                        if (symbols.Count > 0)
                        {
                            symbol = symbols.FirstOrDefault();
                            if (symbol is IFieldSymbol)
                            {
                                isField = true;
                            }
                            else if (symbol is IMethodSymbol)
                            {
                                isMethod = true;
                            }
                            else if (symbol is IPropertySymbol)
                            {
                                isProperty = true;
                            }
                            else if (symbol is ITypeSymbol)
                            {
                                isType = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        // Stub choice: a method wins over everything, then property, field and type. Each branch
        // resolves the tokens again in order and stops at the first one of its kind.
        if (isMethod)
        {
            foreach (string str in strs)
            {
                int idx = currLine.Text.IndexOf(str);
                int offset = currLine.Position + idx;
                var symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, offset,
                    parser.ProjectItem.Solution.Workspace);
                if (symbol == null)
                {
                    try
                    {
                        string sWord = scintilla.GetWordFromPosition(offset);
                        var symbols =
                            (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                        if (symbols.Count > 0)
                        {
                            symbol = symbols.FirstOrDefault();
                        }
                    }
                    catch
                    {
                    }
                }

                if (symbol != null)
                {
                    IMethodSymbol method = symbol as IMethodSymbol;
                    if (method != null)
                    {
                        // Operators get no stub: the loop ends with ret still empty.
                        if (method.MethodKind == MethodKind.BuiltinOperator ||
                            method.MethodKind == MethodKind.UserDefinedOperator)
                        {
                            break;
                        }

                        // A method stub has an empty summary, one param tag per parameter, and a
                        // returns block unless the return-type alias is 'void'. For Run(int n)
                        // that is the three summary lines plus a param tag for n.
                        ret.Add("/// <summary>");
                        ret.Add("/// ");
                        ret.Add("/// </summary>");

                        foreach (var para in method.Parameters)
                        {
                            ret.Add(string.Format("/// <param name=\"{0}\"></param>", para.Name));
                        }

                        if (CodeAnalysisAssit.GetTypeNameAlias(method.ReturnType) != "void")
                        {
                            ret.Add("/// <returns>");
                            ret.Add("/// ");
                            ret.Add("/// </returns>");
                        }

                        break;
                    }
                }
            }
        }
        else if (isProperty && isMethod == false)
        {
            foreach (string str in strs)
            {
                int idx = currLine.Text.IndexOf(str);
                int offset = currLine.Position + idx;
                var symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, offset,
                    parser.ProjectItem.Solution.Workspace);
                if (symbol == null)
                {
                    try
                    {
                        string sWord = scintilla.GetWordFromPosition(offset);
                        var symbols =
                            (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                        if (symbols.Count > 0)
                        {
                            symbol = symbols.FirstOrDefault();
                        }
                    }
                    catch
                    {
                    }
                }

                if (symbol != null)
                {
                    IPropertySymbol property = symbol as IPropertySymbol;
                    if (property != null)
                    {
                        ret.Add("/// <summary>");
                        ret.Add("/// ");
                        ret.Add("/// </summary>");
                        break;
                    }
                }
            }
        }
        else if (isField && isMethod == false)
        {
            foreach (string str in strs)
            {
                int idx = currLine.Text.IndexOf(str);
                int offset = currLine.Position + idx;
                var symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, offset,
                    parser.ProjectItem.Solution.Workspace);
                if (symbol == null)
                {
                    try
                    {
                        string sWord = scintilla.GetWordFromPosition(offset);
                        var symbols =
                            (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                        if (symbols.Count > 0)
                        {
                            symbol = symbols.FirstOrDefault();
                        }
                    }
                    catch
                    {
                    }
                }

                if (symbol != null)
                {
                    IFieldSymbol field = symbol as IFieldSymbol;
                    if (field != null)
                    {
                        ret.Add("/// <summary>");
                        ret.Add("/// ");
                        ret.Add("/// </summary>");
                        break;
                    }
                }
            }
        }
        else if (isType == true)
        {
            foreach (string str in strs)
            {
                int idx = currLine.Text.IndexOf(str);
                int offset = currLine.Position + idx;
                var symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, offset,
                    parser.ProjectItem.Solution.Workspace);
                if (symbol == null)
                {
                    try
                    {
                        string sWord = scintilla.GetWordFromPosition(offset);
                        var symbols =
                            (await SymbolFinder.FindDeclarationsAsync(parser.ProjectItem, sWord, true)).ToList();
                        if (symbols.Count > 0)
                        {
                            symbol = symbols.FirstOrDefault();
                        }
                    }
                    catch
                    {
                    }
                }

                if (symbol != null)
                {
                    ITypeSymbol type = symbol as ITypeSymbol;
                    if (type != null)
                    {
                        ret.Add("/// <summary>");
                        ret.Add("/// ");
                        ret.Add("/// </summary>");
                        break;
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Finds the reflection members named methodName on the type whose simple name is typeName, in
    /// the reference assembly named assemblyName. Returns null when there are no references or when
    /// the assembly or type is not found, and otherwise a list that may be empty.
    /// </summary>
    public List<MethodBase> GetMethodInfoFromReferenceAssembliesList(string methodName, string typeName,
        string assemblyName)
    {
        List<MethodBase> ret = new List<MethodBase>();
        if (assemblyRefList == null)
        {
            return null;
        }

        if (assemblyRefList.Count == 0)
        {
            return null;
        }

        Assembly asm = null;

        // mscorlib is loaded from the first reference folder and cached in mscorlibAssembly. A
        // failed load is ignored; because the field stays null, the next call tries again.
        if (mscorlibAssembly == null)
        {
            try
            {
                if (curProjConfig != null)
                {
                    var path = curProjConfig.GenerateReferenceAssembliesFolderPath();
                    mscorlibAssembly = Assembly.LoadFile(path[0] + "mscorlib.dll");
                }
            }
            catch
            {
            }
        }

        if (mscorlibAssembly != null)
        {
            if (mscorlibAssembly.GetName().Name == assemblyName)
            {
                asm = mscorlibAssembly;
            }
        }

        // A matching entry in assemblyRefList takes precedence over mscorlib.
        foreach (Assembly asmT in assemblyRefList)
        {
            if (asmT.GetName().Name == assemblyName)
            {
                asm = asmT;
                break;
            }
        }

        if (asm == null) return null;
        string typeNameTmp = "";
        Type type = null;
        var types = asm.GetTypes();
        // Reflection names of generic types carry an arity suffix, such as 'List`1', which is cut
        // back to 'List' to compare with typeName. The first type with that simple name wins,
        // whatever its namespace.
        foreach (Type t in types)
        {
            typeNameTmp = t.Name;
            if (typeNameTmp.Contains("`"))
            {
                typeNameTmp = typeNameTmp.Substring(0, typeNameTmp.IndexOf("`"));
            }

            if (typeNameTmp == typeName)
            {
                type = t;
                break;
            }
        }

        if (type == null) return null;

        // Reflection and Roslyn both name constructors '.ctor', so a constructor symbol matches
        // here. After that, all public methods with the name are added, one per overload.
        var constructors = type.GetConstructors();
        foreach (var constructor in constructors)
        {
            if (constructor.Name == methodName)
            {
                ret.Add(constructor);
            }
        }

        var methods = type.GetMethods();
        foreach (var curmethod in methods)
        {
            if (curmethod.Name == methodName)
            {
                ret.Add(curmethod);
            }
        }

        return ret;
    }

    /// <summary>
    /// Picks from miList the overload whose parameters match those in a documentation ID such as
    /// 'M:Ns.T.Add(System.Int32,System.String)'. Returns null for entries that are not methods, for
    /// a null or empty list, or when no overload matches.
    /// </summary>
    public static MethodBase GetMIFromParamStructure(List<MethodBase> miList, CodeAnalysis_Parser.MemberXmlInfo mxi)
    {
        if (mxi.Type != "M") return null;
        if (miList == null) return null;
        if (miList.Count == 0) return null;

        string name = mxi.Name;

        List<string> paramsCSharpStyle = new List<string>();
        // Without '(' the ID has no parameter list, so paramsCSharpStyle stays empty and only a
        // parameterless overload can match.
        if (name.Contains("("))
        {
            // The text after '(' loses its last character, the closing ')':
            // 'System.Int32,System.String)' becomes 'System.Int32,System.String'.
            string parStr = name.Substring(name.IndexOf("(") + 1);
            if (parStr.Length > 1)
            {
                parStr = parStr.Substring(0, parStr.Length - 1);
            }

            try
            {
                List<char> tmp = new List<char>();
                int i = 0;
                int j = 0;
                // A comma splits parameters only when the counts of '{' and '}' seen so far are
                // equal, which keeps generic arguments together. For example,
                // 'System.Int32,System.Collections.Generic.Dictionary{System.String,System.Int32}'
                // yields two entries, because at the inner comma i is 1 and j is 0.
                foreach (var one in parStr)
                {
                    if (one == ',')
                    {
                        if (i == j)
                        {
                            paramsCSharpStyle.Add(new string(tmp.ToArray()));
                            tmp.Clear();
                            i = 0;
                            j = 0;
                        }
                        else
                        {
                            tmp.Add(one);
                        }
                    }
                    else
                    {
                        tmp.Add(one);
                        if (one == '{') i++;
                        if (one == '}') j++;
                    }
                }

                // The last parameter has no trailing comma, so it is added after the loop.
                paramsCSharpStyle.Add(new string(tmp.ToArray()));
            }
            catch
            {
                // If the brace-aware split throws, a plain comma split is used instead.
                paramsCSharpStyle.Clear();
                string[] paramStrs = parStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < paramStrs.Length; i++)
                {
                    paramsCSharpStyle.Add(paramStrs[i]);
                }
            }
        }

        MethodBase curMi = null;
        foreach (var curMethod in miList)
        {
            ParameterInfo[] paramInfos = curMethod.GetParameters();

            // Only overloads with the same parameter count are compared.
            if (paramInfos.Length != paramsCSharpStyle.Count)
            {
                continue;
            }

            bool buildOk = true;
            for (int i = 0; i < paramInfos.Length; i++)
            {
                string style = paramsCSharpStyle[i];
                string curNameStyle = "";
                string cSharpStyle = "";
                // Reflection writes nested types with '+' and documentation IDs use '.', so '+' is
                // replaced before comparing. A parameter whose FullName is null, such as a generic
                // parameter, is skipped and counts as matching.
                if (paramInfos[i].ParameterType.FullName != null)
                    cSharpStyle = paramInfos[i].ParameterType.FullName.Replace("+", ".");
                else
                {
                    continue;
                }

                // A parameter matches when either its GetTypeName form or its adjusted full name
                // equals the ID entry. The first overload whose parameters all match is returned.
                curNameStyle = GetTypeName(paramInfos[i].ParameterType);
                if (curNameStyle == style) continue;

                if (cSharpStyle != style) buildOk = false;
            }

            if (buildOk)
            {
                curMi = curMethod;
                break;
            }
        }

        return curMi;
    }

    /// <summary>
    /// F12: opens the project file where the symbol at the position is declared, at its
    /// declaration. It awaits nothing on the UI thread, since the key handler waits for it there.
    /// </summary>
    public async Task GoToReference(int position, Scintilla scintilla)
    {
        // Nothing to do without a project or an open document.
        if (parser?.ProjectItem == null || ActiveDocument == null)
            return;
        Document curDoc = parser.GetDocFromName(ActiveDocument.FilePath);
        if (curDoc == null)
            return;
        // After ConfigureAwait(false) the rest may run off the UI thread, so the editor is touched
        // only inside the RunByUiThread callback.
        SemanticModel model = await curDoc.GetSemanticModelAsync().ConfigureAwait(false);
        ISymbol symbol = await SymbolFinder.FindSymbolAtPositionAsync(model, position, curDoc.Project.Solution.Workspace).ConfigureAwait(false);
        // Only a location in a source file with a path can be opened. A symbol that is not found,
        // or is defined only in metadata, ends the call.
        Location location = symbol?.Locations.FirstOrDefault(l => l.IsInSource && !string.IsNullOrEmpty(l.SourceTree?.FilePath));
        if (location == null)
            return;
        string file = location.SourceTree.FilePath;
        int start = location.SourceSpan.Start;
        _ = ThreadInvoker.Instance.RunByUiThread(() =>
        {
            // Both the position being left and the target are added to the position list around
            // the jump.
            PositionRecordListAddWithSpan(ActiveDocument?.FilePath, position);
            FocusSelecttedText(file, start);
            PositionRecordListAddWithSpan(file, start);
        });
    }

    /// <summary>
    /// The names visible at the project-wide position (locals, parameters, members, types) for
    /// the completion list.
    /// </summary>
    public void GetLocalNamespaceAutoC(int position)
    {
        // Clearing first means the list is empty after any early return.
        LocalNamespaceAutoCList.Clear();
        // With parser null the result is a default ImmutableArray, whose IsDefault is true, so
        // nothing is listed.
        var symbols = parser?.GetSymbols(position) ?? default;
        if (symbols.IsDefault)
            return;
        foreach (var symbol in symbols)
        {
            // Symbols whose names cannot be written in source, such as '.ctor', are skipped.
            if (!symbol.CanBeReferencedByName)
                continue;
            // Locals and parameters are listed with the Field kind. Namespaces, and any other
            // symbols that are not members or types, fall through to Unknown.
            PCAutoCompleteInfo.ItemTypeEnum type = symbol switch
            {
                IMethodSymbol => PCAutoCompleteInfo.ItemTypeEnum.Method,
                IPropertySymbol => PCAutoCompleteInfo.ItemTypeEnum.Property,
                IEventSymbol => PCAutoCompleteInfo.ItemTypeEnum.Event,
                IFieldSymbol or ILocalSymbol or IParameterSymbol => PCAutoCompleteInfo.ItemTypeEnum.Field,
                ITypeSymbol => PCAutoCompleteInfo.ItemTypeEnum.Type,
                _ => PCAutoCompleteInfo.ItemTypeEnum.Unknown,
            };
            LocalNamespaceAutoCList.Add(new PCAutoCompleteInfo(symbol.Name, type));
        }
    }
}
