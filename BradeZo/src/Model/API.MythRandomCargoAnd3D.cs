/*
 * Gathers helpers for the scripting and warehouse layer on the static partial API class. They
 * scaffold a script page project, open viewer windows, bulk-create cargo and container
 * definitions, and randomly fill, clear or pick cargo areas. They also build and schedule 3D mesh
 * transforms, join touching drawn paths into polygon views, record task counts, start task
 * polling, estimate route ratios and read CSV rows. Shared state lives in singletons such as
 * CargoInfoCollection, Task2Infos and an owner's MeshMatrix and Transforms lists. Transforms
 * follow a fixed order: build with _3DTransFactory and the chained setters, then queue them with
 * _3DSetTransform, then poll CheckTransformsDone.
 */
using Newtonsoft.Json;

using BradeZo.PublicAPI.WebHttp;

using Swashbuckle.AspNetCore.Filters;
using Microsoft.OpenApi.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;

using static BradeZo.Model.API;
using BradeZo.Dispatch;
using BradeZo.Items;
using System.Data.Common;
using System.Windows.Media.Media3D;
using System.Windows.Documents;
using BradeZo.Modules.UserDefineWindow;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using System.Reflection.PortableExecutable;
using BradeZo.Windows;
using BradeZo.Modules.Database;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Where CreateMythProject takes its page template from: the project's own pages or the
        /// samples.
        /// </summary>
        public enum MythFromEnum
        {
            /// <summary>
            /// Reads files under the base folder held in path, and the returned page address starts
            /// with \PagesDictionary\.
            /// </summary>
            Normal,
            /// <summary>
            /// Reads files under sysPath, and the returned page address starts with \Samples\.
            /// </summary>
            Samples
        }

        /// <summary>
        /// 创建脚本工程
        /// </summary>
        /// <param name="_projectName"></param>
        /// <returns>返回工程的页面地址</returns>
        public static string CreateMythProject(MythFromEnum from, string _projectName)
        {
            string ret = "";

            // Any exception is swallowed, so callers get whatever ret held when it was thrown:
            // empty if it failed before the return address was set.
            try
            {
                string basePath = "";

                if (from == MythFromEnum.Normal) basePath = path;
                else if (from == MythFromEnum.Samples) basePath = sysPath;

                string projectName = _projectName;
                string directoryName = Path.GetFileNameWithoutExtension(projectName);
                // The folder and script are created only when the folder is missing, so an
                // existing project keeps its script untouched while the return address and page
                // refresh still happen.
                if (!Directory.Exists($@"{basePath}\{directoryName}"))
                {
                    Directory.CreateDirectory($@"{basePath}\{directoryName}");

                    if (!projectName.EndsWith(".js")) projectName += ".js";
                    var fileName = directoryName + @"\" + projectName;

                    // Each backslash in the relative script path adds one folder level, so imports
                    // need one extra "../" per level. For "Demo", fileName is "Demo\Demo.js",
                    // count is 1 and addSymbols is "../".
                    int count = fileName.Where(x => x == '\\').Count();
                    string addSymbols = "";
                    for (int i = 0; i < count; i++)
                    {
                        addSymbols += "../";
                    }

                    string origin = @"/***
import '../JavaScript/bootstrap.bundle.min.js';
import '../JavaScript/bootstrap-select/bootstrap-select.min.js';
import '../Resources/Css/bootstrap_table/bootstrap-table.min.js';
import '../JavaScript/clone/clone.js';
import '../JavaScript/chartjs/chartjs.js';
import '../JavaScript/chartjs/chartjs-adapter-date-fns.bundle.min.js';
import '../JavaScript/chartjs/chartjs-plugin-zoom.min.js';
import '../JavaScript/chartjs/hammer.min.js';
import '../JavaScript/Leaf.js';
import '../JavaScript/ElementQueries.js';
import '../JavaScript/DefaultTheme.js';
import '../JavaScript/datetimepicker/moment-with-locales.min.js';
import '../JavaScript/datetimepicker/bootstrap-datetimepicker.min.js';
import '../JavaScript/dayjs.min.js';
import '../JavaScript/relativeTime.js';
import '../JavaScript/duration.js';
import '../JavaScript/fileinput/fileinput.js';
import '../JavaScript/fileinput/zh.js';
import '../Resources/Plugins/dtree/layui/layui.all.js';

import '../Resources/IconFont/website/iconfont_if10.css';
import '../Resources/Css/bootstrap2.css';
import '../Resources/Css/bootstrap-select.min.css';
import '../Resources/Css/commonPage.css';
import '../Resources/Css/bootstrap_table/bootstrap-table.min.css';
import '../Resources/Css/bootstrap_table/bootstrap-table-jumpto.css';
import '../Resources/Css/bootstrap-datetimepicker.min.css';
import '../Resources/Plugins/fileinput/fileinput.css';
import '../Resources/Plugins/dtree/layui/css/layui.css';
***/";
                    // Only lines containing "import" survive, so the template's opening and
                    // closing marker lines and blank lines are dropped here and re-added around
                    // the rewritten imports below.
                    var origins = origin.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                    List<string> news = new List<string>();
                    foreach (var item in origins)
                    {
                        if (item.Contains("import"))
                        {
                            // The offset skips the space and the quote, so the prefix lands right
                            // before the existing "../". "import '../JavaScript/Leaf.js';" becomes
                            // "import '../../JavaScript/Leaf.js';" when addSymbols is "../".
                            int indexOf = item.IndexOf(" '../") + 2;
                            string neww = item.Insert(indexOf, addSymbols);
                            news.Add(neww);
                        }
                    }
                    string comment = "//" + projectName + "\r\n/***\r\n" + string.Join("\r\n", news) + "\r\n***/\r\n\r\n";

                    File.WriteAllText($@"{basePath}\{fileName}", comment);
                }

                // Built from the name exactly as passed in, not the .js-suffixed one, giving for
                // "Demo" the address \PagesDictionary\Demo\Demo.html.
                if (from== MythFromEnum.Normal) ret = @"\PagesDictionary\" + _projectName + @"\" + _projectName + @".html";
                else if (from == MythFromEnum.Samples) ret = @"\Samples\" + _projectName + @"\" + _projectName + @".html";

                // Runs on every successful call, whether or not a project was just created, so the
                // HTTP server sees new pages.
                HttpServer.Instance.RefreshPages();
            }
            catch
            {

            }

            return ret;
        }

        public static void ShowMythWindow(string path,bool allowDuplicate=false)
        {
            // Window lookup and creation run on the UI thread, as WPF windows require.
            ThreadInvoker.Instance.RunByUiThread(new Action(() =>
            {
                // Windows are matched by ProjectName, so one page path maps to at most one window
                // unless allowDuplicate is set.
                var browser = UserDefineWindowViewers.Where(x => x.ProjectName == path).FirstOrDefault();
                if (browser == null||allowDuplicate)
                {
                    UserDefineWindowViewer viewer = new UserDefineWindowViewer();
                    viewer.ProjectName = path;
                    UserDefineWindowViewers.Add(viewer);
                    viewer.Show();
                }
                else
                {
                    // Setting Topmost on and straight off brings the open window to the front
                    // without leaving it pinned above other windows.
                    browser.Topmost = true;
                    browser.Topmost = false;
                }
            }));
        }

        public static void Shutdown(this IAPICommu commu)
        {
            commu.Shutdown();
        }

        public static void RandomGenerateCargoInfo(int cnt)
        {
            // Every definition gets the same CargoSize(1, 1, 0.1) and a name ending in its index.
            // The factory's return value is not kept, so any lasting effect comes from the factory
            // itself. cnt of zero or less creates nothing.
            for (int i = 0; i < cnt; i++)
            {
                var item = CargoInfoFactory("货物_" + i.ToString(), new CargoSize(1, 1, 0.1));
            }
        }

        public static void RandomGenerateContainerInfo(int eachCnt,bool withPallet,bool withCargoBox, bool withCargoCar)
        {
            // Each pass creates one definition per enabled kind, so eachCnt 2 with all three flags
            // set makes six, named with indexes 0 and 1.
            for (int i = 0; i < eachCnt; i++)
            {
                if (withPallet)
                {
                    var item = ContainerInfoFactory("托盘_" + i.ToString(), ContainerInfo.DefaultTypeEnum.Pallet);
                }

                if (withCargoBox)
                {
                    var item = ContainerInfoFactory("料箱_" + i.ToString(), ContainerInfo.DefaultTypeEnum.CargoBox);
                }

                if (withCargoCar)
                {
                    var item = ContainerInfoFactory("料车_" + i.ToString(), ContainerInfo.DefaultTypeEnum.CargoCar);
                }
            }
        }

        public static void RandomGenerateCargo(this IList<Items.ICargoArea> cargoAreas, double percent,bool withPallet,bool withCargoBox,bool withCargoCar)
        {
            int all = cargoAreas.Count;
            // The target may be fractional: 10 areas at 0.35 give 3.5, and filling stops once at
            // least 4 areas hold something.
            double needFullCount = all * percent;
            bool finished = false;
            // The outer loop re-counts empty areas after each batch, because random picks can land
            // on an area twice and leave the batch short.
            while (true)
            {
                // Without any cargo definitions there is nothing to place, so the method returns
                // at once.
                if (CargoInfoCollection.Instance.CargoInfos.Count == 0) return;

                List<Items.ICargoArea> allEmpty = cargoAreas.Where(x => x.Children.Count() == 0).ToList();
                if (allEmpty.Count == 0) return;
                int full = all - allEmpty.Count();

                if (full >= needFullCount) return;
                double fullper = full / (double)(all);
                if (fullper >= percent) return;
                double needDowFullCount = (needFullCount - full);

                // The loop runs ceil(needFullCount - full) times. With 3.5 needed and 0 full it
                // makes four picks from the allEmpty snapshot; a repeated pick fails the Children
                // check below and places nothing.
                for (int i = 0; i < needDowFullCount; i++)
                {
                    Random rand = new Random();
                    int randi = rand.Next(allEmpty.Count);
                    var cargoArea = allEmpty[randi];

                    Random cargoInfoRand = new Random();
                    int cargoInfoIndex = cargoInfoRand.Next(CargoInfoCollection.Instance.CargoInfos.Count);
                    var cargoInfo = CargoInfoCollection.Instance.CargoInfos[cargoInfoIndex];

                    if (cargoArea.Children.Count == 0)
                    {
                        // Only the first enabled container kind is used, in the order pallet,
                        // cargo box, cargo car. With no flags the cargo is placed straight into
                        // the area.
                        if (withPallet)
                        {
                            var containerInfo = CargoInfoCollection.Instance.ContainerInfos.
                                Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet).FirstOrDefault();
                            // With no definition of the chosen container kind, nothing more can be
                            // placed, so the batch breaks and the method returns after it.
                            if (containerInfo == null)
                            {
                                finished = true;
                                break;
                            }

                            var container = ContainerPlace(cargoArea, containerInfo.Name);
                            CargoPlace(container, cargoInfo.Name, 1);
                        }
                        else if (withCargoBox)
                        {
                            var containerInfo = CargoInfoCollection.Instance.ContainerInfos.
                                Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoBox).FirstOrDefault();
                            if (containerInfo == null)
                            {
                                finished = true;
                                break;
                            }

                            var container = ContainerPlace(cargoArea, containerInfo.Name);
                            CargoPlace(container, cargoInfo.Name, 1);
                        }
                        else if (withCargoCar)
                        {
                            var containerInfo = CargoInfoCollection.Instance.ContainerInfos.
                                Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoCar).FirstOrDefault();
                            if (containerInfo == null)
                            {
                                finished = true;
                                break;
                            }

                            var container = ContainerPlace(cargoArea, containerInfo.Name);
                            CargoPlace(container, cargoInfo.Name, 1);
                        }
                        else
                        {
                            CargoPlace(cargoArea, cargoInfo.Name, 1);
                        }
                    }
                }

                if (finished) return;
            }
        }

        public static void ClearCargos(this IList<Items.ICargoArea> cargoAreas)
        {
            // A null list is a no-op; otherwise TakeAll runs on each area in list order.
            if (cargoAreas == null) return;
            foreach (var item in cargoAreas)
            {
                TakeAll(item);
            }
        }

        public static Items.ICargoArea RandomSelectEmptyCargoArea(this IList<Items.ICargoArea> cargoAreas, object? notContains = null)
        {
            if (cargoAreas == null) return null;
            // Candidates are areas with no children. Any area whose Tag equals notContains is
            // excluded, so repeated calls with the same marker never return the same area twice.
            var list = cargoAreas.Where(x => x.Children.Count() == 0).ToList();
            if (notContains != null) list = list.Where(x => !Equals(x.Tag, notContains)).ToList();
            if (list.Count == 0) return null;
            Random rand = new Random();
            int index = rand.Next(list.Count);

            var selected = list[index];
            // The chosen area is tagged with the marker so later calls skip it. With a null marker
            // this overwrites the Tag with null and clears any earlier mark.
            selected.Tag = notContains;
            return selected;
        }

        public static Items.ICargoArea RandomSelectFullCargoArea(this IList<Items.ICargoArea> cargoAreas, object? notContains = null)
        {
            if (cargoAreas == null) return null;
            // Mirrors the empty-area picker but draws from areas holding at least one child, using
            // the same Tag marking to avoid repeats.
            var list = cargoAreas.Where(x => x.Children.Count() != 0).ToList();
            if (notContains != null) list = list.Where(x => !Equals(x.Tag, notContains)).ToList();
            if (list.Count == 0) return null;
            Random rand = new Random();
            int index = rand.Next(list.Count);

            var selected = list[index];
            selected.Tag = notContains;
            return selected;
        }


        public static List<Items.ICargoArea> GetStorageAllCargoAreas(this Items.Storage storage)
        {
            // A null storage yields an empty list rather than null, so the list overload below can
            // concatenate results without checks.
            if (storage == null) return new List<ICargoArea>();
            // Flattens every unit's cargo areas in unit order.
            return storage.StorageInfoStatus.Units.SelectMany(x => x.CargoAreas).ToList();
        }

        public static List<Items.ICargoArea> GetStorageAllCargoAreas(this IList<Items.Storage> storages)
        {
            List<ICargoArea> ret = new List<ICargoArea>();
            foreach (var item in storages)
            {
                ret.AddRange(item.GetStorageAllCargoAreas());
            }
            return ret;
        }

        public static Viewer.View._3DTransform _3DTransFactory(string meshName,double seconds=1)
        {
            // Duration defaults to one second. _3DSetTransform later divides by Seconds, so zero
            // gives infinite or NaN step sizes.
            Viewer.View._3DTransform ret = new Viewer.View._3DTransform();
            ret.MeshName = meshName;
            ret.Seconds = seconds;
            return ret;
        }

        public static Viewer.View._3DTransform _3DTranslate(this Viewer.View._3DTransform trans, double x, double y, double z)
        {
            // The setters return the same instance for chaining, for example
            // _3DTransFactory("arm", 2)._3DTranslate(0, 0, 1)._3DRotation(0, 90, 0). A null
            // transform passes through unchanged.
            if (trans == null) return trans;
            trans.X = x;
            trans.Y = y;
            trans.Z = z;
            return trans;
        }

        public static Viewer.View._3DTransform _3DScale(this Viewer.View._3DTransform trans, double sx, double sy, double sz)
        {
            if (trans == null) return trans;
            trans.SX = sx;
            trans.SY = sy;
            trans.SZ = sz;
            return trans;
        }

        public static Viewer.View._3DTransform _3DRotation(this Viewer.View._3DTransform trans, double rx, double ry, double rz)
        {
            if (trans == null) return trans;
            trans.RX = rx;
            trans.RY = ry;
            trans.RZ = rz;
            return trans;
        }

        public static bool CheckTransformsDone(this Viewer.View.I3DModuleOwnerInterface owner, List<Viewer.View._3DTransform> checkTransforms)
        {
            // A null list reports not done, while an empty list reports done because the loop
            // never runs.
            if (checkTransforms == null) return false;
            bool allDone = true;
            foreach (var transform in checkTransforms)
            {
                var target = owner.MeshMatrix.Where(x => x.MeshName == transform.MeshName).FirstOrDefault();
                // A mesh with no matrix entry counts as unfinished.
                if (target == null)
                {
                    return false;
                }

                bool done = false;
                // Each of the nine components must lie within two steps of its goal. With StepX
                // 0.05, a goal X of 1.0 and a current 0.95, the gap 0.05 is within 0.1. A zero
                // step means any nonzero gap leaves the transform unfinished.
                if (Math.Abs(target.X - transform.X) > Math.Abs(transform.StepX * 2)) done = true;
                if (Math.Abs(target.Y - transform.Y) > Math.Abs(transform.StepY * 2)) done = true;
                if (Math.Abs(target.Z - transform.Z) > Math.Abs(transform.StepZ * 2)) done = true;
                if (Math.Abs(target.SX - transform.SX) > Math.Abs(transform.StepSX * 2)) done = true;
                if (Math.Abs(target.SY - transform.SY) > Math.Abs(transform.StepSY * 2)) done = true;
                if (Math.Abs(target.SZ - transform.SZ) > Math.Abs(transform.StepSZ * 2)) done = true;
                if (Math.Abs(target.RX - transform.RX) > Math.Abs(transform.StepRX * 2)) done = true;
                if (Math.Abs(target.RY - transform.RY) > Math.Abs(transform.StepRY * 2)) done = true;
                if (Math.Abs(target.RZ - transform.RZ) > Math.Abs(transform.StepRZ * 2)) done = true;
                if (done)
                {
                    allDone = false;
                    break;
                }
            }
            return allDone;
        }

        public static void _3DSetTransform(this Viewer.View.I3DModuleOwnerInterface owner, List<Viewer.View._3DTransform> transforms,Action finishedCallback=null,bool fromFrame=false)
        {
            // All transforms queued by one call share a new Guid and the same callback.
            if (owner == null) return;
            var uid = Guid.NewGuid();
            foreach (Viewer.View._3DTransform transform in transforms)
            {
                transform.ID = uid;
                transform.FinishedCallback = finishedCallback;
                // A default matrix entry is added for an unknown mesh, so the distance math below
                // always has a current value to start from.
                if (!owner.MeshMatrix.Where(x => x.MeshName == transform.MeshName).
                    Any()) owner.MeshMatrix.Add(new Viewer.View._3DMatrix()
                    {
                        MeshName = transform.MeshName
                    });

                var target = owner.MeshMatrix.Where(x => x.MeshName == transform.MeshName).FirstOrDefault();

                double xDist = Math.Abs(transform.X - target.X);
                double yDist = Math.Abs(transform.Y - target.Y);
                double zDist = Math.Abs(transform.Z - target.Z);
                double sxDist = Math.Abs(transform.SX - target.SX);
                double syDist = Math.Abs(transform.SY - target.SY);
                double szDist = Math.Abs(transform.SZ - target.SZ);
                double rxDist = Math.Abs(transform.RX - target.RX);
                double ryDist = Math.Abs(transform.RY - target.RY);
                double rzDist = Math.Abs(transform.RZ - target.RZ);

                // Each step is the absolute gap spread over Seconds and divided by 60. Moving X
                // from 0 to 3 over 2 seconds gives 3 / 2 / 60 = 0.025. Steps are unsigned, so
                // direction must come from comparing goal and current.
                transform.StepX = xDist / transform.Seconds / 60;
                transform.StepY = yDist / transform.Seconds / 60;
                transform.StepZ = zDist / transform.Seconds / 60;
                transform.StepSX = sxDist / transform.Seconds / 60;
                transform.StepSY = syDist / transform.Seconds / 60;
                transform.StepSZ = szDist / transform.Seconds / 60;
                transform.StepRX = rxDist / transform.Seconds / 60;
                transform.StepRY = ryDist / transform.Seconds / 60;
                transform.StepRZ = rzDist / transform.Seconds / 60;

                transform.NeedTrans = true;

                transform.FromActionSetting = fromFrame;
                // Transforms are only queued here. CheckTransformsDone compares these step sizes
                // against the mesh matrix to decide when they have finished.
                owner.Transforms.Add(transform);
            }
        }

        public static List<Viewer.View.Controls.PolygonView> PathCollectionCreateFactory(IList<Viewer.View.ISDrawing> drawings)
        {
            List<Viewer.View.Controls.PolygonView> ret = new List<Viewer.View.Controls.PolygonView>();
            // A null or empty input returns an empty list instead of null.
            if (drawings == null || drawings.Count == 0) return ret;

            List<BradeZo.Viewer.View.IPath> pathList = drawings.OfType<Viewer.View.IPath>().ToList();
            BradeZo.Viewer.View.SCanvas.PathRelation pathRelation = new Viewer.View.SCanvas.PathRelation();
            // Every ordered pair is tested, so each touching pair is recorded twice with mirrored
            // types. If A's end meets B's start, (A, B) adds ES and (B, A) adds SE.
            for (int i = 0; i < pathList.Count; i++)
            {
                for (int j = 0; j < pathList.Count; j++)
                {
                    var one = pathList[i];
                    var target = pathList[j];
                    if (target == one || target == null) continue;

                    // The cheap bound test filters pairs before endpoints are compared with
                    // tolerance argument 3. Only the first matching case, in the order SS, SE, ES,
                    // EE, is recorded.
                    if (one.Bound.IntersectsWith(target.Bound))
                    {
                        if (Modules.Algorithm.GeometryHelper.PointEquals(one.GetStartPoint(), target.GetStartPoint(), 3))
                        {
                            pathRelation.Add(one, Viewer.View.SCanvas.PathRelation.ConnType.SS, target);
                        }
                        else if (Modules.Algorithm.GeometryHelper.PointEquals(one.GetStartPoint(), target.GetEndPoint(), 3))
                        {
                            pathRelation.Add(one, Viewer.View.SCanvas.PathRelation.ConnType.SE, target);
                        }
                        else if (Modules.Algorithm.GeometryHelper.PointEquals(one.GetEndPoint(), target.GetStartPoint(), 3))
                        {
                            pathRelation.Add(one, Viewer.View.SCanvas.PathRelation.ConnType.ES, target);
                        }
                        else if (Modules.Algorithm.GeometryHelper.PointEquals(one.GetEndPoint(), target.GetEndPoint(), 3))
                        {
                            pathRelation.Add(one, Viewer.View.SCanvas.PathRelation.ConnType.EE, target);
                        }
                    }
                }
            }

            // Chains built from the recorded links each become one polygon view, and any that
            // produce null are skipped.
            var chains = pathRelation.GetChain();
            if (chains != null)
            {
                foreach (var chainInfo in chains)
                {
                    var connection = chainInfo.GeneratePolygonView();
                    if (connection != null) ret.Add(connection);
                }
            }

            return ret;
        }

        public static async Task AllocationTask(List<Task2> tasks, Model.Interface.AgvType agvType = null)
        {
            // Appends the tasks and adds their counts to the running totals. Each per-type sum
            // counts tasks whose Type equals that exact label. The method has no await, so it
            // completes synchronously.
            Task2Infos.Instance.AllTasks.AddRange(tasks);
            Task2Infos.Instance.TotalTaskSum += tasks.Count;
            Task2Infos.Instance.DeliverySum += tasks.Where(x => x.Type == "出库").Count();
            Task2Infos.Instance.StorageSum += tasks.Where(x => x.Type == "入库").Count();
            Task2Infos.Instance.ImmDeliverySum += tasks.Where(x => x.Type == "紧急出库").Count();
            Task2Infos.Instance.TransferSum += tasks.Where(x => x.Type == "移库").Count();
        }

        public static async Task TaskPolling()
        {
            // The new source replaces the one held in the shared cancellationTokenSource field, so
            // later cancellation reaches this polling run.
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // The token only stops the delegate from starting. Once Each_Task2 runs, it ends on
            // its own terms.
            await Task.Run(async () =>
            {
                await Each_Task2();

            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
            },TaskContinuationOptions.LongRunning);
        }

        public static double ManhattanDist(this Point fromP, Point toP)
        {
            // Sum of the absolute axis differences: (1, 2) to (4, -2) gives 3 + 4 = 7.
            return Math.Abs((fromP.X - toP.X)) + Math.Abs((fromP.Y - toP.Y));
        }

        public static (int cellsCount, double? ratio)? CalcSrcToDestRatio(string fromMark,string toMark,
            Interface.IAgv? agv=null, Interface.AgvType? type=null)
        {
            // Same marks return (0, 0) before any lookup, even when no station carries that mark.
            if (fromMark == toMark) return (0, 0);

            var startStation = Stations.Where(x => x.MarkPointValueMirror == fromMark).FirstOrDefault();
            var endStation = Stations.Where(x => x.MarkPointValueMirror == toMark).FirstOrDefault();
            if (startStation == null || endStation == null) return null;

            // The AGV used is the given one, else the first AGV of the given type, else the first
            // AGV overall. With no AGV at all the result is null.
            var calAgv = agv;
            if (calAgv == null && type != null) calAgv = Agvs.Where(x => x.AgvType == type).FirstOrDefault();
            if (calAgv == null) calAgv = Agvs.FirstOrDefault();
            if (calAgv == null) return null;

            DateTime currentTime = DateTime.Now;
            // calAgv != agv tells the route search whether a substitute AGV stands in for the
            // caller's.
            var routes = Dijkstra.DijkstraAlgorithmToRoutes(true, true, calAgv != agv,false,
                    MapAnalysisInfo.Instance, calAgv, new List<int>(),
                        startStation.CurrentIdx, endStation.CurrentIdx);
            double time = currentTime.Subtract(DateTime.Now).Duration().TotalSeconds;
            if (routes == null)
                return null;

            var ratio = Dijkstra.GetRatioFromRoutes(true, calAgv != agv,
                false, calAgv,null,
                    endStation.CurrentIdx, routes);
            // cellsCount is the number of routes returned, and ratio is the first item from
            // GetRatioFromRoutes.
            return (routes.Count, ratio.Item1);
        }

        public static void ReadCSV(string filename, Action<List<DValueCollection>>? collectionCallback, char splitChar = ',')
        {
            // A missing file still calls the callback, with null rather than an empty list, so
            // callers can tell the two apart.
            if(!File.Exists(filename))
            {
                collectionCallback?.Invoke(null);
                return;
            }

            List<DValueCollection> ret = new List<DValueCollection>();
            using (StreamReader sr = new StreamReader(filename))
            {
                while (!sr.EndOfStream)
                {
                    try
                    {                       
                        string line = sr.ReadLine();
                        // Plain splitting with no quote handling: "a,b,,c" gives c0 "a", c1 "b",
                        // c2 "" and c3 "c", and an empty line gives a single c0 "".
                        string[] values = line.Split(splitChar);
                        DValueCollection cols = new DValueCollection();
                        int cols_cnt = 0;
                        foreach (string col in values)
                        {
                            cols.Add("c" + cols_cnt.ToString(), col);
                            cols_cnt++;
                        }


                        ret.Add(cols);
                    }
                    catch
                    {
                    }
                }
            }
            // The callback runs once, synchronously, with every parsed row.
            collectionCallback?.Invoke(ret);
        }


        public static object[] Array(params object[] objs)
        {
            // Returns the params array itself. Array(1, "a") gives a two-item object[], while
            // passing an existing object[] hands back that same array.
            return objs;
        }
    }
}
