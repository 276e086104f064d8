/*
 * Evaluates a user-written math formula over named variables by compiling it with Roslyn into a
 * small assembly and invoking it whenever a value changes. The VarDefine list names the variables,
 * and each active entry gets its own input endpoint; changes to those inputs flow through
 * actionSelf into CallFunc. A formula change goes through Compile, which rewrites bare function
 * names such as sin or pi to their Math members and checks the result against the whitelist in
 * IsFormulaExpression. Compile then writes the dll to the Temp folder and stores its Action method
 * in CodeAction. Load reuses that dll when it can and only afterwards subscribes to the two fixed
 * inputs.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;
using System.Diagnostics;
using System.Data;
using System.Data.SqlTypes;
using System.CodeDom.Compiler;
using System.ComponentModel.Design.Serialization;
using BradeZo.Modules.ScriptEditor;
using System.IO;
using System.Text.RegularExpressions;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// Node whose single double? output is the formula result, or null when a variable is missing
    /// or not numeric, or when evaluation throws.
    /// </summary>
    public class FormularCalcNode : LowCodeNode
    {
        /// <summary>
        /// 节点名称
        /// </summary>
        public override string Name { get => NameDefine; }

        /// <summary>
        /// Records one variable value and then re-evaluates; called with (null, null) it only
        /// re-evaluates with the current values. Errors from the item list's indexer are swallowed,
        /// so evaluation still runs on the old values.
        /// </summary>
        public void CallFunc(string name, object val)
        {
            // VarDefine's list is the one source of both the parameter names (in Compile) and the
            // argument values (here).
            EditorEditableListView.KVItems items = (this.VarDefine.Value as EditorEditableListView.KVItems);
            if (name!=null && val!=null)
            {
                try
                {
                    items[name] = val;
                }
                catch {

                }
            }
            if (CodeAction != null)
            {
                try
                {
                    List<object> vals = new List<object>();
                    // Arguments are matched to the compiled parameters by position, so the value
                    // order must follow the key order Compile used to declare them. Example: items
                    // a="2" and b=3 with formula a*b give arguments [2.0, 3.0] and a Result of 6.
                    foreach (object o in items.Values)
                    {
                        // A null value is skipped, which makes the count check below fail and
                        // clears Result, so a variable without a value yields null rather than
                        // zero.
                        if (o == null) continue;
                        if (IsNumber(o))
                        {
                            vals.Add(Convert.ToDouble(o));
                        } else
                        {
                            try
                            {
                                vals.Add(Convert.ToDouble(o));
                            }
                            catch
                            {

                            }
                        }
                    }
                    if (vals.Count != items.Values.Count)
                    {
                        Result.Value = null;
                        return;
                    }
                    // Evaluation needs at least one value and exactly as many values as the
                    // compiled method has parameters. Otherwise Result is left as it was; this
                    // happens for a formula with no variables, or after the variable list changed
                    // without the formula being recompiled.
                    if (vals.Count > 0 && vals.Count == CodeAction.GetParameters().Length)
                    {
                        // Action is static, so it is invoked with no target object.
                        object ret = CodeAction.Invoke(null, vals.ToArray());
                        if (IsNumber(ret)) Result.Value = Convert.ToDouble(ret);
                        else
                            Result.Value = null;
                    } 
                }
                catch (Exception ex)
                {
                    Result.Value = null;
                }
            }
        }

        /// <summary>
        /// Accepts only a narrow grammar: binary and conditional operators, parentheses, the unary
        /// operators + - ! ~, numeric and boolean literals, declared variables, casts to built-in
        /// types, and members and calls on Math. Any other syntax node, such as a string literal,
        /// an assignment, a lambda or object creation, rejects the whole formula. It runs after the
        /// bare-name rewrite in Compile, so it sees Math.Sin rather than sin.
        /// </summary>
        private static bool IsFormulaExpression(string code, ICollection<string> variables)
        {
            ExpressionSyntax expr = SyntaxFactory.ParseExpression(code);
            // Parse errors, preprocessor directives or skipped text mean the input was not one
            // well-formed expression.
            if (expr.ContainsDiagnostics || expr.ContainsDirectives || expr.ContainsSkippedText) return false;
            foreach (SyntaxNode node in expr.DescendantNodesAndSelf())
            {
                switch (node)
                {
                    case ParenthesizedExpressionSyntax:
                    case BinaryExpressionSyntax:
                    case ConditionalExpressionSyntax:
                    case ArgumentListSyntax:
                    case PredefinedTypeSyntax:
                        continue;
                    case PrefixUnaryExpressionSyntax p:
                        if (p.IsKind(SyntaxKind.UnaryPlusExpression) || p.IsKind(SyntaxKind.UnaryMinusExpression)
                            || p.IsKind(SyntaxKind.LogicalNotExpression) || p.IsKind(SyntaxKind.BitwiseNotExpression)) continue;
                        return false;
                    case LiteralExpressionSyntax l:
                        if (l.IsKind(SyntaxKind.NumericLiteralExpression) || l.IsKind(SyntaxKind.TrueLiteralExpression)
                            || l.IsKind(SyntaxKind.FalseLiteralExpression)) continue;
                        return false;
                    case IdentifierNameSyntax id:
                        // An identifier that is the right-hand name of a member access, like Sin
                        // in Math.Sin, is checked by the member-access case instead.
                        if (id.Parent is MemberAccessExpressionSyntax ma && ma.Name == id) continue;
                        // Anything else, such as an undeclared name or another type name, fails
                        // the formula.
                        if (id.Identifier.ValueText == "Math" || variables.Contains(id.Identifier.Text)) continue;
                        return false;
                    case MemberAccessExpressionSyntax m:
                        // Only Math.Name is allowed, so a chain such as Math.PI.ToString fails,
                        // because its outer access does not start at the identifier Math.
                        if (m.IsKind(SyntaxKind.SimpleMemberAccessExpression) && m.Expression is IdentifierNameSyntax e
                            && e.Identifier.ValueText == "Math" && m.Name is IdentifierNameSyntax) continue;
                        return false;
                    case InvocationExpressionSyntax inv:
                        // Since member access is limited to Math, this admits only Math method
                        // calls; a bare call like f(x) is rejected.
                        if (inv.Expression is MemberAccessExpressionSyntax) continue;
                        return false;
                    case ArgumentSyntax a:
                        // Arguments passed with ref, out or in are rejected.
                        if (a.RefKindKeyword.IsKind(SyntaxKind.None)) continue;
                        return false;
                    case CastExpressionSyntax c:
                        // A cast such as (int)x is allowed only to a built-in type.
                        if (c.Type is PredefinedTypeSyntax) continue;
                        return false;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the C# CodeDom provider's rules, so a name starting with a digit fails.
        /// </summary>
        public bool ValidIdentifier(string name)
        {
            CodeDomProvider codeProvider = CodeDomProvider.CreateProvider("C#");
            if (codeProvider.IsValidIdentifier(name)) return true;
            else
                return false;
        }

        /// <summary>
        /// Editable name-value list of the formula variables; it has no connection endpoint, so it
        /// is changed only in the editor and through the per-variable inputs.
        /// </summary>
        private ValueNodeInput<object> VarDefine { get; set; } = new ValueNodeInput<object>()
        {
            Name = "变量定义",
            Editor = new EditorEditableListViewVM(),
            HideConnectionEndpoint = true,
            Helper = Assist.Append(new Assist.HelperInfo(), "定义公式中的变量").ToString()
        };

        private ValueNodeInput<string> Formular { get; set; } = new ValueNodeInput<string>()
        {
            Name = "计算公式(数学直接写函数,不要写Math)",
            Editor = new EditorTextBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "定义计算公式").ToString()
        };   
        /// <summary>
        /// Set to null on any evaluation failure.
        /// </summary>
        private ValueNodeOutput<double?> Result { get; set; } = new ValueNodeOutput<double?>()
        {
            Name = "计算结果",
            Editor = null,
            Helper = Assist.Append(new Assist.HelperInfo(), "输出计算结果，如果计算出错，输出空").ToString()
        };

		/// <summary>
		/// Handler for the per-variable inputs: the changed input's name is used as the key written
		/// into VarDefine.
		/// </summary>
		private Action<object, object> actionSelf = null;
		/// <summary>
		/// Handler for the Formular and VarDefine inputs; Load subscribes it.
		/// </summary>
		private Action<object, object> action = null;

        /// <summary>
        /// Maps bare function names to qualified Math members; Compile rebuilds it on each call.
        /// </summary>
        Dictionary<string, string> dicConverter= new Dictionary<string, string>();

        Microsoft.CSharp.CSharpCodeProvider codeProvider = null;

        /// <summary>
        ///  实例化时被调用，添加输入、输出端点
        /// </summary>
        public FormularCalcNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "提供数学公式运算器工具，可将输入值代入设定的数学公式，自动按公式计算出运算结果，支持Math库中的常用数学函数").ToString();
            NotDetectID = true;
            actionSelf = new Action<object, object>((obj, val) =>
            {
                if (obj != null)
                {
                    var x = obj as ValueNodeInput<object>;
                    CallFunc(x.Name, val);
                }
            });
            action = new Action<object, object>((obj, val) =>
            {
                if (obj == Formular)
                {
                    // While a flow is loading, formula changes are ignored, because Load compiles
                    // the formula or reuses the dll itself.
                    if (Global.Instance.Loading) return;
                    if (Formular.Value != null && VarDefine.Value != null)
                    {
                        string code = Formular.Value;
                        if (!string.IsNullOrEmpty(code))
                        {
                            string resultMessage;
                            // The class name includes the node ID, so each node gets its own class
                            // and its own Temp dll.
                            if (!this.Compile("CodeNode_Formular" + this.ID, code, out resultMessage))
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    Global.ShowMessage(resultMessage, "#f00000");
                                });
                            }
                        }
                        // Re-evaluates even after a failed compile, using whatever CodeAction is
                        // set at this point.
                        CallFunc(null, null);
                    }
                } else if (obj==VarDefine)
                {
                    object o = VarDefine.Value;
                    if (o != null && o is EditorEditableListView.KVItems)
                    {
                        var items = (o as EditorEditableListView.KVItems);
                        foreach (EditorEditableListView.Item item in items.Items)
                        {
                            // Items with Action set need an input endpoint named after them; other
                            // items lose theirs.
                            if (item.Action)
                            {
                                if (item.Name == null) continue;
                                // Endpoints are looked up by name, so two items with the same name
                                // share one endpoint.
                                InputEndpoint input = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                                if (input == null)
                                {
                                    var inputTmp = new ValueNodeInput<object>()
                                    {
                                        Name = item.Name,
                                        Editor = new EditorTextBoxVM(),
                                        ShowValuePreview=false
                                    };
                                    // The endpoint is added on the UI thread, while the
                                    // subscription is made at once on the new input object.
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        InputsAdd(inputTmp);
                                    });
									Assist.Subscribe(Assist.WhenAnyValue(inputTmp, x => x.Value), actionSelf, true);
                                }
                            } else
                            {
                                InputEndpoint input = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                                if (input != null)
                                {
                                    // Clearing the item's value means CallFunc sees a null for it
                                    // and outputs null until the variable is active again.
                                    item.Value = null;
                                    Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf);
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        InputsRemove(input);
                                    });
                                }
                            }
                        }
                        // Works on a copy, so removals queued to the UI thread cannot change the
                        // collection during the loop.
                        var inputNames = Inputs.ToList();
                        foreach (InputEndpoint input in inputNames)
                        {
                            if (input == VarDefine || input == Formular) continue;
                            var name = input.Name;
                            // Endpoints whose names no longer appear in the list at all, for
                            // example after a row was deleted, are unsubscribed and removed.
                            if (items.Items.Where(x => x.Name == name).Count() == 0)
                            {
                                Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf);
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsRemove(input);
                                });
                            }
                        }
                        // Re-evaluates with the new set of values; the compiled parameters are not
                        // rebuilt here.
                        CallFunc(null, null);
                    }
                }

            });

            // Fixed endpoints; the variable endpoints are added later, one per active list item.
            InputsAdd(VarDefine);
            InputsAdd(Formular);
            OutputsAdd(Result);
        }

        /// <summary>
        /// True only for boxed primitive numeric types and decimal; a numeric string returns false.
        /// </summary>
        public bool IsNumber(object value)
        {

            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        } 

        public Assembly Runner { get; set; }

        /// <summary>
        /// The method CallFunc invokes; Compile and Load set it.
        /// </summary>
        public MethodInfo CodeAction { get; set; }  

        /// <summary>
        /// 加载，可能在打开流程或者启动流程时被执行
        /// </summary>
        public override void Load()
        {
            // Uses the same naming as the handler's call to Compile, so the dll written there is
            // found here.
            string name = "CodeNode_Formular" + ID;
            //尝试加载已经编译过的代码，以提升性能
            if (LoadCodeDll(name))
            {
                if (Runner != null)
                {
                    // The method is looked up by the fixed namespace and class name that Compile
                    // generates.
                    CodeAction = Runner.GetType("CodeNodeNS." + name).GetMethod("Action");
                }
            }
            else
            {
                // With no usable cached dll, the formula text is compiled afresh and evaluated
                // once.
                if (Formular.Value != null)
                {
                    string code = Formular.Value;
                    if (!string.IsNullOrEmpty(code))
                    {
                        string resultMessage;
                        if (!this.Compile("CodeNode_Formular" + ID, code, out resultMessage))
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                Global.ShowMessage(resultMessage, "#f00000");
                            });
                        }
                    }
                    CallFunc(null, null);
                }
            }
            // Subscriptions are made last, after CodeAction has been set.
            Assist.Subscribe(Assist.WhenAnyValue(VarDefine, x => x.Value), action, true);
			Assist.Subscribe(Assist.WhenAnyValue(Formular, x => x.Value), action, true);
		}

        /// <summary>
        /// Returns false with a message for an invalid variable name, a formula outside the allowed
        /// grammar, or compiler errors; on success Runner and CodeAction point at the new method.
        /// </summary>
        public bool Compile(string name, string code, out string resultMessage)
        {
            resultMessage = "";
            // An existing dll for this name is deleted first and the current method dropped, so a
            // failed compile leaves no older cached dll for Load to pick up.
            if (File.Exists(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll"))
            {
                Runner = null;
                CodeAction = null;
                File.Delete(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll");
            }
            string output = Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll";
            string outputPDB = Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".pdb";
            var cusUsings = new List<string>()
			{
				"System",
                "System.IO",
                "System.Linq",
                "System.Text"
			};
			List<string> usings = new List<string>();
			foreach (string cus in cusUsings)
			{
				usings.Add(string.Format("using {0};", cus));
			}
			EditorEditableListView.KVItems items = (this.VarDefine.Value as EditorEditableListView.KVItems);
			List<string> args = new List<string>();
			HashSet<string> variableNames = new HashSet<string>();
			// Each non-null key becomes a double parameter in key order, which is the order in
			// which CallFunc passes values. pi is refused because it is rewritten to Math.PI.
			foreach (object key in items.Keys)
			{
				if (key == null) continue;
				if (!ValidIdentifier(key.ToString())||key.ToString()=="pi")
				{
                    resultMessage = string.Format("{0} 变量名不合法", key.ToString());
                    return false;
				}
				args.Add(string.Format("double {0}", key.ToString()));
				variableNames.Add(key.ToString());
			}
            var strArgs = String.Join(",", args);
            dicConverter.Clear();
            // Every public static Math method is reachable under its own, its upper-case and its
            // lower-case spelling, e.g. Sin, SIN and sin all map to Math.Sin; overloads share one
            // entry through the ContainsKey checks.
            MethodInfo[] methods = typeof(Math).GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (method.IsStatic && method.IsPublic)
                {
                    var methodName = method.Name;
                    var upperName = methodName.ToUpper();
                    var lowerName = methodName.ToLower();
                    if (!dicConverter.ContainsKey(methodName)) dicConverter.Add(methodName, string.Format("Math.{0}", method.Name));
                    if (!dicConverter.ContainsKey(upperName)) dicConverter.Add(upperName, string.Format("Math.{0}", method.Name));
                    if (!dicConverter.ContainsKey(lowerName)) dicConverter.Add(lowerName, string.Format("Math.{0}", method.Name));
                } 
            }
            dicConverter.Add("pi", "Math.PI");
            // Replacement is by whole word, skipping declared variables, so formulas must not
            // write the Math prefix themselves, as the input's label says.
            code = Regex.Replace(code, @"\w+", m => !variableNames.Contains(m.Value) && dicConverter.ContainsKey(m.Value) ? dicConverter[m.Value] : m.Value);
            if (!IsFormulaExpression(code, variableNames))
            {
                resultMessage = "计算公式不合法";
                return false;
            }
			var u = String.Join("\r\n", usings);
			// Wraps the formula as the return expression of a static double method, e.g. for ID 7
			// and keys a and b: namespace CodeNodeNS{ public class CodeNode_Formular7{ public
			// static double Action(double a,double b){ return a*b; } } }.
			var s = Environment.NewLine + "namespace CodeNodeNS{" + Environment.NewLine +
			"  public class " + name + "{" + Environment.NewLine +
			"    public static double Action(" + strArgs + "){" + Environment.NewLine +
			"      return " + code + ";" + Environment.NewLine +
			"    }" + Environment.NewLine +
			"  }" + Environment.NewLine +
			"}";
			StringBuilder sb = new StringBuilder();
			sb.Append(u);
			sb.Append(s);
			s = sb.ToString();
			// The referenced assemblies are read from the locations of the copies loaded in this
			// process.
			var references = new HashSet<Assembly>
			{
				typeof(object).Assembly,
				Assembly.Load(new AssemblyName("Microsoft.CSharp")),
				Assembly.Load(new AssemblyName("netstandard")),
                Assembly.Load(new System.Reflection.AssemblyName("System.Runtime")),
                Assembly.Load(new System.Reflection.AssemblyName("System.Linq")),
            };

            List<MetadataReference> metadataReferences = references.Select(assembly => MetadataReference.CreateFromFile(assembly.Location)).ToList<MetadataReference>();

            var syntaxTrees = new List<SyntaxTree>();
            var syntaxTree = CSharpSyntaxTree.ParseText(s, null, "", Encoding.UTF8);
            syntaxTrees.Add(syntaxTree);
            // WithOptimizationLevel overrides the Debug argument, so the method is compiled with
            // Release optimization.
            var options = new CSharpCompilationOptions(outputKind: OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Debug).WithOptimizationLevel(OptimizationLevel.Release);
			CSharpCompilation compilation = CSharpCompilation.Create(name, syntaxTrees, metadataReferences, options);
			Assembly assembly = null;
			using (var dllStream = new MemoryStream())
			{
				using (var pdbStream = new MemoryStream())
				{
					var result = compilation.Emit(dllStream, pdbStream);
					if (!result.Success)
					{
						var errs = result.Diagnostics.Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);
						List<string> err = new List<string>();
						// The reported line numbers are zero-based lines of the generated source,
						// which begins with the using lines, not lines of the formula text.
						foreach (Diagnostic diagnostic in errs.OrderBy(o => o.Location.GetLineSpan().StartLinePosition.Line))
						{
							err.Add($"({diagnostic.Location.GetLineSpan().StartLinePosition.Line}) {diagnostic.Id}: {diagnostic.GetMessage()}");
						}
						resultMessage = string.Join("\r\n", err);
						return false;
					}
					dllStream.Seek(0, SeekOrigin.Begin);
					pdbStream.Seek(0, SeekOrigin.Begin);
					byte[] assemblyBytes = dllStream.ToArray();
					byte[] pdbBytes = pdbStream.ToArray();
					try
					{
						// The dll is written to Temp so that a later Load can reuse it through
						// LoadCodeDll.
						if (CompilerAsset.CheckFileName(output))
						{
							if (File.Exists(output)) File.Delete(output);
							File.WriteAllBytes(output, assemblyBytes);
						}
						assembly = CompilerAsset.CreateAssembly(assemblyBytes);
					}
					catch (Exception e)
					{
						Runner = null;
					}
					try
					{
						if (CompilerAsset.CheckFileName(outputPDB))
						{
							if (File.Exists(outputPDB)) File.Delete(outputPDB);
							File.WriteAllBytes(outputPDB, pdbBytes);
						}
					}
					catch (Exception e)
					{
					}
				}
			}
			// The final assembly is read back from the dll just written, so Runner and CodeAction
			// come from the same file that LoadCodeDll reads on the next Load.
			Runner = Assembly.Load(System.IO.File.ReadAllBytes(output));
			CodeAction = Runner.GetType("CodeNodeNS." + name).GetMethod("Action");
			return true;
		}
        /// <summary>
        /// Returns true when a cached dll for this name exists, loads, and contains the expected
        /// class. A dll without that class is deleted, so the next Load compiles again. Loading
        /// from bytes leaves the file unlocked, so Compile can delete it later.
        /// </summary>
        public bool LoadCodeDll(string name)
        {
            string output = Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll";
            if (File.Exists(output))
            {
                try
                {
                    Runner = Assembly.Load(System.IO.File.ReadAllBytes(output));
                    Type aType = Runner.GetType("CodeNodeNS." + name);
                    if (aType == null)
                    {
                        Runner = null;
                        File.Delete(output);
                        return false;
                    }
                    else
                        return true;
				}
                catch(Exception ex)
                {
					return false;
				}
            } else
                return false;
        }
        /// <summary>
        /// 释放，一般当退出流程或主动执行
        /// 建议取消、释放订阅和事件，否则所有连接都会被保留
        /// </summary>
        public override void Dispose()
        {
            
            // Only the variable endpoints are unsubscribed here, matching the actionSelf
            // subscriptions made for them.
            foreach (var input in Inputs)
            {
                if (input == VarDefine || input == Formular) continue;
                Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf);
            }
            
            base.Dispose();
        }
        /// <summary>
        /// 分类
        /// </summary>
        public static NodeSort MainType { get; set; } = new MathNodeType();
        /// <summary>
        /// 节点描述
        /// </summary>
        public static string NameDefine { get; set; } = "公式计算器";
        /// <summary>
        /// 节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\ue63e";
        /// <summary>
        /// 排序权重
        /// </summary>
        public static int SortIndex { get; set; } = 5;
        /// <summary>
        /// 端点信息
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 当前程序集
        /// </summary>
        static System.Reflection.Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
    }
}
