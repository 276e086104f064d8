/*
 * Links document switching, project loading, compiling and running inside the script editor
 * control. When a document gains focus, its project is resolved. If that project differs from the
 * current one, temp files are cleared, the config and references are reloaded, a parse workspace
 * is built, and the Run/Stop buttons are set to match the project's running state. Compile and Run
 * look the project up in the four script collections, keyed by path and name, and take the first
 * match. Compile falls back to a generic compiler path chosen by substrings of the project path.
 * The remaining Scintilla handlers drive hover lookups, key shortcuts, auto-indent and caret
 * history.
 */
using AvalonDock;
using AvalonDock.Layout;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Win32;
using BradeZo.UControl;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Modules.Commu;
using BradeZo.Modules.ScriptEditor.Editor;
using ScintillaNET;
using ScintillaNET.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis.CSharp;
using System.Threading.Tasks;
using ScintillaNET_FindReplaceDialog;
using TreeViewFileExplorer.ShellClasses;
using System.Windows;

namespace BradeZo.Modules.ScriptEditor
{
	/// <summary>
	/// EditorEntity.xaml 的交互逻辑
	/// </summary>
	public partial class EditorEntity : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Builds a namespace-qualified name with generic arguments in braces, recursing into each
		/// argument. For List&lt;int&gt;, "System.Collections.Generic.List`1" is cut at the
		/// backtick and the argument gives "System.Int32", so the result is
		/// "System.Collections.Generic.List{System.Int32}". A type with no namespace yields a name
		/// starting with a dot.
		/// </summary>
		public static string GetTypeName(Type type)
		{
			string typeName = type.Namespace + "." + type.Name;
			if (typeName.LastIndexOf("`") != -1)
				typeName = typeName.Substring(0, typeName.LastIndexOf("`"));
			List<string> genericArgsNames = new List<string>();
			// GenericTypeArguments is empty for an open generic definition, so List<> returns only
			// the name without braces.
			if (type.GenericTypeArguments?.Count() > 0)
			{
				foreach (var genType in type.GenericTypeArguments)
				{
					string genericTypeName = GetTypeName(genType);
					genericArgsNames.Add(genericTypeName);
				}
			}
			if (genericArgsNames.Count > 0)
				return typeName + "{" + string.Join(",", genericArgsNames) + "}";
			return typeName;
		}

		/// <summary>
		/// 将查找替换控件中需要查找的对象更改为当前活动文件
		/// </summary>
		public void MyFindReplaceSet()
		{
			// Points the shared find/replace component at the active document's inner Scintilla
			// and hands it back to the document, so searches act on whichever file is in front.
			// ActiveDocument must be non-null.
			FindReplaceAsset.Scintilla = ActiveDocument.Scintilla.Scintilla;
			ActiveDocument.FindReplace = FindReplaceAsset;
		}

		/// <summary>
		/// 刷新编辑器关键字集
		/// </summary>
		internal void UpdateEditorKeywords()
		{
			if (ActiveDocument != null)
			{
				// Keyword set 1 merges fixed type names with the reference and project names held
				// in the KeywordsSet2 fields. Set 3 uses the KeywordsSet3 fields. The sets are
				// rebuilt each time the active content changes.
				ActiveDocument.Scintilla.SetKeywords(1, "Null ArgumentError Date DefinitionError EvalError Function Namespace RangeError ReferenceError RegExp SecurityError String SyntaxError TypeError XML XMLList IntPtr Void Path File System Windows Forms  " + KeywordsSet2_Reference + " " + KeywordsSet2_Project);
				ActiveDocument.Scintilla.SetKeywords(3, KeywordsSet3_Reference + " " + KeywordsSet3_Project);
			}
		}

		private void Doc_IsSelectedChanged(object sender, EventArgs e)
		{
			// The sender must be a DocumentForm. Documents carrying SearchFlag are ignored
			// entirely, so they change neither the buttons nor the project.
			DocumentForm doc = sender as DocumentForm;
			if (doc.SearchFlag)
				return;

			Btn_Compile.Visibility = Visibility.Visible;
			Btn_Run.Visibility = Visibility.Visible;
			Btn_Stop.Visibility = Visibility.Visible;

			string projectDir = ScriptTreeView.GetDirtoryNameFromFileName(doc.FilePath);
			string projectPath = ScriptTreeView.GetProjectPathFromFileName(doc.FilePath);
			// An empty directory means the file lies outside any project, so the current project
			// stays selected.
			if (projectDir != "")
				SelectProjectChanged(projectDir, projectPath);

		}

