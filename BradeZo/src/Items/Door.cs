/*
 * Models a door or light curtain as a resource owner. Init registers one resource point whose
 * first two callbacks report success only once the door is Opened, asking it to open otherwise,
 * and whose third callback closes it for a user found in the point's user list. Open and close
 * commands go either to a DoorVirtual simulator or out through the protocol events. The door
 * learns its actual state only through DoorStatusRecv. A background loop started in Init re-sends
 * the open command while KeepOpenDoor is set; CloseDoor clears that flag and Delete cancels the
 * loop.
 */
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;
using BradeZo.Model.Simulator;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Navigation = BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
    public class Door : BaseItem, IDoor, RestrictionType.ICanRestrictionDevive, IResourceOwner
    {
        #region 参数
        public Rect AreaLocksBound { get; set; }

        /// <summary>
        /// 自动保持开门
        /// </summary>
        public bool KeepOpenDoor { get; set; } = false;
		/// <summary>
		/// Seconds between repeated open commands sent by the Init loop while KeepOpenDoor is true;
		/// the loop counts in 0.5 s steps, so the default 5 re-sends after ten ticks.
		/// </summary>
		public int OpenDoorInterval { get; set; } = 5;

        /// <summary>
        /// 资源提前预取数
        /// </summary>
        public int AdvancePrepareCount { get; set; } = 1;

        /// <summary>
        /// 资源提前请求数
        /// </summary>
        public int AdvanceRequestCount { get; set; } = 0;

        /// <summary>
        /// 资源延迟释放数
        /// </summary>
        public int DelayReleaseCount { get; set; } = 0;

        /// <summary>
        /// Built from the application directory when the door is created; the editor buttons in
        /// addPropertyDetail overwrite it with a file picked from the same DoorImages folder.
        /// </summary>
        public string ImgPathOpened { get; set; } = $"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\DoorImages\\door-4.png";

        public string ImgPathClosed { get; set; } = $"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\DoorImages\\door-1.png";


        #endregion

        /// <summary>
        /// Each constructor attaches a new DoorView and points it back at this door before Init
        /// runs, since DoorStatusRecv and the image editors redraw through View.
        /// </summary>
        public Door()
        {
            View = new DoorView();
            View.Model = this;
            Init();
        }

        public Door(Point pos)
        {
            View = new DoorView(pos);
            View.Model = this;
            Init();
        }

        public Door(double x, double y)
        {
            View = new DoorView(new Point(x, y));
            View.Model = this;
            Init();
        }

        #region 扩展

        /// <summary>
        /// 受到限制项
        /// </summary>
        public SmartArray<RestrictionType.IRestriction> Restrictions { get; set; } = new SmartArray<RestrictionType.IRestriction>();

        /// <summary>
        /// 区域锁
        /// </summary>
        public SafeList<Navigation.IAreaLock> AreaLocks { get; set; } = new SafeList<Navigation.IAreaLock>();


        #endregion

        #region 实现 IDoor 接口

        /// <summary>
        /// 门状态
        /// </summary>
        public enum DoorStatusEnum
        {
            Closed,
            Closing,
            Opened,
            Opening
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "门/光栅";

        /// <summary>
        /// 门、光栅资源点
        /// </summary>
        public SafeList<ResourcePoint> ResourcePoints { get; set; } = new SafeList<ResourcePoint>();

        /// <summary>
        /// 门状态-执行
        /// </summary>
        public DoorStatusEnum Status { get; set; } = DoorStatusEnum.Closed;

        /// <summary>
        /// Holds the status before the latest DoorStatusRecv call, so the view is redrawn only when
        /// the status actually changes.
        /// </summary>
        private DoorStatusEnum StatusPrev { get; set; } = DoorStatusEnum.Closed;

        /// <summary>
        /// The loop started by Init exits when this is true or its token is cancelled; Init resets
        /// it to false before starting a new loop.
        /// </summary>
        private bool breakFlag = false;

        /// <summary>
        /// Stays null until the first Init, and Init uses that to register the owner and the
        /// resource point only once.
        /// </summary>
        private Task task = null;

        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 接收门协议状态
        /// </summary>
        /// <param name="status"></param>
        public void DoorStatusRecv(DoorStatusEnum status)
        {
            // StatusPrev is overwritten on every call, including repeats of the same status, so
            // the comparison below is always against the immediately preceding report.
            StatusPrev = Status;
            Status = status;
            if (Status == DoorStatusEnum.Opening)
                DoorStatusEvent?.Invoke(this, new DoorStatusEventArgs { Status = "打开中" });
            else if (Status == DoorStatusEnum.Opened)
                DoorStatusEvent?.Invoke(this, new DoorStatusEventArgs { Status = "打开" });
            else if (Status == DoorStatusEnum.Closing)
                DoorStatusEvent?.Invoke(this, new DoorStatusEventArgs { Status = "关闭中" });
            else if (Status == DoorStatusEnum.Closed)
                DoorStatusEvent?.Invoke(this, new DoorStatusEventArgs { Status = "关闭" });
            // The event above fires on every report, but the redraw happens only on a change, e.g.
            // two Opened reports in a row raise two events and one redraw.
            if (Status != StatusPrev)
            {
                View.SafeInvalidate();
            }
        }

        public override void Init()
        {
            // A second Init call, which finds task already set, neither re-registers the owner nor
            // adds a duplicate resource point; it only restarts the loop below.
            if (task == null)
                Global.Instance.ResourceOwners.Add(this);
            if (task == null)
            ResourcePoints.Add(new ResourcePoint(this, 2, (res, user, para) =>
                {
                    // A point with no capacity is refused outright. Otherwise an open door is
                    // granted at once, while a closed or moving door is asked to open and the
                    // caller gets false until a later call sees Opened. OpenDoor also sets
                    // KeepOpenDoor here.
                    if (res.Capacity <= 0)
                        return false;

                    if (Status == DoorStatusEnum.Opened)
                        return true;

                    OpenDoor();

                    return false;
                 },
                 (res, user, para) =>
                 {
                     if (res.Capacity <= 0)
                         return false;

                     if (Status == DoorStatusEnum.Opened)
                         return true;

                     OpenDoor();

                     return false;
                 },
                 (res, user, para) =>
                 {
                     // Users are matched by casting to Agv and comparing Name. The door is closed
                     // only when the releasing user is in the list and the door is not already
                     // Closed, and the callback returns true either way.
                     if (res.Users.Where(x => ((Agv)x).Name == ((Agv)user).Name).Count() > 0)
                     {
                         if (Status != DoorStatusEnum.Closed)
                         {
                             CloseDoor();
                         }
                     }
                     return true;
                 }));
            breakFlag = false;
            // Cancels the previous loop's token so that a repeated Init never leaves two loops
            // re-opening the same door.
            if (task != null)
                cancellationTokenSource.Cancel();
            // Each loop has its own counter. It keeps growing while KeepOpenDoor is false, so the
            // first open after the flag turns on can fire on the very next tick.
            double timeCnt = 0;
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            task = Task.Run(async () =>
            {
                while (true)
                {
                    // Passes true so that the periodic re-open does not itself change
                    // KeepOpenDoor; only CloseDoor or a direct OpenDoor call changes it.
                    if (KeepOpenDoor)
                    {
                        if (timeCnt >= OpenDoorInterval)
                        {
                            timeCnt = 0;
                            OpenDoor(true);
                        }
                    }

                    await Task.Delay(500);
                    timeCnt += 0.5;
                    // Checked after the delay, so a cancel from Delete or a new Init stops this
                    // loop within about half a second.
                    if (breakFlag || token.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }

        #region 协议接口

        /// <summary>
        /// 开门事件
        /// </summary>
        public event OpenDoorEventHandler OpenDoorProtocolEvent;
        public class OpenDoorEventArgs : EventArgs
        {
        }
        public delegate void OpenDoorEventHandler(object sender, OpenDoorEventArgs e);

        /// <summary>
        /// 关门事件
        /// </summary>
        public event CloseDoorEventHandler CloseDoorProtocolEvent;
        public class CloseDoorEventArgs : EventArgs
        {
        }
        public delegate void CloseDoorEventHandler(object sender, CloseDoorEventArgs e);

        /// <summary>
        /// 门状态改变事件
        /// </summary>
        public event DoorStatusEventHandler DoorStatusEvent;
        public class DoorStatusEventArgs : EventArgs
        {
            public string Status { get; set; }
		}
		public delegate void DoorStatusEventHandler(object sender, DoorStatusEventArgs e);

		#endregion

		/// <summary>
		/// 开门
		/// </summary>
		/// <param name="autoKeep">为true时不改变自动保持状态</param>
        public void OpenDoor(bool autoKeep = false)
        {
            // A direct open request (autoKeep false) turns on keep-open, which makes the Init loop
            // keep re-sending open until CloseDoor is called.
            if (!autoKeep)
                KeepOpenDoor = true;

            // An open request is ignored while the door reports Closing, though KeepOpenDoor may
            // still have been set above, so the loop retries it later.
            if (Status != DoorStatusEnum.Closing)
            {
                // Uses the virtual door only when the virtual simulator is allowed for this item,
                // simulation is enabled and the mode is not DigitalTwin. Otherwise it raises the
                // protocol event, and if DoorVirtual is null in the simulator branch nothing is
                // sent.
                if (!NotUseVirtualSim && Global.Instance.SimulatorMode != Global.SimulatorModeEnum.DigitalTwin && Global.Instance.SimulatorEnable)
                {
                    DoorVirtual?.OpenDoor();
                }
                else
                {
					OpenDoorProtocolEvent?.Invoke(this, new OpenDoorEventArgs());
                }
            }
        }

        public void CloseDoor()
        {
            // Keep-open is cleared even when the close below is skipped, so the periodic re-open
            // stops in every case.
            KeepOpenDoor = false;

            // A close request is ignored while the door reports Opening, and it uses the same
            // simulator-or-protocol choice as OpenDoor.
            if (Status != DoorStatusEnum.Opening)
            {
                if (!NotUseVirtualSim && Global.Instance.SimulatorMode != Global.SimulatorModeEnum.DigitalTwin && Global.Instance.SimulatorEnable)
                {
                    DoorVirtual?.CloseDoor();
                }
                else
                {
					CloseDoorProtocolEvent?.Invoke(this, new CloseDoorEventArgs());
                }
            }
        }

        #endregion

        /// <summary>
        /// For each added communication medium that has an event map for Door, this door is
        /// registered with it, and removed media unregister it. Items that are not ICommuMedia or
        /// have no map are skipped. Registration errors are traced, while unregistration errors are
        /// discarded.
        /// </summary>
        protected override void Commus_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.NewItems != null)
            {
                foreach (var c in e.NewItems)
                {
                    ICommuMedia cm = c as ICommuMedia;

                    if (cm != null)
                    {
                        try
                        {
                            EventMap<Door> em = CommuHelper.GetEventMap<Door>(cm);
                            if (em == null)
                                continue;

                            em.InnerRegister(this);
                        }
                        catch (Exception ex)
                        {
                            PublicAPI.Tools.trace($"{ex.Message}\r\n{ex.StackTrace}");
                        }
                    }
                }
            }

            if (e != null && e.OldItems != null)
            {
                foreach (var c in e.OldItems)
                {
                    ICommuMedia cm = c as ICommuMedia;

                    if (cm != null)
                    {
                        try
                        {
                            EventMap<Door> em = CommuHelper.GetEventMap<Door>(cm);
                            if (em == null)
                                continue;

                            em.InnerUnRegister(this);
                        }
                        catch { }
                    }
                }
            }
        }

        public override void Delete()
        {
            // Stops the keep-open loop before the base class removes the item, so no open commands
            // are sent for a deleted door.
            cancellationTokenSource?.Cancel();

            base.Delete();
        }

        public DoorVirtual DoorVirtual { get; set; }
        public override void StartSimulator()
        {
            // When the virtual simulator is not used for this door, neither a DoorVirtual is
            // created nor the base simulator started. An existing DoorVirtual is reused.
            if (!NotUseVirtualSim)
            {
                if (DoorVirtual==null)
                    DoorVirtual = new DoorVirtual(this);
                base.StartSimulator();
            }
        }
        public override void StopSimulator()
        {
            // Disposes and drops the virtual door so the next StartSimulator builds a fresh one,
            // then stops the base simulator regardless of NotUseVirtualSim.
            DoorVirtual?.Dispose();
            DoorVirtual = null;
            base.StopSimulator();
        }

        #region 属性编辑器

        /// <summary>
        /// In these static initializers the declaring type is Door. PropertyShow and PropertySave
        /// are declared before the dictionaries built from them, so static field order makes them
        /// exist before addPropertyDetail and addSavePropertyDetail run.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        public static Dispatch.PPT.PropertyDetailCollection PropertyShow { get; set; } = new Dispatch.PPT.PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, Dispatch.PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, Dispatch.PPT.PropertyDetail> addPropertyDetail(Dispatch.PPT.PropertyDetailCollection collection)
        {
            BaseItem.addPropertyDetail(collection);

            //  名称
            Dispatch.PPT.PropertyDetail pd = Dispatch.PPT.PPTHelper.PropertyAdd<Door, string>(collection, c => c.Name, CoreHelper.Map("名称"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = Dispatch.PPT.PPTHelper.PropertyAdd<Door, string>(collection, c => c.ImgPathOpened, CoreHelper.Map("开门图标"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            // Lists every file under DoorImages, including subfolders, in a picture selector. The
            // first selected path becomes the new image and the view is redrawn, while an empty
            // selection leaves the current path unchanged.
            pd.ButtonFunc = (obj, p) =>
            {
                Door door = obj as Door;
                Viewer.Asset.PictureSelecttor pictureSelecttor = new Viewer.Asset.PictureSelecttor();
                foreach (var item in System.IO.Directory.GetFiles($"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\DoorImages", "*.*", System.IO.SearchOption.AllDirectories))
                {
                    pictureSelecttor.ImagePaths.Add(item);
                }
                pictureSelecttor.Exit = (list) =>
                {
                    if (list.Count > 0)
                    {
                        door.ImgPathOpened = list[0];
                        door.View.SafeInvalidate();
                    }
                };
                pictureSelecttor.ShowDialog();
            };

            pd = Dispatch.PPT.PPTHelper.PropertyAdd<Door, string>(collection, c => c.ImgPathClosed, CoreHelper.Map("关门图标"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, p) =>
            {
                Door door = obj as Door;
                Viewer.Asset.PictureSelecttor pictureSelecttor = new Viewer.Asset.PictureSelecttor();
                foreach (var item in System.IO.Directory.GetFiles($"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\DoorImages", "*.*", System.IO.SearchOption.AllDirectories))
                {
                    pictureSelecttor.ImagePaths.Add(item);
                }
                pictureSelecttor.Exit = (list) =>
                {
                    if (list.Count > 0)
                    {
                        door.ImgPathClosed = list[0];
                        door.View.SafeInvalidate();
                    }
                };
                pictureSelecttor.ShowDialog();
            };

            // The resource owner's editor entries are appended after the door-specific ones, and
            // the combined map of the collection is returned.
            IResourceOwner.addPropertyDetail(collection);

            return collection.Map;
        }

        public static Dispatch.PPT.SavePropertyDetailCollection PropertySave { get; set; } = new Dispatch.PPT.SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, Dispatch.PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        public static Dictionary<string, Dispatch.PPT.SavePropertyDetail> addSavePropertyDetail(Dispatch.PPT.SavePropertyDetailCollection collection)
        {
            BaseItem.addSavePropertyDetail(collection);

            // Name, both image paths and Restrictions are saved to the file system here, after the
            // base item's entries and before the resource owner's.
            Dispatch.PPT.SavePropertyDetail pd = Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<Door, string>(collection, c => c.Name, "名称", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<Door, string>(collection, c => c.ImgPathOpened, "开门图标", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<Door, string>(collection, c => c.ImgPathClosed, "关门图标", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<Door, SmartArray<RestrictionType.IRestriction>>(collection, c => c.Restrictions, "限制", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            IResourceOwner.addSavePropertyDetail(collection);

            return collection.Map;
        }

        #endregion
    }
}
