/*
 * Edits a project's configuration in an undocked window. Init must run after ProjectConfig is set:
 * it seeds default assembly references when none exist and shows the name, compile filter and
 * reference list. The references button opens an import window preloaded with the current
 * references. Verify writes the fields back, may rename the project folder, saves and closes.
 */
using BradeZo.Model;
using BradeZo.Viewer.View;
using BradeZo.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Modules.ScriptEditor
{
	/// <summary>
	/// EditorProjectConfig.xaml 的交互逻辑
	/// </summary>
	public partial class EditorProjectConfig : DockUserControl
	{
		public EditorProjectConfig()
		{
			InitializeComponent();

			// Runs the base setup as a non-docked window of size 500 by 600, with a mapped title
			// and MainGrid and controlBar as its parts.
			Init(ModeEnum.NotDock, false, 500, 600, CoreHelper.Map("项目配置"), "&#xe753;", MainGrid, controlBar);
		}

		private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 根据项目配置，显示引用的组件、项目名称和编译过滤
		/// </summary>
		public void Init()
		{
			// An empty reference list is filled with the default assemblies, so a new project
			// starts with them.
			if(ProjectConfig.Collections.Count == 0)
			{
				AssemblyReferenceCollection ac = CompilerAsset.GetDefaultAssembliesInfo();
				ac.CopyTo(ProjectConfig.Collections);
			}

			// The binding is one-way, so the list view follows the collection but does not write
			// back to it.
			LV_UsedLib.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReferenceAssCollection") { Source = ProjectConfig.Collections, Mode = BindingMode.OneWay });


			TB_Name.Text = ProjectConfig.Name;
			TB_FilesFilter.Text = ProjectConfig.CompileFilter;
		}

		/// <summary>
		/// 项目配置
		/// </summary>
		public ProjectConfigClass ProjectConfig { get; set; }

		#region 按钮单击事件

		
		private void Btn_ConfigAssemblies_Click(object sender, RoutedEventArgs e)
		{

			ReferenceImportFrm win = DataModel.mainWin.ShowWindow<ReferenceImportFrm>() as ReferenceImportFrm;

			ReferenceImport ri = win.ReferenceImport as ReferenceImport;

			if (ProjectConfig.Collections.Count == 0)
			{
				AssemblyReferenceCollection ac = CompilerAsset.GetDefaultAssembliesInfo();				
				ac.CopyTo(ProjectConfig.Collections);
			}

			// The import window starts from the project's current references, which are first
			// filled with the defaults if the list is empty.
			ProjectConfig.Collections.CopyTo(ri.AssemblyReferenceCollection_Use);

			//当组件引用窗体关闭的时候，如果是取消，那么将拒绝接受改变

			win.DockItemCloseEvent += (a, d) =>
			{
				if (win.CloseType == CloseTypeEnum.Cancel)
				{
					ReferenceImport ri = win.ReferenceImport as ReferenceImport;
					ri.AssemblyReferenceCollection_Use.CopyTo(ProjectConfig.Collections);
				}
			};
		}

		private void Btn_Verify_Click(object sender, RoutedEventArgs e)
		{
			//应用名称。
			//如果修改应用名称，那么必须对应用的相应目录重命名
			//旧名称
			string oName = ProjectConfig.Name;

			//应用新名称
			ProjectConfig.Name = TB_Name.Text;
			//编译过滤
			ProjectConfig.CompileFilter = TB_FilesFilter.Text;

			if (oName != TB_Name.Text)
			{

				// The folder is renamed only when the old folder exists and no folder with the new
				// name sits beside it, for example C:\p\Old becoming C:\p\New. Otherwise
				// ProjectPath keeps pointing at the old folder.
				if (System.IO.Directory.Exists(ProjectConfig.ProjectPath))
				{
					DirectoryInfo dirInfo = new DirectoryInfo(ProjectConfig.ProjectPath);

					string nDir = System.IO.Path.Combine(dirInfo.Parent.FullName, ProjectConfig.Name);

					//重命名项目文件夹
					if (!Directory.Exists(nDir))
						ProjectConfig.ProjectPath = CompilerAsset.RenameTo(ProjectConfig.ProjectPath, ProjectConfig.Name);

				}
			}			

			//保存项目文件
			ProjectConfig.Save();

			// The window closes with Yes only after the config, including any renamed path, has
			// been saved.
			Close(CloseTypeEnum.Yes);
		}

		private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancel closes without writing the name or filter to ProjectConfig.
			Close(CloseTypeEnum.Cancel);
		}


		#endregion

		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			MouseLeftButtonDownProcess(sender, e);
		}
	}
}