		/// <summary>
		/// True means a script is running: Run is disabled and Stop enabled. False reverses this,
		/// so exactly one of the two buttons is enabled.
		/// </summary>
		public void RunMode(bool flag)
		{
			if (flag)
			{
				Btn_Run.IsEnabled = false;
				Btn_Stop.IsEnabled = true;
			}
			else
			{
				Btn_Run.IsEnabled = true;
				Btn_Stop.IsEnabled = false;
			}
		}

		public void SelectProjectChanged(string project, string path)
		{
			if (project == "")
				return;
			// Work is done only when no config is loaded or the path differs. Reselecting the same
			// project keeps the parser, config and workspace as they are.
			if (CurProjConfig == null || CurProjConfig.ProjectPath != path)
			{
				//检查工程目录的cstmps文件夹是否存在，存在则清除所有文件
				if (Directory.Exists(path + Path.DirectorySeparatorChar + "cstmps"))
				{
					string tmpFilePath = path + Path.DirectorySeparatorChar + "cstmps";
					// Only files directly inside cstmps are deleted. Subfolders and the folder
					// itself remain.
					foreach (var file in Directory.GetFiles(tmpFilePath))
					{
						File.Delete(file);
					}
				}

				//重载注释解析器
				parser = new CodeAnalysis_Parser(this);
				//获取新的解析引用列表
				CurProjConfig = CodeCompiler.LoadConfig(path, false, null);
				// If loading fails, CurProjConfig stays null, so the next call reloads even for
				// the same path.
				if (CurProjConfig != null)
				{
					// These calls run before CreateWorkspace, which receives assemblyRefList.
					ParseProjectAssemblyRef();
					ParseKeywordsProjectAssemblyRef();

					//向解析器建立引用
					string[] files = CurProjConfig.GetFiles();
					// A null file list returns before a workspace is built, and the run buttons
					// keep their previous state.
					if (files == null)
						return;
					parser.CreateWorkspace(assemblyRefList, files, project, path);

					if (project != "")//当前工程文件有改变，则寻找编译信息
					{
						// A live compiler thread counts as running. Otherwise the first collection
						// that holds the project (app, then init, then protocol, then samples)
						// decides. With no entry anywhere, the project counts as stopped.
						CompilerInfo info = CodeCompiler.GetCompilerInfo(project, path, true);
						if (info != null && info.IsThreadRunning)
						{
							RunMode(true);
						}
						else
						{
							AppScriptEntity appEntity = AppScriptCollection.Instance[path, project];
							SystemInitScriptEntity initEntity = SystemInitCollection.Instance[path, project];
							ProtocolInitEntity protocolEntity = ProtocolInitCollection.Instance[path, project];
							SamplesScriptEntity samplesEntity = SamplesScriptCollection.Instance[path, project];
							if (appEntity != null)
							{
								if (appEntity.Running)
									RunMode(true);
								else
									RunMode(false);
							}
							else if (initEntity != null)
							{
								if (initEntity.Running)
									RunMode(true);
								else
									RunMode(false);
							}
							else if (protocolEntity != null)
							{
								if (protocolEntity.Running)
									RunMode(true);
								else
									RunMode(false);
							}
							else if (samplesEntity != null)
							{
								if (samplesEntity.Running)
									RunMode(true);
								else
									RunMode(false);
							}
							else
							{
								RunMode(false);
							}
						}
					}
				}
			}
		}

		public ProjectConfigClass GetCurrentCfg()
		{
			// Null before any project has loaded, or after LoadConfig failed.
			return CurProjConfig;
		}

		#region DockPanel事件处理函数

		private void dockPanel_LayoutFloatingWindowControlCreated(object sender, LayoutFloatingWindowControlCreatedEventArgs e)
		{
		}

		private void dockPanel_LayoutFloatingWindowControlClosed(object sender, LayoutFloatingWindowControlClosedEventArgs e)
		{
		}

