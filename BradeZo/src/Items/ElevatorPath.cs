/*
 * Represents a path segment tied to an elevator. Its view is excluded from saving, and on load it
 * resolves the stored ElevatorID to an Elevator in the current network and links the two both
 * ways. It also rebuilds the view's forbidden-vehicle list from saved names. The StationType
 * property keeps the path in exactly one station type's path list.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BradeZo.Items
{
    public class ElevatorPath : Item, IPathModel, INeedAckItem
    {
        public double PathAdditionRatio { get; set; } = 1;

        public Guid ElevatorID { get; set; } = Guid.Empty;

        private StationType stationTypePrev = null;
        private StationType stationType = null;

        /// <summary>
        /// 是否需要通知
        /// </summary>
        public bool NeedAck { get; set; } = false;

        public ElevatorPath()
        {
            View = new ElevatorPathView();
            View.Model = this;
			// Both constructors mark the view DontSave, so the path's view is not written out with
			// the rest of the view.
			View.DontSave = true;
        }

        public ElevatorPath(Point p1, Point p2)
        {
            View = new ElevatorPathView(p1, p2);
            View.Model = this;
            View.DontSave = true;
        }

        /// <summary>
        /// 梯控可以给这个赋值
        /// </summary>
        public Elevator BelongElevator { get; set; }

        /// <summary>
        /// Clears and rebuilds ForbiddenAgvs from the saved names once all items are loaded,
        /// matching by Agv name; a name with no matching Agv is silently dropped.
        /// </summary>
        public override void AllLoaded()
        {
            IPath ViewPath = View as IPath;
            ViewPath.ForbiddenAgvs.Clear();
            foreach (string name in ViewPath.ForbiddenAgvsString)
            {
                Agv agv = Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault();
                if (agv != null)
                    ViewPath.ForbiddenAgvs.Add(agv);
            }

            base.AllLoaded();
        }

        /// <summary>
        /// 转弯限速系数列表
        /// </summary>
        public List<double> ConveyorLimitRatios { get; set; } = null;

        /// <summary>
        /// 专用线路的速度
        /// </summary>
        public double AgvSpeed { get; set; } = 3;

        /// <summary>
        /// 加载之后回调
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();

            // An empty ID means no elevator link; otherwise the first item in the current network
            // with that ID is used, but only if it is an Elevator.
            if (ElevatorID != Guid.Empty)
            {
                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => x.ID == ElevatorID).FirstOrDefault();
                if (item != null && item as Elevator != null)
                {
                    this.BelongElevator = item as Elevator;
                    // Sets the back link so the elevator also knows this path; both links are made
                    // only here, after load.
                    this.BelongElevator.BelongPathPrev = this;
                }
            }
        }

        public StationType StationType
        {
            get { return stationType; }

            // stationTypePrev remembers the last value so that setting null or another type can
            // remove this path from the station type it was added to.
            set
            {
                // For example, setting type A adds the path to A; setting B removes it from A and
                // adds it to B; setting B again adds nothing; setting null removes it from B.
                stationType = value;
                if (stationType == null)
                {
                    if (stationTypePrev != null)
                        stationTypePrev.Paths.Remove(this);
                }
                else if (!ReferenceEquals(stationType, stationTypePrev))
                {
                    if (stationTypePrev != null)
                        stationTypePrev.Paths.Remove(this);
                    stationType.Paths.Add(this);
                }

                stationTypePrev = stationType;
            }
        }

        /// <summary>
        /// 特殊连接，专用线路 点
        /// </summary>
        public double SpecialFittingThreshold { get; set; } = -1;

        /// <summary>
        /// 方向设置
        /// </summary>
        public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;

        #region 属性编辑器

        /// <summary>
        /// The editor shows only the Item and path-model properties.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        public static Dispatch.PPT.PropertyDetailCollection PropertyShow { get; set; } = new Dispatch.PPT.PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, Dispatch.PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, Dispatch.PPT.PropertyDetail> addPropertyDetail(Dispatch.PPT.PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);

            IPathModel.addPropertyDetail(collection);

            return collection.Map;
        }


        public static Dispatch.PPT.SavePropertyDetailCollection PropertySave { get; set; } = new Dispatch.PPT.SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, Dispatch.PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        public static Dictionary<string, Dispatch.PPT.SavePropertyDetail> addSavePropertyDetail(Dispatch.PPT.SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);

            IPathModel.addSavePropertyDetail(collection);

            // ElevatorID is saved so that Loaded can find the elevator again.
            Dispatch.PPT.SavePropertyDetail pd = Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<ElevatorPath, Guid>(collection, c => c.ElevatorID, "ElevatorID", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            return collection.Map;
        }

        #endregion
    }

}
