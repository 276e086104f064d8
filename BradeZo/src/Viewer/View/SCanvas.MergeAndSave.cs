/*
 * Handles grouping and ungrouping of selected canvas items, saving the project and importing
 * points as lines or stations. Saving runs in stages. SaveProcess gathers every singleton
 * collection and network into one JObject. Save_Click writes that JSON to a chosen .rpj file,
 * resets the runtime data, and prepares the resource folders through CreateSaveDir. When
 * CombineResources is set, it also copies the project, resources, scripts and database files into
 * a ProjectTemp folder under the application directory and zips that folder into a .rpjx archive
 * next to the .rpj. CopyDirectoryFile and CopyFile do the recursive copying used at that stage.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Commu;
using BradeZo.Modules.Database;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.FrpClient;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Modules.Solar;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View.Controls;
using Line = BradeZo.Items.Line;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl
    {
        /// <summary>
        /// Replaces the current selection with the group's former members, so the ungrouped items
        /// stay selected after the group is gone.
        /// </summary>
        public void UnMergeItems(SGroupView group)
        {
            // The selection is cleared before group.Break() runs, so only the released children
            // end up selected, not whatever was selected before.
            ItemSelecttion.Clear();
            ItemSelecttion.AddRange(group.Break());
            // The group is removed only after its children have been taken out, so the members
            // live on as standalone items.
            group.DeleteSelf();

            // Redraws the selection rectangle so it surrounds the released items instead of the
            // deleted group.
            this.DrawSelecttionRectangle();
            SLogHelper.SLogCreate("打散了组合", SLogTypeEnum.Info, SLogSourceEnum.UI);
        }
        /// <summary>
        /// Wraps every selected drawing in a new SGroup, registers it globally, copies each
        /// member's template name into the group's alias list, and then empties the selection.
        /// </summary>
        public void MergeItems()
        {
            // Member names are listed in the log only for fewer than 32 selections. If Selections
            // is null, the lifted comparison is false, so the short message is logged instead.
            if (ItemSelecttion.Selections?.Count < 32)
                SLogHelper.SLogCreate($"组合了一些元素: {string.Join(",", ItemSelecttion.Selections.Select(x => (x as ISDrawing).ToString()))}", SLogTypeEnum.Info, SLogSourceEnum.UI);
            else
                SLogHelper.SLogCreate($"组合了一些元素: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
            // The group is built from the selection's drawing list, so it must be created before
            // the selection is cleared further down.
            var group = new SGroup(ItemSelecttion.ToDrawingList);
            Global.Instance.AddItems(group);
            (group.View as ISGroupView).Drawings?.Foreach(drawing =>
            {
                // Skips null entries in the group's drawing list.
                if (drawing is not null)
                {
                    if ((group.View as ISGroupView) is { } groupView)
                    {
                        // Only members that carry a template name update an alias. Members without
                        // one leave their alias entry as it is.
                        if (!string.IsNullOrEmpty(drawing.TempleteName))
                        {
                            // Alias entries are matched by name against the member's ID written as
                            // a string. If no entry matches, nothing is written.
                            var prop = groupView.ItemsAlias.Items.Where(x => x.Name == drawing.ID.ToString()).FirstOrDefault();
                            if (prop is not null)
                                prop.Value = drawing.TempleteName;
                        }
                    }
                }
            });
            // Clearing the selection and redrawing removes the selection frame from the members
            // that are now inside the group.
            ItemSelecttion.Clear();
            this.DrawSelecttionRectangle();
        }

        #region Methods
        /// <summary>
        /// Removes every character that is invalid in a file name or in a path, for example "Line
        /// A/B:1" becomes "Line AB1" on Windows. A null input returns null.
        /// </summary>
        internal static string PureString(string illegal)
        {
            if (illegal is null)
                return null;

            // Both invalid-character sets are joined into one string, which is escaped and placed
            // inside a single regex character class.
            string regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var r = new Regex(String.Format("[{0}]", Regex.Escape(regexSearch)));
            // Matching characters are deleted rather than replaced, so the result can be shorter
            // than the input and can be empty.
            illegal = r.Replace(illegal, "");

            return illegal;
        }

        /// <summary>
        /// Derives the resource folder from the project file's directory and the cleaned project
        /// name, then points ProjDir at it. For example, "D:\proj\plant.rpj" with "plant" gives
        /// "D:\proj\plant" with Images, Text and Logs inside.
        /// </summary>
        public static void CreateSaveDir(string path, string projName)
        {
            // A path with no directory part, such as a bare file name, gives an empty or null
            // result. In that case ProjResDir and ProjDir are left unchanged.
            if (Path.GetDirectoryName(path) is { Length: > 0 } degirectory)
            {
                ProjResDir = degirectory + "\\" + PureString(projName);
                // The subfolders are created only when the root folder is missing. If the root
                // already exists, no missing subfolder is added here.
                if (!Directory.Exists(ProjResDir))
                {
                    Directory.CreateDirectory(ProjResDir);
                    Directory.CreateDirectory(ProjResDir + $"\\Images");
                    Directory.CreateDirectory(ProjResDir + $"\\Text");
                    Directory.CreateDirectory(ProjResDir + $"\\Logs");
                }
                // ProjDir is updated even when the folders already existed, so later code always
                // sees the paths for the project just saved.
                ProjDir.Root = ProjResDir;
                ProjDir.Images = ProjResDir + "\\Images";
                ProjDir.Text = ProjResDir + "\\Text";
                ProjDir.Logs = ProjResDir + "\\Logs";
            }
        }

        /// <summary>
        /// Builds the full project document in memory, with one property per collection plus the
        /// network, layer and item arrays. It returns null when there is nothing to save.
        /// </summary>
        public JObject SaveProcess()
        {
            // Both counts must be zero to skip saving. A null Items or a null warehouse list makes
            // its comparison false, and serialization then continues.
            if (Global.Instance.CurrentNetwork.Items?.Count == 0 && Global.Instance.WareHouseNetworks?.Sum(x => x.Items.Count) == 0)
                return null;
            JObject jo = new JObject();
            JArray jarr = new JArray();
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, "保存文件".Map(), "系统".Map(), "保存文件建立中".Map());
            // Makes sure the shared ProjectTemp folder exists, since Save_Click later stages
            // combined resources beneath it.
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp"))
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp");
            // Each collection is stored under a fixed property name. A loader reading this file
            // must use the same keys.
            jo.Add(new JProperty("Global", Global.Instance.Serialize()));
            jo.Add(new JProperty("SystemInitCollection", SystemInitCollection.Instance.Serialize()));
            jo.Add(new JProperty("ProtocolInitCollection", ProtocolInitCollection.Instance.Serialize()));
            jo.Add(new JProperty("AppScriptCollection", AppScriptCollection.Instance.Serialize()));
            // The current network's ID and GUID and the current layer's name are recorded so the
            // active network and layer can be restored when the file is opened.
            jo.Add(new JProperty("Current_NetID", Global.Instance.CurrentNetwork.ID));
            jo.Add(new JProperty("Current_NetGUID", Global.Instance.CurrentNetwork.GUID));
            jo.Add(new JProperty("Current_Layer", Global.Instance.CurrentLayer.Name));
            jo.Add(new JProperty("TrackTypes", TrackTypes.Instance.Serialize()));
            jo.Add(new JProperty("RailTypes", RailTypes.Instance.Serialize()));
            jo.Add(new JProperty("SubCategoryCollection", SubCategoryCollection.Instance.Serialize()));
            jo.Add(new JProperty("CargoInfoCollection", CargoInfoCollection.Instance.Serialize()));
            jo.Add(new JProperty("LowCodes", Global.Instance.LowCodes.Serialize()));
            jo.Add(new JProperty("AgvTypes", Global.Instance.AgvTypes.Serialize()));
            jo.Add(new JProperty("StationTypes", Global.Instance.StationTypes.Serialize()));
            jo.Add(new JProperty("RuleEntitys", Global.Instance.RuleEntitys.Serialize()));
            jo.Add(new JProperty("CommuEntitys", Global.Instance.CommuEntitys.Serialize()));
            jo.Add(new JProperty("ScreenWarningCollection", ScreenWarningCollection.Instance.Serialize()));
            jo.Add(new JProperty("DotInfoCollection", DotInfoCollection.Instance.Serialize()));
            jo.Add(new JProperty("ElevatorConfigCollection", ElevatorConfigCollection.Instance.Serialize()));

            jo.Add(new JProperty("ArrayInfos", Global.Instance.ArrayInfos.Serialize()));
            jo.Add(new JProperty("FrpcConfigs", frpc.Instance.Serialize()));

            // "Networks" stores each network's SerializeNet output. The items themselves are
            // serialized separately under "ItemsInNet" further down.
            Global.Instance.NetworkForeach(network =>
            {
                var nb = network.SerializeNet();
                jarr.Add(nb);
            });
            jo.Add(new JProperty("Networks", jarr));
            // jarr is replaced with a new array before each section, because each earlier array
            // has already been attached to jo.
            jarr = new JArray();
            foreach (var network in Global.Instance.WareHouseNetworks)
            {
                var nb = network.SerializeNet();
                jarr.Add(nb);
            }
            jo.Add(new JProperty("WareHouseNetworks", jarr));
            jarr = new JArray();
            // Every layer is written to its own "Layers" array, which is separate from the
            // networks that use it.
            Global.Instance.LayersForeach(layer =>
            {
                var layerJson = layer.Serialize();
                jarr.Add(layerJson);
            });
            jo.Add(new JProperty("Layers", jarr));
            jarr = new JArray();
            // The same networks are walked a second time, this time with Serialize, to store their
            // contained items.
            Global.Instance.NetworkForeach(network =>
            {
                JObject networkJson = network.Serialize();
                jarr.Add(networkJson);
            });
            jo.Add(new JProperty("ItemsInNet", jarr));
            jarr = new JArray();
            // Warehouse networks get the same two-part treatment: structure in
            // "WareHouseNetworks", items in "ItemsInWareHouseNet".
            foreach (var network in Global.Instance.WareHouseNetworks)
            {
                var nb = network.Serialize();
                jarr.Add(nb);
            }
            jo.Add(new JProperty("ItemsInWareHouseNet", jarr));

            jo.Add(new JProperty("TempleteCollection", TempleteCollection.Instance.Serialize()));

            //config
            jarr = new JArray();
            // Each config object serializes itself into the "ConfigObjs" array, which is the last
            // property added before returning.
            Global.Instance.ConfigObjs.Foreach(obj =>
            {
                jarr.Add(obj.Serialize());
            });
            jo.Add(new JProperty("ConfigObjs", jarr));
            return jo;
        }

        /// <summary>
        /// Recursively mirrors sourcePath into targetPath, creating target folders as needed and
        /// overwriting files of the same name through CopyFile.
        /// </summary>
        public static void CopyDirectoryFile(string sourcePath, string targetPath, bool copyBigFileflag = true)
        {
            //如果不存在源目录文件夹，则创建文件夹
            if (!Directory.Exists(sourcePath))
            {
                // When the source folder is missing, it is created and nothing is copied, and the
                // target is not created.
                Directory.CreateDirectory(sourcePath);
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(sourcePath);
                // Files and subfolders are listed together, then told apart by type inside the
                // loop.
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录

                // The target is created before the loop so that files at the top level have
                // somewhere to go.
                if (!Directory.Exists(targetPath))
                    Directory.CreateDirectory(targetPath);

                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否为文件夹
                    {
                        // Folders named ".git" are skipped at every depth, because the check runs
                        // inside each recursive call.
                        if (i.Name == ".git")
                        {
                            continue;
                        }
                        if (!Directory.Exists(targetPath + "\\" + i.Name))
                            Directory.CreateDirectory(targetPath + "\\" + i.Name);
                        // Recursion uses the child's full source path and the matching target
                        // subpath, which keeps the relative layout the same.
                        CopyDirectoryFile(i.FullName, targetPath + "\\" + i.Name); //递归调用复制子文件夹
                    }
                    else
                    {
                        CopyFile(i.FullName, targetPath + "\\" + i.Name);
                    }
                }
            }

        }

        /// <summary>
        /// Copies a file in 1 MiB chunks into a newly created or truncated destination. If that
        /// throws, it falls back to the retrying File.Copy path below.
        /// </summary>
        public static void CopyFile(string originalPath, string destPath)
        {
            try
            {
                using (FileStream fsOriginal = new FileStream(originalPath, FileMode.Open))
                {
                    using (FileStream fsNewFile = new FileStream(destPath, FileMode.Create))
                    {
                        // 1048576 bytes is 1024 × 1024, so each read moves at most one mebibyte.
                        byte[] bytes = new byte[1048576];
                        while (true)
                        {
                            // The read count is written before the end check, so a short final
                            // chunk is still written. An empty source reads 0 bytes, writes
                            // nothing, and stops.
                            int isFinish = fsOriginal.Read(bytes, 0, bytes.Length);
                            fsNewFile.Write(bytes, 0, isFinish);

                            // A read that fills less than the buffer ends the loop. A file of
                            // exactly 2 MiB takes two full reads and then a third read of 0 bytes.
                            if (isFinish < bytes.Length)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Fallback when the streamed copy throws: it retries File.Copy with overwrite up
                // to 10 times, 100 ms apart, blocking the caller. After the tenth failure the last
                // error is thrown to the caller.
                Task.Run(async () =>
                {
                    // Counts failed attempts. The tenth failure rethrows instead of waiting again.
                    int testCnt = 0;
                    while (true)
                    {
                        try
                        {
                            File.Copy(originalPath, destPath, true);
                        }
                        catch (Exception ex)
                        {
                            testCnt++;
                            if (testCnt < 10)
                            {
                                await Task.Delay(100);
                                continue;
                            }
                            throw;
                        }
                        break;
                    }
                }).Wait();
            }
        }
        #endregion

        /// <summary>
        /// Saves the project. It serializes first, lets the user pick the .rpj path, writes the
        /// JSON, resets runtime state, prepares the resource folders, and then, when
        /// CombineResources is set, builds the .rpjx archive.
        /// </summary>
        public void Save_Click(object sender, RoutedEventArgs e)
        {
            // Serialization happens before the dialog opens, so an empty project returns without
            // ever showing the dialog.
            var jo = SaveProcess();
            if (jo is null)
                return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "文件保存路径".Map();
            sfd.Filter = "(*.rpj)|*.rpj";
            // The dialog starts at the current project path only when that file exists on disk.
            if (File.Exists(Global.Instance.CurrentProjectPath))
                sfd.FileName = Global.Instance.CurrentProjectPath as string;
            sfd.AddExtension = true;
            string tempPath = "";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {

                    // Every step inside this try shares a single catch. A failure anywhere shows a
                    // save-failed warning, and CurrentProjectPath is then not updated.
                    string json = jo.ToString(Newtonsoft.Json.Formatting.Indented);
                    string _file = sfd.FileName;
                    FileHistory.Instance.Add(_file);
                    ProjPath = _file;
                    // The .rpj is written before any staging or copying, so it stays on disk even
                    // if a later resource step fails.
                    File.WriteAllText(sfd.FileName, json);
                    tempPath = sfd.FileName;
                    // The project name comes from the chosen file name without its extension. All
                    // ProjectTemp, DataBase, AppTask and LikeRedis paths below are built from it.
                    DataModel.model.ProjectName = Path.GetFileNameWithoutExtension(_file);
                    SLogHelper.SLogCreate($"保存项目文件至:{_file}", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    if (Global.Instance.CombineResources)
                    {
                        // Any earlier staging folder for this project is deleted and created
                        // again, so the archive holds only what this save copies in.
                        if (Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName))
                            Directory.Delete(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName, true);
                        Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName);
                    }
                    // Runtime data is reset and the ROM instance is disposed and replaced right
                    // after the file is written.
                    Global.Instance.InitAllData();
                    ROM.Current.Dispose();
                    ROM.Current = new ROM();
                    DWarningHelper.WarningFactory(WarningTypeEnum.Info, "保存文件成功".Map(), "系统".Map(), "保存文件成功".Map());
                    // The resource folders next to the saved file are created or reused before the
                    // staging step reads Images and Text from them.
                    CreateSaveDir(_file, DataModel.model.ProjectName);
                    if (Global.Instance.CombineResources)
                    {
                        // The project file is copied into the staging folder under the project
                        // name, so the archive contains it as "<name>.rpj".
                        CopyFile(tempPath, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\" + DataModel.model.ProjectName + ".rpj");

                        if (Path.GetDirectoryName(_file) is { Length: > 0 } careDirectory)
                        {
                            // The resource path is rebuilt the same way as in CreateSaveDir, so
                            // Images and Text are read from the folders that call prepared.
                            ProjResDir = careDirectory + "\\" + PureString(DataModel.model.ProjectName);
                            CopyDirectoryFile(ProjResDir + $"\\Images", Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\Images", true);
                            CopyDirectoryFile(ProjResDir + $"\\Text", Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\Text", true);
                        }
                        // Each script, cache and task subfolder is created in staging even when
                        // nothing is copied into it, so the archive always contains them.
                        if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppScript"))
                            Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppScript");
                        if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\InitScript"))
                            Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\InitScript");
                        if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\CommuScript"))
                            Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\CommuScript");
                        if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\LikeRedis"))
                            Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\LikeRedis");
                        if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppTask"))
                            Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppTask");
                        // Each script entity's folder is copied under a subfolder named after its
                        // ProjName, grouped by kind: AppScript, CommuScript or InitScript.
                        AppScriptCollection.Instance.Entitys.Foreach(script =>
                        {
                            CopyDirectoryFile(script.Path, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppScript\\" + script.ProjName);
                        });
                        ProtocolInitCollection.Instance.Entitys.Foreach(script =>
                        {
                            CopyDirectoryFile(script.Path, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\CommuScript\\" + script.ProjName);
                        });
                        SystemInitCollection.Instance.Entitys.Foreach(script =>
                        {
                            CopyDirectoryFile(script.Path, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\InitScript\\" + script.ProjName);
                        });
                        // The database folder named after the project, under the application's
                        // DataBase folder, is copied into staging. If it is missing,
                        // CopyDirectoryFile creates it empty and copies nothing.
                        CopyDirectoryFile(Associate.GetApplicationDirectory() + "\\DataBase\\" + DataModel.model.ProjectName, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\DataBase\\" + DataModel.model.ProjectName);
                        // Only LikeRedis files whose name without extension starts with
                        // "<project>_lredis" are taken. Files from nested folders are copied flat
                        // into one staging folder.
                        foreach (var file in Directory.GetFiles(Associate.GetApplicationDirectory() + "\\LikeRedis", "*.*", SearchOption.AllDirectories))
                        {
                            var fileStem = Path.GetFileNameWithoutExtension(file);
                            var fileName = Path.GetFileName(file);
                            if (fileStem.StartsWith(DataModel.model.ProjectName + "_lredis"))
                                File.Copy(file, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\LikeRedis\\" + fileName, true);
                        }
                        // The archive is placed next to the chosen .rpj file and named after the
                        // project with the .rpjx extension.
                        string projectDir = Path.GetDirectoryName(sfd.FileName);
                        string archivePath = projectDir + "\\" + $"{DataModel.model.ProjectName}.rpjx";
                        // An existing archive is deleted first, because
                        // ZipFile.CreateFromDirectory throws when the destination file already
                        // exists.
                        if (File.Exists(archivePath))
                            File.Delete(archivePath);

                        // 复制AppTask工程文件夹到缓存路径
                        var payloadPath = Associate.GetApplicationDirectory() + "\\AppTask\\" + DataModel.model.ProjectName;
                        // The AppTask project folder is staged only when it exists.
                        if (Directory.Exists(payloadPath))
                            CopyDirectoryFile(payloadPath, Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName + "\\AppTask\\");

                        // Zips the whole staging folder, so every file copied above ends up in the
                        // .rpjx.
                        ZipFile.CreateFromDirectory(Associate.GetApplicationDirectory() + "\\ProjectTemp\\" + DataModel.model.ProjectName, archivePath);
                    }
                    // The configuration is saved and the current project path updated only after
                    // all earlier steps succeed.
                    ConfigModel.Instance.Save();
                    Global.Instance.CurrentProjectPath = sfd.FileName;
                }
                catch
                {
                    DWarningHelper.WarningFactory(WarningTypeEnum.Info, "保存文件失败".Map(), "系统".Map(), "保存文件失败".Map());
                }
            }
        }

        /// <summary>
        /// Opens the import dialog and turns each selected entry into a line or a station on the
        /// current layer and network, converting coordinates through the chosen dot info when there
        /// is one.
        /// </summary>
        public void OpenJson_Click()
        {
            ImportPathOrStationViewer importPathOrStationViewer = new ImportPathOrStationViewer();
            importPathOrStationViewer.ShowDialog();
            // The dot info chosen in the dialog applies to every imported entry. When none is
            // chosen, coordinates are used as they are.
            var selectedDotInfo = importPathOrStationViewer.SelecttedDot;
            if (importPathOrStationViewer.Selections?.Count > 0)
                foreach (var switch_Item in importPathOrStationViewer.Selections)
                {
                    // An entry with a nonzero second point becomes a line from (X,Y) to (X2,Y2).
                    // Only an entry whose second point is exactly (0,0) becomes a station.
                    if (switch_Item.X2 != 0 || switch_Item.Y2 != 0)
                    {
                        Point _p1 = new Point(switch_Item.X, switch_Item.Y);
                        Point _p2 = new Point(switch_Item.X2, switch_Item.Y2);
                        var line = new Line();
                        if (selectedDotInfo is not null)
                        {
                            line.DotInfoName = selectedDotInfo.Name;
                            line.Dot = selectedDotInfo;
                        }
                        // Conversion uses the dot info just assigned to the line, so both
                        // endpoints map through the same coordinate system.
                        if (line.Dot is not null)
                        {
                            _p1 = DotInfoHelper.ConvertFromDotCoordinate(line.Dot, _p1.ToPixelPoint());
                            _p2 = DotInfoHelper.ConvertFromDotCoordinate(line.Dot, _p2.ToPixelPoint());
                        }
                        (line.View as LineView).P1 = _p1;
                        (line.View as LineView).P2 = _p2;
                        // Bounds are recalculated after both endpoints are set, before the line is
                        // added to the canvas.
                        line.View.CalcBound();
                        Global.Instance.AddItems(line, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                    }
                    else
                    {
                        // The station's point is taken as its center. The code below offsets it by
                        // half the view size to get the top-left position.
                        var _p = new Point(switch_Item.X, switch_Item.Y);
                        var station = new Station();
                        if (selectedDotInfo is not null)
                        {
                            station.DotInfoName = selectedDotInfo.Name;
                            station.Dot = selectedDotInfo;
                        }
                        // For a view of size 20×10 at the converted point (100,50), the position
                        // becomes (90,45), which centers the station on the point.
                        var view = station.View as StationView;
                        if (station.Dot is not null)
                            _p = DotInfoHelper.ConvertFromDotCoordinate(station.Dot, _p.ToPixelPoint());
                        (station.View as StationView).Position = _p + new Vector(-view.Size.Width / 2, -view.Size.Height / 2);
                        view.CalcBound();
                        Global.Instance.AddItems(station, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                    }
                }
        }
    }
}