		private void dockPanel_DocumentClosed(object sender, DocumentClosedEventArgs e) { }

		/// <summary>
		/// 编辑器选择改变
		/// </summary>
		private void dockPanel_ActiveContentChanged(object sender, EventArgs e)
		{
			// Runs when the dock changes content, and is also called directly with null arguments
			// by Compile and Run. It refreshes the title, find/replace target, autocomplete,
			// parse, error marks, keywords and structure view. The project-dependent steps run
			// only when a project path is loaded.
			if (ActiveDocument != null)
			{
				Title = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} - {1}", ActiveDocument.Title, DocumentForm.ProgramBase.Title);
				if (!string.IsNullOrEmpty(CurProjConfig?.ProjectPath))
				{
					MyFindReplaceSet();
					// The autocomplete view is created once and is then retargeted at each newly
					// active editor.
					if (AutoComplete == null)
						AutoComplete = new PCAutoCompleteView(this);
					AutoComplete.TargetSettings(ActiveDocument.Scintilla.Scintilla);
					if (curProjConfig != null)
					{
						// The parse combines every project file's text with the live editor text,
						// so unsaved edits in the active file are included.
						var listStruct = parser.DoParse(this, assemblyRefList, curProjConfig.GetAllDirFilesText(), ActiveDocument.Scintilla.Text);
						DispErrorLineFromDoc(ActiveDocument.FilePath);
						UpdateEditorKeywords();
						ShowCodeResourcesWin(listStruct);
					}
				}
			}
			else
				Title = DocumentForm.ProgramBase.Title;
		}
		#endregion
		#region DockPanel大小改变事件
		private void DockGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// Parses the project with the active document's current text, as switching documents
		/// does, and shows its structure.
		/// </summary>
		public void ShowCodeResourcesWin()
		{
			// Returns silently until SelectProjectChanged has created a parser and loaded a
			// config.
			if (ActiveDocument == null || curProjConfig == null || parser == null)
				return;
			ShowCodeResourcesWin(parser.DoParse(this, assemblyRefList, curProjConfig.GetAllDirFilesText(), ActiveDocument.Scintilla.Text));
		}

		/// <summary>
		/// 显示代码资源管理器界面
		/// </summary>
		public void ShowCodeResourcesWin((SyntaxTree, List<MemberDeclarationSyntax>)? listStruct)//显示代码资源界面
		{
			if (ActiveDocument == null)
				return;
			// A null listStruct is passed straight to RefreshDataSource.
			CodeResourceViewerWin win = this.Editor.CodeResourceViewer;
			win.RefreshDataSource(listStruct);
		}

		private void Scintilla_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void ScintillaNet_DwellStart(object sender, DwellEventArgs e)
		{
			Scintilla sci = sender as Scintilla;
			// Position -1 means the pointer is not over text, so the symbol tip is hidden.
			if (e.Position == -1)
			{
				SymbolInfo?.SetVisible(false);
				return;
			}

			string wordName = sci.GetWordFromPosition(e.Position);

			if (wordName == "")
			{
				SymbolInfo?.SetVisible(false);
				return;
			}

			// The lookup runs on the thread pool and is not awaited. prevWord is therefore updated
			// before the lookup finishes.
			Task.Run(async () => { await FindSymbols(sci, e.Position); });
			prevWord = wordName;
		}

		/// <summary>
		/// 编辑器按键抬起事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Scintilla_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Scintilla CurrentDocument = (sender as ScintillaWPF).Scintilla;
			if (ActiveDocument == null)
				return;
			// These keys re-run autocomplete analysis with a synthesized CharAddedEventArgs. Its
			// char is the WPF Key enum value cast to int, not a character code.
			if (e.Key == System.Windows.Input.Key.Tab
				|| e.Key == System.Windows.Input.Key.Enter
				|| e.Key == System.Windows.Input.Key.Delete
				|| e.Key == System.Windows.Input.Key.Back)
			{
				AutoCProcessUseAnalysis((sender as ScintillaWPF).Scintilla, new CharAddedEventArgs((int)e.Key));
			}
			int pos = CurrentDocument.CurrentPosition;
			int anonyPos = RelativePostionConvertToAbsolute(CurProjConfig, ActiveDocument.FilePath, pos - 1);
			var line = CurrentDocument.LineFromPosition(pos);
			var text = CurrentDocument.Lines[line].Text;

			// Left Ctrl or the Right arrow clears the autocomplete items and sets
			// MinFragmentLength from AnnotationsStyle.
			if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.Right)
			{
				AutoComplete.SetAutocompleteItems(null);
				AutoComplete.MinFragmentLength = AnnotationsStyle;
			}
			if (e.Key == System.Windows.Input.Key.F12)
			{
				// F12 blocks the UI thread with Wait until GoToReference completes. F2 below
				// starts FindSymbols without waiting for it.
				GoToReference(CurrentDocument.CurrentPosition, CurrentDocument).Wait();
			}
			if (e.Key == System.Windows.Input.Key.F2)
			{
				FindSymbols(CurrentDocument, CurrentDocument.CurrentPosition);
			}
			// Ctrl+period switches to the next document and Ctrl+comma to the previous one.
			if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)//按下ctrl+.或者ctrl+,
			{
				if (e.Key == System.Windows.Input.Key.OemPeriod)
					MoveDocNext();
				else if (e.Key == System.Windows.Input.Key.OemComma)
					MoveDocPrev();
			}
		}
		/// <summary>
		/// Holds the compiler info last fetched by Compile or Run. After a failed compile it is
		/// re-read so the result viewer shows the current ResultInfo.
		/// </summary>
		public CompilerInfo CurCompilerInfo
		{
			get;
			set;
		}

		/// <summary>
		/// 编译工程前初始化
		/// </summary>
		private async void Btn_Compile_Click(object sender, RoutedEventArgs e)
		{
			// The steps run in order: ensure lib exists, abort any running main method, save open
			// project files, clear the structure list, detach the compiler info, write the project
			// file, refresh, and then compile.
			if (CurProjConfig == null)
				return;
			// The check omits the trailing separator and the create call adds one. Both name the
			// same lib folder.
			if (!Directory.Exists(CurProjConfig?.ProjectPath + "\\lib"))
				Directory.CreateDirectory(CurProjConfig?.ProjectPath + "\\lib\\");
			await CodeCompiler.AbortMainMethod(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
			//保存编译时打开的文件 
			foreach (var doc in Documents)//遍历文件列表
			{
				// Only open documents listed in the project's Files are saved. Other open files
				// stay unsaved.
				if (!CurProjConfig.Files.Contains(doc.FilePath))
					continue;
				doc.Save();
			}
			string ret = "";
			bool needLocalCompile = false;
			//清除结构列表
			if (ActiveDocument != null)
			{
				CodeResourceViewerWin win = this.Editor.CodeResourceViewer;
				if (win != null)
				{
					win.Structs = new List<MemberDeclarationSyntax>();
				}
			}
			CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);

			// Errors from Detach are ignored so that compiling continues.
			try
			{
				if (CurCompilerInfo != null)
					Detach(CurCompilerInfo);
			}
			catch { }
			// Run is re-enabled unless a compiler thread is still alive.
			if (CurCompilerInfo == null || !CurCompilerInfo.IsThreadRunning)
				RunMode(false);
			
			CreateCSProjFile(CurCompilerInfo);//创建项目文件
			dockPanel_ActiveContentChanged(null, null);
			//根据工程文件所属父文件夹判断编译方式
			//1：如果工程文件所属父文件夹为“通信协议”，那么进行通信协议编译
			//2：如果工程文件所属父文件夹为“系统初始化参数”，那么进行系统初始化参数编译
			//3：如果工程文件所属父文件夹为“应用脚本”，那么进行应用层脚本编译

			if (ProtocolInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name] != null)
			{
				ProtocolInitEntity compiled = ProtocolInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
				//先判断当前脚本是否已编译，如果已编译且在运行，则先关闭实例
				if (compiled != null)
				{
					compiled.Dispose();
				}
				ret = ProtocolInitHelper.Compile(ProtocolInitCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
				// On failure, the message is shown and the result viewer opens. The viewer is
				// filled from freshly fetched compiler info.
				if (ret != "")
				{
					MessageBox.Show(ret);
					var errorWin = this.Show<CompileResultViewer>();
					CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
					errorWin.SetResults(CurCompilerInfo.ResultInfo);
				}
				else
				{
					this.Hide<CompileResultViewer>();
					// The entity is fetched again after compiling because Compile may have stored
					// a new instance.
					compiled = ProtocolInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
					// Every communication object whose ProtocolScript equals the project name gets
					// the new entity and its ProtocolInitObject, and is then re-initialised.
					Global.Instance.AllCommus.Foreach((commu) =>
					{
						if (commu.ProtocolScript == CurProjConfig?.Name)
						{
							//用新的通信协议实例代替原有实例
							commu.ProtocolInitEntity = compiled;
							commu.Protocol = compiled.ProtocolInitObject;
							commu.Init();
						}
					});
				}
			}
			else if (SystemInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name] != null)
			{
				SystemInitScriptEntity compiled = SystemInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
				//先判断当前脚本是否已编译，如果已编译且在运行，则先关闭实例
				if (compiled != null)
				{
					compiled.Dispose();
				}
				ret = SystemInitHelper.Compile(SystemInitCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
				if (ret != "")
				{
					MessageBox.Show(ret);
					var errorWin = this.Show<CompileResultViewer>();
					CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
					errorWin.SetResults(CurCompilerInfo.ResultInfo);
				}
				else
				{
					this.Hide<CompileResultViewer>();
					compiled = SystemInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
					// A freshly compiled init entity is loaded and then initialised, in that
					// order. The app and samples branches follow the same order.
					compiled?.Load();
					compiled?.Init();
				}
			}
			else if (AppScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name] != null)//编译应用脚本
			{
				AppScriptEntity compiled = AppScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
				//先判断当前脚本是否已编译，如果已编译且在运行，则先关闭实例
				if (compiled != null)
				{
					compiled.Dispose();
				}
				ret = AppScriptHelper.Compile(AppScriptCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
				if (ret != "")
				{
					MessageBox.Show(ret);
					var errorWin = this.Show<CompileResultViewer>();
					CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
					errorWin.SetResults(CurCompilerInfo.ResultInfo);
				}
				else
				{
					this.Hide<CompileResultViewer>();
					compiled = AppScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
					compiled?.Load();
					compiled?.Init();
				}
			}
			else if (SamplesScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name] != null)//编译应用脚本
			{
				SamplesScriptEntity compiled = SamplesScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
				//先判断当前脚本是否已编译，如果已编译且在运行，则先关闭实例
				if (compiled != null)
				{
					compiled.Dispose();
				}
				ret = SamplesScriptHelper.Compile(SamplesScriptCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
				if (ret != "")
				{
					MessageBox.Show(ret);
					var errorWin = this.Show<CompileResultViewer>();
					CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
					errorWin.SetResults(CurCompilerInfo.ResultInfo);
				}
				else
				{
					this.Hide<CompileResultViewer>();
					compiled = SamplesScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
					compiled?.Load();
					compiled?.Init();
				}
			}
			else
				needLocalCompile = true;
			// The project was found in no collection, so a compiler is created first. The helper
			// is then chosen by ordinal, case-sensitive substrings of ProjectPath, and the first
			// match wins: "CommuScript", "InitScript", "script", then "脚本样例".
			if (needLocalCompile)
			{
				//原有实例为空，则新建实例
				ret = CodeCompiler.CreateCompiler(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true, true, null, null);
				CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
				if (CurCompilerInfo != null)
				{
					if (CurProjConfig?.ProjectPath.Contains("CommuScript") ?? false)
					{
						ret = ProtocolInitHelper.Compile(ProtocolInitCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
						if (ret != "")
						{
							MessageBox.Show(ret);
							var errorWin = this.Show<CompileResultViewer>();
							errorWin.SetResults(CurCompilerInfo.ResultInfo);
						}
						else
						{
							this.Hide<CompileResultViewer>();
							ProtocolInitEntity compiled = ProtocolInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
							Global.Instance.AllCommus.Foreach((commu) =>
							{
								if (commu.ProtocolScript == CurProjConfig?.Name)
								{
									//用新的通信协议实例代替原有实例
									commu.ProtocolInitEntity = compiled;
									commu.Protocol = compiled.ProtocolInitObject;
									commu.Init();
								}
							});
						}
					}
					else if (CurProjConfig?.ProjectPath.Contains("InitScript") ?? false)
					{
						ret = SystemInitHelper.Compile(SystemInitCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
						if (ret != "")
						{
							MessageBox.Show(ret);
							var errorWin = this.Show<CompileResultViewer>();
							errorWin.SetResults(CurCompilerInfo.ResultInfo);
						}
						else
						{
							this.Hide<CompileResultViewer>();
							SystemInitScriptEntity compiled = SystemInitCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
							compiled?.Load();
							compiled?.Init();
						}
					}
					else if (CurProjConfig?.ProjectPath.Contains("script") ?? false)
					{
						ret = AppScriptHelper.Compile(AppScriptCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
						if (ret != "")
						{
							MessageBox.Show(ret);
							var errorWin = this.Show<CompileResultViewer>();
							errorWin.SetResults(CurCompilerInfo.ResultInfo);
						}
						else
						{
							this.Hide<CompileResultViewer>();
							AppScriptEntity compiled = AppScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
							compiled?.Load();
							compiled?.Init();
						}
					}
					else if (CurProjConfig?.ProjectPath.Contains("脚本样例") ?? false)
					{
						ret = SamplesScriptHelper.Compile(SamplesScriptCollection.Instance, CurProjConfig?.Name, CurProjConfig?.ProjectPath);
						if (ret != "")
						{
							MessageBox.Show(ret);
							var errorWin = this.Show<CompileResultViewer>();
							errorWin.SetResults(CurCompilerInfo.ResultInfo);
						}
						else
						{
							this.Hide<CompileResultViewer>();
							SamplesScriptEntity compiled = SamplesScriptCollection.Instance[CurProjConfig?.ProjectPath, CurProjConfig?.Name];
							compiled?.Load();
							compiled?.Init();
						}
					}
				}
				// ret still holds CreateCompiler's result when no compiler info exists or no path
				// substring matched, so that result is reported here as well.
				if (ret != "")
				{
					MessageBox.Show(ret);
					var errorWin = this.Show<CompileResultViewer>();
					CurCompilerInfo = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
					errorWin.SetResults(CurCompilerInfo.ResultInfo);
				}
				else
					this.Hide<CompileResultViewer>();
			}
		}

		public async Task Stop(string name, string path)
		{
			//判断该脚本是否正在运行
			//如果正在运行，则强行终止执行
			if (AppScriptCollection.Instance[path, name] != null)
			{
				AppScriptEntity compiled = AppScriptCollection.Instance[path, name];
				if (compiled != null)
				{
					compiled?.Kill();

					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "";
					RunMode(false);
					//检查是否所有后台线程都已经退出
					CompilerInfo info = CodeCompiler.GetCompilerInfo(name, path, true);
					try
					{
						if (info != null)
							Detach(info);
					}
					catch { }
				}
			}
			else if(SamplesScriptCollection.Instance[path, name] != null)
			{
				SamplesScriptEntity compiled = SamplesScriptCollection.Instance[path, name];
				if (compiled != null)
				{
					compiled?.Kill();
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "";
					RunMode(false);
					//检查是否所有后台线程都已经退出
					CompilerInfo info = CodeCompiler.GetCompilerInfo(name, path, true);
					try
					{
						if (info != null)
							Detach(info);
					}
					catch { }
				}
			}
			else
			{
				// Any other project, including protocol and system-init ones, goes through
				// AbortMainMethod. The UI is reset only if no compiler thread is still running
				// afterwards.
				await CodeCompiler.AbortMainMethod(name, path, true);//强行终止主线程
				//检查是否所有后台线程都已经退出
				CompilerInfo info = CodeCompiler.GetCompilerInfo(name, path, true);
				try
				{
					if (info != null)
						Detach(info);
				}
				catch { }
				if (info == null || !info.IsThreadRunning)
				{
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "";
					RunMode(false);
				}
			}
		}

		public async Task Run(string name, string path)
		{
			// Run rewrites the project file, refreshes the active view, and clears indicator 8
			// across the whole text before dispatching.
			CurCompilerInfo = CodeCompiler.GetCompilerInfo(name, path, true);
			CreateCSProjFile(CurCompilerInfo);//创建项目文件
			dockPanel_ActiveContentChanged(null, null);
			//清除错误信息
			if (ActiveDocument != null)
				ActiveDocument.Scintilla.IndicatorClearRange(8, ActiveDocument.Scintilla.TextLength);
			//根据工程文件所属父文件夹判断编译方式
			//1：如果工程文件所属父文件夹为“系统初始化脚本”，那么进行系统初始化脚本的运行
			//2：如果工程文件所属父文件夹为“脚本开发”，那么进行通信协议的运行
			//3：如果工程文件所属父文件夹为“应用脚本”，那么进行应用脚本的运行
			if (SystemInitCollection.Instance[path, name] != null)
			{
				SystemInitScriptEntity compiled = SystemInitCollection.Instance[path, name];
				if (compiled == null)
				{
					MessageBox.Show("请先编译应用脚本，然后执行");
				}
				else
				{
					compiled?.Init();
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "[运行中]";
					SLogHelper.SLogCreate($"{name} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
					RunMode(true);
				}
			}
			else if (ProtocolInitCollection.Instance[path, name] != null)
			{
				ProtocolInitEntity compiled = ProtocolInitCollection.Instance[path, name];
				if (compiled == null)
				{
					MessageBox.Show("请先编译应用脚本，然后执行");
				}
				else
				{
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "[运行中]";
					SLogHelper.SLogCreate($"{name} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
					RunMode(true);
				}
			}
			else if (AppScriptCollection.Instance[path, name] != null)//编译应用脚本
			{
				AppScriptEntity compiled = AppScriptCollection.Instance[path, name];
				if (compiled == null)
				{
					MessageBox.Show("请先编译应用脚本，然后执行");
				}
				else
				{
					compiled?.RunMain();
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "[运行中]";
					SLogHelper.SLogCreate($"{name} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
					RunMode(true);
				}
			}
			else if (SamplesScriptCollection.Instance[path, name] != null)//编译应用脚本
			{
				SamplesScriptEntity compiled = SamplesScriptCollection.Instance[path, name];
				if (compiled == null)
				{
					MessageBox.Show("请先编译应用脚本，然后执行");
				}
				else
				{
					compiled?.RunMain();
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "[运行中]";
					SLogHelper.SLogCreate($"{name} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
					RunMode(true);
				}
			}
			else
			{

				CompilerInfo info = CodeCompiler.LookUpCompilerInfo(name, path);
				// For a project found in no collection, it is marked running only when
				// RunMainMethod returns an empty string and the compiler thread is alive.
				// Otherwise the UI is left unchanged.
				string ret = await CodeCompiler.RunMainMethod(name, path, true);
				info = CodeCompiler.GetCompilerInfo(name, path, true);
				if (info == null)
					return;
				if (ret == "" && info.IsThreadRunning)
				{
					ScriptFileSystemObjectInfo fileinfo = ScriptTreeView?.GetFileSystemObjFromPath(path);
					if (fileinfo != null && name != "")
						fileinfo.IsRunning = "[运行中]";
					SLogHelper.SLogCreate($"{name} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
					RunMode(true);
				}
			}
		}

		private async void Btn_Run_Click(object sender, RoutedEventArgs e)
		{
			// Run saves the project's open documents but does not compile. Run reports an error
			// when the script has not been compiled yet.
			if (CurProjConfig == null)
				return;

			//保存编译时打开的文件
			foreach (var doc in Documents)//遍历文件列表
			{
				if (!CurProjConfig.Files.Contains(doc.FilePath))
					continue;
				doc.Save();
			}

			await Run(CurProjConfig?.Name, CurProjConfig?.ProjectPath);
		}
		private async void Btn_Stop_Click(object sender, RoutedEventArgs e)
		{
			//判断该脚本是否正在运行
			//如果正在运行，则强行终止执行
			await Stop(CurProjConfig?.Name, CurProjConfig?.ProjectPath);
		}

		private void Btn_Sim_Click(object sender, RoutedEventArgs e)
		{
			// Attaches to the project's compiler info. Any exception is swallowed.
			try
			{
				//根据文件路径查找编译信息
				CompilerInfo info = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
				if (info == null)
				{
					MessageBox.Show("编译信息丢失，请确认文件正确性");
				}
				else
				{
					Attach(info);
				}
			}
			catch (Exception)
			{
			}
		}

		private void Btn_CloseCompileInfo(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 将类型及其泛型参数所需的命名空间加入using列表
		/// </summary>
		public static void AddUsings(List<string> usings, Type type)
		{
			// A nested type adds a static using for the name up to the first '+', so
			// "Ns.Outer+Inner" adds "static Ns.Outer". A generic type adds its namespace and then
			// handles each argument. Generic arguments recurse, nested arguments recurse into
			// their own nested types, and all others add their namespace. Entries are not
			// deduplicated.
			if (type.IsNested)
			{
				string fullName = type.FullName;
				if (fullName != null && fullName.Contains("+"))
				{
					usings.Add("static " + fullName.Substring(0, fullName.IndexOf("+")));
				}
			}
			if (type.IsGenericType)
			{
				usings.Add(type.Namespace);
				foreach (Type t in type.GenericTypeArguments)
				{
					if (t.IsGenericType)
						AddUsings(usings, t);
					else if (t.IsNested)
					{
						foreach (Type ct in t.GetNestedTypes())
						{
							AddUsings(usings, ct);
						}
					}
					else
						usings.Add(t.Namespace);
				}
			}
			else
				usings.Add(type.Namespace);
		}

		private void Scintilla_CharAdded(object sender, CharAddedEventArgs e)
		{
			Scintilla sci = sender as Scintilla;
			int pos = sci.CurrentPosition;
			// Autocomplete analysis runs for every typed character. Outdenting and bracket pairing
			// are skipped while commentProcess is set.
			var word = sci.WordStartPosition(pos, true);

			AutoCProcessUseAnalysis(sender, e);
			if (e.Char == '}')
			{
				var currentLine = sci.LineFromPosition(sci.CurrentPosition);
				// A '}' alone on its line is outdented by 4 from the line's current indent.
				if (sci.Lines[currentLine].Text.Trim() == "}")
				{
					if (!commentProcess)
						SetIndent(sci, currentLine, GetIndent(sci, currentLine) - 4);
				}
			}
			if (!commentProcess)
				InsertMatchedChars(sender, e);

		}

		private void ScintillaNet_InsertCheck(object sender, InsertCheckEventArgs e)
		{
			Scintilla sci = sender as Scintilla;
			// Nothing is adjusted while commentProcess is set.
			if (commentProcess)
				return;
			if ((e.Text.EndsWith("\r") || e.Text.EndsWith("\n")))
			{
				var startPos = sci.Lines[sci.LineFromPosition(sci.CurrentPosition)].Position;
				var endPos = e.Position;

				var curLineText = sci.GetTextRange(startPos, endPos - startPos);
				var nextLineText = sci.GetTextRange(startPos, sci.Lines[sci.LineFromPosition(sci.CurrentPosition) + 1].Position);

				// The new line inherits the current line's leading spaces and tabs. For "    if
				// (x) {" the inserted "\r\n" becomes "\r\n    \t". The extra tab is added when the
				// text before the caret ends in '{', unless the second range read from the start
				// of the current line contains "{}".
				var indent = Regex.Match(curLineText, @"^[ \t]*");
				// Adjust insertion text
				e.Text = e.Text + indent.Value;

				if (!nextLineText.Contains("{}"))
				{
					if (Regex.IsMatch(curLineText, "{\\s*$"))
					{
						// Indent the caret
						e.Text = e.Text + "\t";
					}
				}

			}
		}

		/// <summary>
		/// 编辑器更新UI事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Scintilla_UpdateUI(object sender, UpdateUIEventArgs e)
		{
			Scintilla sci = sender as Scintilla;
			// Has the caret changed position?
			var change = (UpdateChange)e.Change;
			// Only selection changes, such as caret moves, are handled.
			if ((change & UpdateChange.Selection) != 0)
			{
				int pos = sci.CurrentPosition;
				int currLine = sci.LineFromPosition(pos) + 1;
				int vis = sci.FirstVisibleLine;
				int offset = currLine - vis;
				DispSelecttedLine(currLine);
				//记录编辑器插入符号位置
				if (ActiveDocument != null)
					PositionRecordListAdd(ActiveDocument.FilePath, vis, offset);
			}
		}

	}
}
