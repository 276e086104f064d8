/*
 * Drives a simulated vehicle and the grid cells it blocks for routing. Init subscribes cargo
 * events that keep EmptyQuick equal to Empty, marks the vehicle idle, and starts a background loop
 * that advances PickAndDrop through steps 0, 1 and 2 every 500 ms. Steps 0 and 1 drive to the pick
 * or drop mark, wait for an optional 3D animation, then move cargo between first cargo areas.
 * CalcLockAreas gathers cells from the vehicle footprint, optional pocket-rotation and stationary
 * extension areas, and loaded cargo areas. It adds each group to RouteHelper.AreaLockCollections
 * before removing that group's previous entries. Setting CargoPalletAngle does not compute
 * anything: it raises NeedCalcLockAreas and repaints.
 */
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Information;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using static BradeZo.Items.Agv;

namespace BradeZo.Items
{
    #region 车

    /// <summary>
    /// 车
    /// </summary>
    public partial class Agv : Item, IAgv, ICargoAreaOwner, IDev, IPlacement
    {
        /// <summary>
        /// Event hookups come first so that every later cargo take, place or area-list change
        /// refreshes EmptyQuick. A monitor entity is created only when the lookup returns a
        /// monitor. The status collection is built after Process() and starts in Idle. The loop
        /// task is not awaited, so Init returns as soon as the task is scheduled.
        /// </summary>
        [NotAPI]
        public override void Init()
        {
            CargoAreas.CollectionChanged += CargoAreas_CollectionChanged;
            CargoTakeEvent += Agv_CargoTakeEvent;
            CargoPlaceEvent += Agv_CargoPlaceEvent;
            DeviceMonitor = DeviceMonitorCollection.Instance[CoreHelper.Map("Agv设备监视")];
            if (DeviceMonitor != null) DeviceMonitorHelper.CreateEntityFactory(DeviceMonitor, this);
            Location.BelongAgv = this;
            Process();
            //产生状态
            Status = new StatusCollection(this);
            Status[MasterStatusEnum.Idle].Active();

            Task.Run(async () =>
            {
                // The view is read once when the loop starts. A View replaced later is not seen by
                // the loop.
                AgvView view = View as AgvView;

                // processBreakFlag is checked at the top of each pass, so a stop request ends the
                // loop within about one 500 ms delay.
                while (true)
                {
                    //停止线程
                    if (processBreakFlag) break;

                    //运行小车任务
                    if (PickAndDrop != null)
                    {
                        // Both stations are looked up again from their marks on every pass, so
                        // each step uses the current station objects.
                        IStation pick = Global.Instance.GetStation(PickAndDrop.PickMark);
                        IStation drop = Global.Instance.GetStation(PickAndDrop.DropMark);

                        if (PickAndDrop.Step == 0)
                        {
                            // GoTo is issued only when no tasks are queued and the vehicle is not
                            // on the pick mark. While the vehicle is still travelling (Tasks.Count
                            // > 0), control falls into the else branch, where the IsFree and AgvOn
                            // checks stop any loading.
                            if (Tasks.Count == 0 && AgvOn != PickAndDrop.PickMark)
                            {
                                GoTo(pick.Mark);
                            }
                            else
                            {
                                if (BradeZo.Model.API.IsFree(this) && AgvOn == PickAndDrop.PickMark)
                                {
                                    // Loading waits while the pick station is empty, so the job
                                    // stays in step 0 and is polled again after each delay.
                                    if (!BradeZo.Model.API.IsEmpty((ICargoAreaOwner)pick))
                                    {
                                        bool pass = false;
                                        var frame = view._3DModule?.Frames.Where(x => x.Name == view.PickCargoAction)?.FirstOrDefault();
                                        // When PickCargoAction names an existing frame with items,
                                        // the first item's transforms are started on one pass.
                                        // pass becomes true only on a later pass, when
                                        // CheckTransformsDone reports them finished. When no
                                        // action is named or no frame matches, pass is set at once
                                        // and the cargo moves in the same pass.
                                        if (!string.IsNullOrEmpty(view.PickCargoAction) && frame != null)
                                        {
                                            if (frame != null && frame.Items.Count > 0)
                                            {
                                                var els = frame.Items.FirstOrDefault().Transforms.ToList();
                                                // Example: pass 1 finds the transforms unfinished
                                                // and starts them. Passes 2 and 3, 500 ms apart,
                                                // re-check them. The first check that returns true
                                                // allows the move.
                                                if (BradeZo.Model.API.CheckTransformsDone(view, els) == true) pass = true;
                                                else BradeZo.Model.API._3DSetTransform(view, els, null, true);
                                            }
                                        }
                                        else
                                        {
                                            pass = true;
                                        }

                                        if (pass)
                                        {
                                            // Cargo moves from the pick station's first cargo area
                                            // into the vehicle's first cargo area. Setting Step to
                                            // 1 makes the next pass head for the drop mark.
                                            BradeZo.Model.API.MoveToOtherArea(pick, pick.CargoAreas.FirstOrDefault().Name, this, CargoAreas.FirstOrDefault().Name);
                                            PickAndDrop.Step = 1;
                                        }
                                    }
                                }
                            }
                        }
                        else if (PickAndDrop.Step == 1)
                        {
                            // This mirrors step 0 for the drop mark. The GoTo condition also
                            // compares against the drop mark, so a finished pick trip is not
                            // re-issued.
                            if (Tasks.Count == 0 && AgvOn != PickAndDrop.DropMark)
                            {
                                GoTo(drop.Mark);
                            }
                            else
                            {
                                if (BradeZo.Model.API.IsFree(this) && AgvOn == PickAndDrop.DropMark)
                                {
                                    // Unloading happens only while the drop station is empty. An
                                    // occupied drop leaves the job in step 1 and it is retried on
                                    // every pass.
                                    if (BradeZo.Model.API.IsEmpty((ICargoAreaOwner)drop))
                                    {
                                        bool pass = false;
                                        var frame = view._3DModule?.Frames.Where(x => x.Name == view.DropCargoAction)?.FirstOrDefault();
                                        if (!string.IsNullOrEmpty(view.DropCargoAction) && frame != null)
                                        {
                                            if (frame != null && frame.Items.Count > 0)
                                            {
                                                var els = frame.Items.FirstOrDefault().Transforms.ToList();
                                                if (BradeZo.Model.API.CheckTransformsDone(view, els) == true) pass = true;
                                                else BradeZo.Model.API._3DSetTransform(view, els, null, true);
                                            }
                                        }
                                        else
                                        {
                                            pass = true;
                                        }

                                        if (pass)
                                        {
                                            // The transfer runs in the reverse direction, from the
                                            // vehicle's first area into the drop station's first
                                            // area. It then moves on to the clearing step.
                                            BradeZo.Model.API.MoveToOtherArea(this, CargoAreas.FirstOrDefault().Name, drop, drop.CargoAreas.FirstOrDefault().Name);
                                            PickAndDrop.Step = 2;
                                        }
                                    }
                                }
                            }
                        }
                        else if (PickAndDrop.Step == 2)
                        {
                            // The job is cleared one pass after the drop. A new PickAndDrop
                            // assigned after that starts again at whatever Step it carries.
                            PickAndDrop = null;
                        }
                    }

                    await Task.Delay(500);
                }
            });
        }

