using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Commu;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The script projects the map depends on: the application scripts (folder "script") and the
    /// initialisation scripts (folder "InitScript") registered with the map, which are saved with
    /// it and started when it loads. Adding one compiles and starts it, removing one stops it.
    /// The protocol scripts have their own view, ProtocolConfigViewer.
    /// </summary>
    public partial class DependConfigViewer : UserControl
    {
        public DependConfigViewer()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            List<InitDirInfo> projects = new List<InitDirInfo>();
            // Each immediate subfolder of either root counts as one project. A root that does not
            // exist is skipped, not created.
            foreach (var root in new[] { "script", "InitScript" })
            {
                string dir = Associate.GetApplicationDirectory() + "\\" + root;
                if (!Directory.Exists(dir))
                    continue;
                foreach (var path in Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly))
                    projects.Add(new InitDirInfo { Path = path, ProjName = Path.GetFileName(path) });
            }
            LV_Projects.ItemsSource = projects;
            RefreshSelectted();
        }

        private void RefreshSelectted()
        {
            LV_Selectted.ItemsSource = AppScriptCollection.Instance.Entitys.Cast<object>()
                .Concat(SystemInitCollection.Instance.Entitys.Cast<object>()).ToList();
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // Rights are checked before anything is compiled, so a refused user leaves both
            // collections untouched.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Create, true))
                return;
            if (!(LV_Projects.SelectedItem is InitDirInfo info))
                return;
            // The kind is taken from the name of the parent folder. A project only counts as an
            // initialisation script when it sits directly under "InitScript".
            bool init = Path.GetFileName(Path.GetDirectoryName(info.Path)) == "InitScript";
            string error = init ? SystemInitHelper.Compile(SystemInitCollection.Instance, info.ProjName, info.Path)
                : AppScriptHelper.Compile(AppScriptCollection.Instance, info.ProjName, info.Path);
            // Compile returns "" on success. Any other text is shown to the user, and nothing is
            // loaded or started.
            if (error != "")
            {
                MessageBox.Show(error);
            }
            else if (init)
            {
                // The entity is looked up by path and project name. If it is not found, the null
                // checks skip loading it.
                var entity = SystemInitCollection.Instance[info.Path, info.ProjName];
                entity?.Load();
                entity?.Init();
            }
            else
            {
                var entity = AppScriptCollection.Instance[info.Path, info.ProjName];
                entity?.Load();
                entity?.Init();
                // Only application scripts get RunMain. Initialisation scripts are loaded and
                // initialised but not run.
                entity?.RunMain();
            }
            RefreshSelectted();
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Delete, true))
                return;
            // The selected list mixes both collections, so the item's type decides which kind of
            // entity is disposed.
            if (LV_Selectted.SelectedItem is AppScriptEntity app)
                app.Dispose();
            else if (LV_Selectted.SelectedItem is SystemInitScriptEntity init)
                init.Dispose();
            RefreshSelectted();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }
    }
}