        /// <summary>
        /// This is the current transport job. null keeps the loop idle, and Step (0, 1 or 2)
        /// selects the phase.
        /// </summary>
        internal PickAndDropInfo PickAndDrop { get; set; }

        [NotAPI]
        private void Agv_CargoPlaceEvent(object sender, CargoPlaceEventArgs e)
        {
            // EmptyQuick caches Empty so that it can be read without recomputing. The same
            // assignment runs after takes, places and collection changes.
            EmptyQuick = Empty;
        }

        [NotAPI]
        private void Agv_CargoTakeEvent(object sender, CargoTakeEventArgs e)
        {
            EmptyQuick = Empty;
        }

        [NotAPI]
        private void CargoAreas_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EmptyQuick = Empty;
        }

        [NotAPI]
        private async Task<Decision> Agv_RoutingEvent(object sender, RoutingEventArgs e) => null;
        public override string ShowText => Name;
        public override string ToString()
        {
            // Example: ID 7 with no name gives "ID: 7, Agv". The same item named A1 gives "ID: 7,
            // Agv, A1".
            return string.IsNullOrEmpty(Name) ? $"ID: {ID}, {GetType().Name}" : $"ID: {ID}, {GetType().Name}, {Name}";
        }

        public event IPlacementOwner.PlacementChangedEventHandler PlacementChangedEvent;
        public void AddPlacement(IPlacement placement)
        {
            Placements.Add(placement);
            // The event args carry no details, so a handler has to read Placements to see what
            // changed. RemovePlacement raises the same event whether or not the item was present.
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs());
        }
        public void RemovePlacement(IPlacement placement)
        {
            Placements.Remove(placement);
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs());
        }
        /// <summary>
        /// This returns the cells covered by the loaded, rigidly mounted cargo areas of agv placed
        /// at posPath with heading tangent (radians). addHash is forwarded to RectGetAreas together
        /// with total.
        /// </summary>
        public static List<(int X, int Y)> CargoAreasLockArea(HashSet<(int X, int Y)> total, IAgv agv, double tangent, Point posPath, bool addHash = true)
        {
            List<(int X, int Y)> remove = new List<(int X, int Y)>();

            // A vehicle with an empty cargo-area list yields an empty list.
            if (agv.CargoAreas?.Count == 0) return remove;

            foreach (var area in agv.CargoAreas)
            {
                // Areas with zero children carry no cargo and are skipped. An area whose Children
                // is null does not match this test and is processed.
                if (area.Children?.Count == 0) //能载物/装配类型
                {
                    continue;
                }
                var info = area.Info;

                double 硬核比例 = 1;
                double width = 1.6 * 硬核比例;
                double height = 2.4d * 硬核比例;
                // Both branches overwrite the 1.6 × 2.4 defaults. In spec mode the scale is view
                // width / 50; a 100-px view gives 2, so a 3 × 4 spec becomes 6 × 8 px. In
                // real-size mode the pixel size comes straight from RealSize.
                if (!info.UseRealSize) // 使用某种规格
                {
                    硬核比例 = (agv.View as AgvView).Size.Width / 50;
                    width = info.Size.Width * 硬核比例;
                    height = info.Size.Length * 硬核比例;
                }
                else // 使用实际大小
                {
                    var mm = agv.View as AgvView;
                    硬核比例 = agv.Width / info.RealSize.Width;
                    width = BradeZo.Model.API.ToPixelSize(info.RealSize.Width);
                    height = BradeZo.Model.API.ToPixelSize(info.RealSize.Length);
                }
                double tangent2 = tangent;
                // OwnerDot is converted to polar form (distance and angle from the origin) so that
                // the mount point can be rotated with the vehicle heading.
                double hyp = GeometryHelper.Dist(info.OwnerDot, new Point(0, 0));
                double rad = GeometryHelper.Radian(new Point(0, 0), info.OwnerDot, 0);
                // Only areas that turn with the vehicle contribute cells. Areas without
                // RigidConnection add nothing in this overload.
                if (info.RigidConnection) // 随车转动
                {
                    // The mount point is OwnerDot's distance, scaled, laid at rad + heading + π/2
                    // from posPath. Example: distance 10 with scale 2 puts it 20 px from posPath.
                    Point centerAxisPos = posPath +
                                           new Vector(hyp * 硬核比例 * Math.Cos(rad + tangent2 + Math.PI / 2),
                                                      hyp * 硬核比例 * Math.Sin(rad + tangent2 + Math.PI / 2));
                    // From the mount point, the area centre is moved out by Distance along heading
                    // + π/2 + Angle (degrees converted to radians).
                    Point areaRectPos = centerAxisPos
                                                    + new Vector(info.Distance * Math.Cos(tangent2 +  Math.PI / 2 + GeometryHelper.AngleToRadian(info.Angle)),
                                                                 info.Distance * Math.Sin(tangent2 + Math.PI / 2 + GeometryHelper.AngleToRadian(info.Angle)));
                    Rect areaRect = new Rect(areaRectPos + new Vector(-width / 2, -height / 2), new Size(width, height));
                    double areaRadian = tangent2 + GeometryHelper.AngleToRadian(info.SelfAngle);

                    // The area rectangle is oriented by heading + SelfAngle + ChangeRadian + π/2,
                    // the same +π/2 convention used by the other cargo-area helpers.
                    remove.AddRange(GeometryHelper.RectGetAreas(total, areaRectPos, width, height, areaRadian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, addHash));
                }
            }

            return remove;
        }
        /// <summary>
        /// This adds cells for every area whose ConstantAreaLock is non-zero and that is not
        /// flagged NotCalcAreaLock. The cells come from each area's stored Position, Radian and
        /// ChangeRadian.
        /// </summary>
        public static void CargoAreasConstantLockArea(HashSet<(int X, int Y)> total, ICargoAreaOwner owner, Point position, double radian, double scaleWidth = 50)
        {
            double agvWidthSize = BradeZo.Model.API.ToPixelSize(owner.Width);
            var agvView = (owner as IItem).View;
            var cargoAreas = owner.CargoAreas.Where(x => x.ConstantAreaLock != 0).ToList();
            if (cargoAreas.Count > 0)
            {
                foreach (ICargoArea area in cargoAreas)
                {
                    if (area.NotCalcAreaLock)
                    {
                        continue;
                    }
                    double scale;
                    double cargoareaFactWidth;
                    double cargoareaFactHeight;
                    if (!area.Info.UseRealSize)
                    {
                        // In spec mode the scale is the owner's pixel width divided by scaleWidth.
                        // Example: 100 px / 50 = 2, so a 3 × 4 spec becomes 6 × 8 px. In real-size
                        // mode the pixel size comes from RealSize.
                        scale = agvWidthSize / scaleWidth;
                        cargoareaFactWidth = area.Info.Size.Width * scale;
                        cargoareaFactHeight = area.Info.Size.Length * scale;
                    }
                    else
                    {
                        scale = owner.Width / area.Info.RealSize.Width;
                        cargoareaFactWidth = BradeZo.Model.API.ToPixelSize(area.Info.RealSize.Width);
                        cargoareaFactHeight = BradeZo.Model.API.ToPixelSize(area.Info.RealSize.Length);
                    }
                    // Each lock mode maps to one GeometryHelper routine. Any other non-zero value
                    // adds no cells.
                    if (area.ConstantAreaLock == CargoAreaConstantAreaLockEnum.FourPoint)
                    {
                        GeometryHelper.RectGetAreasFourPoint(total, area.Position, cargoareaFactWidth, cargoareaFactHeight, area.Radian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, true);
                    }
                    else if (area.ConstantAreaLock == CargoAreaConstantAreaLockEnum.FourSide)
                    {
                        GeometryHelper.RectGetAreas(total, area.Position, cargoareaFactWidth, cargoareaFactHeight, area.Radian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, true);
                    }
                    else if (area.ConstantAreaLock == CargoAreaConstantAreaLockEnum.TwoSide1)
                    {
                        GeometryHelper.RectGetAreasTwoSide1(total, area.Position, cargoareaFactWidth, cargoareaFactHeight, area.Radian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, true);
                    }
                    else if (area.ConstantAreaLock == CargoAreaConstantAreaLockEnum.TwoSide2)
                    {
                        GeometryHelper.RectGetAreasTwoSide2(total, area.Position, cargoareaFactWidth, cargoareaFactHeight, area.Radian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, true);
                    }
                }
            }
        }

        /// <summary>
        /// 货物区域锁定区域
        /// </summary>
        public static void CargoAreasLockArea(HashSet<(int X, int Y)> total, ICargoAreaOwner owner, Point position, double radian, double scaleWidth = 50)
        {
            // This adds full-rectangle cells for each cargo area that holds at least one cargo
            // counted for locking. Areas with NotCalcAreaLock set are skipped.
            double agvWidthSize = BradeZo.Model.API.ToPixelSize(owner.Width);
            var agvView = (owner as IItem).View;
            if (owner.CargoAreas.Count > 0)
            {
                int p = 0;
                // GetCargoAreaPosition is called with the given position, view size and radian
                // before the loop reads any area.Position.
                SDrawing.GetCargoAreaPosition(owner, owner.CargoAreas, position, agvView.Size, radian);
                foreach (ICargoArea area in owner.CargoAreas)
                {
                    if (area.Children.Count == 0)
                    {
                        p++;
                        continue;
                    }
                    else
                    {
                        // Only cargos whose Info.NotCalcAreaLock is false count. An area whose
                        // cargos have all opted out is skipped as if empty.
                        var cargos = BradeZo.Model.API.GetAllCargos(area).Where(x => x.Info.NotCalcAreaLock? false : true);
                        if (!cargos.Any())
                        {
                            p++;
                            continue;
                        }
                    }
                    if (area.NotCalcAreaLock)
                    {
                        p++;
                        continue;
                    }
                    double scale;
                    double cargoareaFactWidth;
                    double cargoareaFactHeight;
                    if (!area.Info.UseRealSize)
                    {
                        // The scaling is the same as in CargoAreasConstantLockArea: spec sizes are
                        // multiplied by owner pixel width / scaleWidth, and real sizes are
                        // converted directly.
                        scale = agvWidthSize / scaleWidth;
                        cargoareaFactWidth = area.Info.Size.Width * scale;
                        cargoareaFactHeight = area.Info.Size.Length * scale;
                    }
                    else
                    {
                        scale = owner.Width / area.Info.RealSize.Width;
                        cargoareaFactWidth = BradeZo.Model.API.ToPixelSize(area.Info.RealSize.Width);
                        cargoareaFactHeight = BradeZo.Model.API.ToPixelSize(area.Info.RealSize.Length);
                    }

                    GeometryHelper.RectGetAreas(total, area.Position, cargoareaFactWidth, cargoareaFactHeight, area.Radian + area.ChangeRadian + Math.PI / 2, 0, 0, 0, true);
                    p++;
                }
            }
        }

        /// <summary>
        /// 托盘的角度
        /// </summary>
        [Copiable]
        public double CargoPalletAngle
        {
            get => cargoPalletAngle;
            // The recalculation flag and repaint fire only when the value differs from the last
            // value set through this property. Assigning the same angle twice triggers them once.
            set
            {
                cargoPalletAngle = value;
                if (cargoPalletAngle != cargoPalletAnglePrev)
                {
                    SafeCalcLockAreas();
                    View.SafeInvalidate();
                }
                cargoPalletAnglePrev = value;
            }
        }
        /// <summary>
        /// This writes the angle without flagging a recalculation, without repainting and without
        /// updating cargoPalletAnglePrev. Example: public set 10, inner set 20, public set 10 does
        /// not trigger, because the previous public value was also 10.
        /// </summary>
        internal double CargoPalletAngleInner
        {
            get => cargoPalletAngle;
            set
            {
                cargoPalletAngle = value;
            }
        }

        public void PalletAnimateMove((Point target, double? angle, double duration) target)
        {
            AgvView agvView = View as AgvView;
            // Target, optional angle and duration are passed unchanged to the view's pallet
            // animation.
            agvView.PalletAnimateMove(target);
        }

        /// <summary>
        /// The recalculation is deferred: only NeedCalcLockAreas is set here. CalcLockAreas clears
        /// the flag when cancelFlag is true.
        /// </summary>
        public void SafeCalcLockAreas()
        {
            NeedCalcLockAreas = true;
        }

        [Copiable]
        public bool EnablePocketEnterRotateProtect { get; set; }

        public void CalcLockAreas(bool cancelFlag = true)
        {
            // The flag is cleared before any work starts, so a request that arrives during the
            // calculation remains set for the next run.
            if (cancelFlag) NeedCalcLockAreas = false;
            //碰撞区域上报
            if (Global.Instance.ControlAreas?.RealCount > 0)
            {
                // Control areas are notified even when collision areas are disabled, because the
                // EnableCollisionArea check comes after this step.
                Global.Instance.ControlAreas.Foreach(x =>
                {
                    (x?.View as ControlAreaView).AgvDetectControlArea(this);
                });
            }

            //路径检测区域

            if (!Global.Instance.EnableCollisionArea)
            {
                return;
            }

            // The existing locks are captured before new ones are added, so the removal at the end
            // deletes only the previous set.
            List<IAreaLock> removeRects = AreaLocks.ToList();

            double Width = BradeZo.Model.API.ToPixelSize(this.Width);
            double Height = BradeZo.Model.API.ToPixelSize(this.Height);
            HashSet<(int X, int Y)> areasHash = new HashSet<(int X, int Y)>();

            AgvView view = View as AgvView;
            // The base footprint is the vehicle rectangle, in pixels, at its view key point,
            // heading Radian, shifted by the sensor offsets.
            GeometryHelper.RectGetAreas(areasHash, view.KeyPoint, Width, Height, Radian, 0, view.SensorOffsetH, view.SensorOffsetV, true);

            if (EnablePocketEnterRotateProtect)
            {
                try
                {
                    // Previous pocket-protect entries are captured before the new ones are added
                    // and removed only afterwards, so this vehicle always has an entry in the
                    // collection.
                    List<IAreaLockCollection> prevCollection = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvPocketProtectBound).ToList();

                    List<IPocketLines> pockets = new List<IPocketLines>();
                    // Pockets come from the station at the current mark, excluding IPassageWays,
                    // and from the current path. Distinct drops any pocket found both ways.
                    var p = (Location.OnMarkPoint?.RelationSta?.BelongPocketLines?.Where(x => !(x is IPassageWays))?.ToList());
                    if (p?.Count > 0) pockets.AddRange(p);
                    var onPath = Location?.OnPath?.BelongPocketLines;
                    if (onPath != null) pockets.Add(onPath);
                    pockets = pockets.Distinct().ToList();

                    List<IStation> staList = new List<IStation>();
                    if (Location.OnMarkPoint?.RelationSta != null) staList.Add(Location.OnMarkPoint?.RelationSta);
                    if (CacheRoute?.Empty == false)
                    {
                        //路径的转站
                        IStation firstRotateInRouteSta = null;
                        bool start = false;
                        double dist = 0;
                        // Each unfinished item's length is added before its NeedRotate check. With
                        // blockDis = max(5, RenavigateOtherAgvMinBlockDis), a rotating item is
                        // recorded only if the total up to and including that item is below
                        // blockDis. Example: lengths 2 then 4 reach 6 on the second item, which
                        // returns true before its rotation is checked.
                        CacheRoute.Routes.Foreach(routeItem =>
                        {
                            if (routeItem == null) return false;

                            if (routeItem.Completed || routeItem.UseRatio >= routeItem.EndRatio) return false;

                            start = true;

                            if (start)
                            {
                                dist += routeItem.Path.RealPathLength;
                                double blockDis = RenavigateOtherAgvMinBlockDis <= 5 ? 5 : RenavigateOtherAgvMinBlockDis;
                                if (dist >= blockDis) return true;
                            }

                            if (routeItem.Decision.NeedRotate)
                            {
                                firstRotateInRouteSta = routeItem.InStation;
                                return true;
                            }
                            return false;
                        });


                        if (firstRotateInRouteSta != null) staList.Add(firstRotateInRouteSta);
                    }

                    //口袋形屏蔽区的楔形口的对着的站
                    if (pockets?.Count > 0)
                    {
                        foreach (var pocket in pockets)
                        {
                            var pocketGate = pocket.Gate;
                            // A gate is added only when its Restrictions list exists and contains
                            // no ForbiddenAngleRestriction. A null gate or a null list adds
                            // nothing.
                            if (pocketGate?.Restrictions?.Any(x => x is ForbiddenAngleRestriction) == false) staList.Add(pocketGate);
                        }
                    }
                    staList = staList.Distinct().ToList();

                    //生成
                    if (staList?.Count > 0)
                    {
                        foreach (var station in staList)
                        {
                            if (station == null) continue;
                            HashSet<(int X, int Y)> a = new HashSet<(int X, int Y)>();
                            // A full 2π anticlockwise sweep of the vehicle rectangle around each
                            // station's key point gives the cells needed to turn there. Each
                            // station becomes its own collection flagged IsAgvPocketProtectBound.
                            GeometryHelper.RectRotateGetAreas(a, this, 0, true, station.View.KeyPoint, Width, Height, 0, GeometryHelper.AngleRelation.Anticlockwise_Left, Math.PI * 2, 0,
                                                            view.SensorOffsetH, view.SensorOffsetV, true);
                            RouteHelper.AreaLockCollections.Add(new AreaLockCollection(a, this, null) { IsAgvPocketProtectBound = true });
                        }
                    }

                    //去掉之前的
                    RouteHelper.AreaLockCollections.RemoveRange(prevCollection);
                }
                catch (Exception ex)
                {

                }
            }

            //移动时加强的区域锁定
            if (EnableMoveAdditionAreaLock)
            {
                bool found = false;
                // The extension applies only when the vehicle is not waiting and has no tasks, on
                // a station with AllowAreaLockExtend set. The footprint is scaled by the two
                // ratios; example: 40 × 60 px with ratios 1.5 and 2 becomes 60 × 120.
                if(!Waiting && Tasks.Count == 0) // 搬运货物时不会读到区域锁信息，所以在小车不运动的时候计算要加锁的区域锁
                {
                    Station pState = Location?.OnMarkPoint?.RelationSta as Station;
                    if(pState != null)
                    {
                        if(pState.AllowAreaLockExtend)
                        {
                            found = true;

                            HashSet<(int X, int Y)> a = new HashSet<(int X, int Y)>();
                            GeometryHelper.RectGetAreas(a, view.KeyPoint, Width * MoveAdditionAreaLockWidthRatio, Height * MoveAdditionAreaLockLengthRatio,
                                                                Radian, 0, view.SensorOffsetH, view.SensorOffsetV, true);

                            List<IAreaLockCollection> prevCollection = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvExtendBound).ToList();
                            RouteHelper.AreaLockCollections.Add(new AreaLockCollection(a, this, null) { IsAgvExtendBound = true });
                            RouteHelper.AreaLockCollections.RemoveRange(prevCollection);
                        }
                    }
                }
                // In every other case the extension entries are removed, so starting to move or
                // leaving such a station drops them.
                if (!found)
                {
                    var prevCollection = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvExtendBound).ToList();
                    RouteHelper.AreaLockCollections.RemoveRange(prevCollection);
                }
            }

            //货物区域在门架的车，它的整个货物区域应该要锁住
            CargoAreasLockArea(areasHash, this, View.KeyPoint, GeometryHelper.AngleToRadian(CargoPalletAngle));

            // Each cell is also registered individually in AreaLocks, alongside the single
            // collection added below.
            foreach (var pos in areasHash)
            {
                AreaLock areaLock = new AreaLock(pos, this, null) { IsAgvBound = true };
                AreaLocks.Add(areaLock);
            }

            // The add-then-remove order matches the other groups and keeps an IsAgvBound entry
            // present throughout.
            List<IAreaLockCollection> prevCollection2 = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvBound).ToList();
            RouteHelper.AreaLockCollections.Add(new AreaLockCollection(areasHash, this, null) { IsAgvBound = true });
            RouteHelper.AreaLockCollections.RemoveRange(prevCollection2);

            if (removeRects.Count > 0)
            {
                foreach (var remove in removeRects) AreaLocks.Remove(remove);
            }

            // The bound is recomputed after the old locks are removed, so it reflects only the new
            // cells.
            AreaLocksBound = AreaList.GetBound2(AreaLocks);
        }
        #region 扫描结果修正

        [NotAPI]
        public DateTime? NeedSplitCount { get; set; }
        #endregion

        public IStation NextTargetPrepare { get; set; }
        public IRoute NextTargetRoutePrepare { get; set; }
    }
    #endregion
}
