/*
 * Keeps route reservation bookkeeping for agvs: extension methods on IRoute record the unfinished
 * route items on their paths and take sequence locks on their stations, and BlockReason records
 * why a route could not be reserved further. LockVirtualRouteWith and LockSLock both hold
 * lockRouteSplitLock, so concurrent calls of either run one at a time. A BlockReason is filled
 * through chained Set methods and turned into JSON and back, with stations and agvs found again by
 * name through API. GetBlockAgvs and the text methods then branch on Suppose to pick which fields
 * matter. TempletePathRatioCache holds one agv's progress records, keyed by path and entry
 * station.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// 加锁保护其他
        /// </summary>
        public static readonly object lockRouteSplitLock = new object();

        /// <summary>
        /// 本身的路径加入此范围集合 
        /// </summary>
        public static SmartArray<IAreaLockCollection> AreaLockCollections { get; set; } = new();

        /// <summary>
        /// 虚拟 路径加入此范围集合
        /// </summary>
        public static SmartArray<IAreaLockCollection> VirtualAreaLockCollections { get; set; } = new();

        public static readonly object _lockControlArea = new object();

      

        /// <summary>
        /// 路由-为已经添加的区域保护添加后续禁止通行信息
        /// </summary>
        /// <param name="route"></param>
        /// <param name="nextTarget">阻塞原因为下一个路径，则需要设置可以通行到达</param>
        public static void LockVirtualRouteWith(this IRoute route,bool nextTarget = false)
        {
            // For each unfinished item, adds a VirtualRouteWith entry carrying nextTarget to the
            // VirtualRouteWiths list of that item's path. A null route or a route with no items
            // returns at once.
            if (route == null || route.Count == 0) return;

            // Locks the same object as LockSLock, so path markings and station sequence locks are
            // never updated by the two methods at the same time.
            lock(lockRouteSplitLock)
            {
                route.Routes.Foreach(routeItem =>
                {
                    // Completed items are skipped. The callback returns false on every path
                    // through it.
                    if (routeItem.Completed) return false;

                    // An entry counts as already present when its RouteItem matches this item
                    // through EqualsWithCloneFrom, so calling twice for the same route adds one
                    // entry per path, not two. Null entries and entries without a RouteItem never
                    // match.
                    if (!routeItem.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem)==true).Any())
                    {
                        // NextTarget is stored only when the entry is new; an existing entry keeps
                        // the flag it was created with.
                        routeItem.Path.VirtualRouteWiths.Add(new VirtualRouteWith { RouteItem = routeItem, NextTarget = nextTarget });
                        if (Global.Instance.ShowRouteWithTag)
                        {
                            routeItem?.Path?.SafeInvalidate();
                        }
                    }
                    return false;
                });
            }
        }



        /// <summary>
        /// 路由-顺序锁 Lock
        /// </summary>
        /// <param name="route"></param>
        public static void LockSLock(this IRoute route)
        {
            // Takes a sequence lock on the resource points of the stations the unfinished part of
            // the route passes: the entry station of the first unfinished item, then the exit
            // station of each unfinished item. Example: with unfinished items A→B then B→C
            // visited, A, B and C are locked.
            if (route == null || route.Count == 0) return;

            // Stays true until the first unfinished item is reached, so completed items at the
            // head of the route never have their entry station locked.
            bool first = true;
            IAgv sAgv = route.Agv;
            lock(lockRouteSplitLock)
            {
                // The route's sequence lock is created once for the route's agv and reused on
                // later calls, so repeated calls lock points with the same ISLock object.
                if(route.CurSLock==null)
                    route.CurSLock = SLockHelper.SLockFactory(sAgv);
                route.Routes.Foreach(routeItem =>
                 {
                     if (routeItem.Completed)return false;
                     
                     if (first)
                     {
                         first = false;

                         // Only the first unfinished item contributes its entry station; later
                         // items contribute only their exit station.
                         var inSta = routeItem.InStation;
                         inSta.ResPoint.SLock_Lock(route.CurSLock);

                     }
                     var outSta = routeItem.OutStation;
                     outSta.ResPoint.SLock_Lock(route.CurSLock);

                     return false;
                 });
            }
        }
        
        /// <summary>
        /// Why a route cannot be reserved further. The kernel sends the same causes as integers
        /// (CallWaitingChangedAsync), in the order of SupposeStringMapping; the two lock kinds
        /// that AreaLockLinesDetect reports are bits above them.
        /// </summary>
        public enum Suppose
        {
            /// <summary>
            /// Ok and None share the value 0, so a test against None also matches Ok. From ByAgv
            /// the members count up from 1 to ManualTraffic at 17, and CaseBypassStation is fixed
            /// at 20.
            /// </summary>
            None = 0, Ok = 0,
            ByAgv, ByAreaLock, ByBlockAgv, ByResPointOccupy, BySLock, ByUsedPocket, ByVirtualAreaLock, PathUnavailable,
            ByResourcePointOccupy, ByVirtualPath, ByControlArea, ByCheckPoint, ByMaxSegmentLength, ByMaxSegmentRouteCount,
            ByRotateAreaProtect, ByFlowControl, ManualTraffic, CaseBypassStation = 20,
            ByCircleLock = 256, BySingleLock = 512
        }

        /// <summary>
        /// 阻塞原因
        /// </summary>
        public class BlockReason : IBlockReason
        {
            /// <summary>
            /// Writes the cause, the Ignore flag, station marks, the agv name and the route item
            /// ID. Each absent reference becomes a JSON null. The lists, path, control area and
            /// pocket are not written.
            /// </summary>
            public JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Suppose", Suppose));
                jobj.Add(new JProperty("Ignore", Ignore));
                jobj.Add(new JProperty("LastCanRouteStation", LastCanRouteStation?.Mark ));
                jobj.Add(new JProperty("Agv",Agv?.Name));
                jobj.Add(new JProperty("RouteItem", RouteItem?.ID ));
                jobj.Add(new JProperty("Station", Station?.Mark ));
                return jobj;
            }

            /// <summary>
            /// Rebuilds references by name through API.GetStation and API.GetAgv. Absent keys, and
            /// Agv or Station keys whose text is empty or a JSON null, leave the property
            /// unchanged.
            /// </summary>
            public void Deserialize(IAgv agv, JObject jobj)
            {
                // Ignore is read without a presence check, so the key must be in the object.
                Ignore = jobj["Ignore"].ToObject<bool>();
                // Suppose is read back through its integer value; a cause the shell does not
                // know (the kernel has a few more) reads as None.
                if (jobj["Suppose"] != null)
                    Suppose = Enum.IsDefined(typeof(Suppose), jobj["Suppose"].ToObject<int>()) ? (Suppose)jobj["Suppose"].ToObject<int>() : Suppose.None;
                if (jobj["LastCanRouteStation"] != null)
                    LastCanRouteStation = API.GetStation(jobj["LastCanRouteStation"].ToObject<string>());
                if (jobj["Agv"] != null && !string.IsNullOrEmpty(jobj["Agv"].ToString()))
                    Agv = API.GetAgv(jobj["Agv"].ToObject<string>());
                if (jobj["Station"] != null && !string.IsNullOrEmpty(jobj["Station"].ToString()))
                    Station = API.GetStation(jobj["Station"].ToObject<string>());

                if (jobj["RouteItem"] != null && !string.IsNullOrEmpty(jobj["RouteItem"].ToString()))
                {
                    // RouteItem is resolved only when RouteItemParent also names an agv. That
                    // agv's CacheRoute is searched for an item whose ID text equals the stored
                    // text. A missing cached route leaves RouteItem unchanged, and no match sets
                    // it to null.
                    if(jobj["RouteItemParent"] != null && !string.IsNullOrEmpty(jobj["RouteItemParent"].ToString()))
                    {
                        var parentAgv = API.GetAgv(jobj["RouteItemParent"].ToObject<string>());
                       if(parentAgv.CacheRoute!=null)
                           RouteItem= parentAgv.CacheRoute.Routes.Where(x=>x.ID.ToString()== jobj["RouteItem"].ToObject<string>()).FirstOrDefault();
                    }
                }
            }

            /// <summary>
            /// AreaLocks and SLocks get new lists holding the same elements, but OtherSupposes is
            /// the same list instance, so AddOtherSuppose on the copy also changes the original.
            /// RotateAreaLocks, ResourcePoint and Ignore are not carried over and keep their
            /// defaults in the copy.
            /// </summary>
            public IBlockReason Clone()
            {
              
                BlockReason newObj= new BlockReason();
                newObj.Agv = Agv;
                newObj.AreaLocks = AreaLocks == null ? null : AreaLocks.ToList();
                newObj.Suppose = Suppose;
                newObj.Pocket = Pocket;
                newObj.RouteItem = RouteItem;
                newObj.Path = Path;
                newObj.ControlArea = ControlArea;
                newObj.Station = Station;
                newObj.SLocks = SLocks == null ? null : SLocks.ToList();
                newObj.LastCanRouteStation = LastCanRouteStation;
                newObj.OtherSupposes = OtherSupposes;
                    return newObj;
            }

            /// <summary>
            /// Compares only Suppose, Agv and Path, the last two by reference. Unlike Same, which
            /// checks LastCanRouteStation, two reasons for one cause at different stations count as
            /// equal here when agv and path match.
            /// </summary>
            public bool IsSame(IBlockReason other)
            {
                if (other == null) return false;
                if (other.Suppose != this.Suppose) return false;
                if (other.Agv != this.Agv) return false;
                if (other.Path != this.Path) return false;
                return true;
            }
            /// <summary>
            /// 由于阻塞，本条路径无法进行
            /// </summary>
            public List<IAgv> GetBlockAgvs(IAgv self)
            {
                // Picks the blocking agvs by cause. ByAgv, ByBlockAgv, ByResPointOccupy and
                // ByUsedPocket give the single Agv. The lock causes give the owners of AreaLocks,
                // SLocks or RotateAreaLocks. Control and flow causes give the area's hit and
                // target agvs. Causes with empty branches give an empty list.
                List<IAgv> blockAgvs = new List<IAgv>();
                if (this.Suppose == Suppose.None) return blockAgvs;

                if (this.Suppose == Suppose.ByAgv)
                {
                    blockAgvs.Add(Agv);
                }
                else if (this.Suppose == Suppose.ByCheckPoint)
                {
                }
                else if (this.Suppose == Suppose.ByMaxSegmentLength)
                {
                }
                else if (this.Suppose == Suppose.CaseBypassStation)
                {
                }
                else if (this.Suppose == Suppose.ByMaxSegmentRouteCount)
                {

                }
                else if (this.Suppose == Suppose.ByAreaLock)
                {
                    if (AreaLocks?.Count > 0)
                    {
                        foreach (var i in AreaLocks)
                        {
                            blockAgvs.Add(i?.Agv);
                        }
                    }
                }
                else if (this.Suppose == Suppose.ByBlockAgv)
                {
                    blockAgvs.Add(Agv);
                }
                else if (this.Suppose == Suppose.ByResPointOccupy)
                {
                    blockAgvs.Add(Agv);
                }
                else if (this.Suppose == Suppose.BySLock)
                {
                    if (SLocks?.Count > 0)
                    {
                        foreach (var i in SLocks)
                        {
                            blockAgvs.Add(i?.Agv);
                        }
                    }
                }
                else if (this.Suppose == Suppose.ByUsedPocket)
                {
                    blockAgvs.Add(Agv);
                }
                else if (this.Suppose == Suppose.ByVirtualAreaLock)
                {
                    if (AreaLocks?.Count > 0)
                    {
                        foreach (var i in AreaLocks)
                        {
                            blockAgvs.Add(i?.Agv);
                        }
                    }
                }
                else if (this.Suppose == Suppose.PathUnavailable)
                {
                }
                else if (this.Suppose == Suppose.ByResourcePointOccupy)
                {
                }
                else if (this.Suppose == Suppose.ByVirtualPath)
                {
                }
                else if (this.Suppose == Suppose.ManualTraffic)
                {
                }
                else if (this.Suppose == Suppose.ByControlArea)
                {
                    // ControlArea is read here without a null check, so for ByControlArea it must
                    // have been set with SetControlArea. The ByFlowControl branch below yields no
                    // agvs when the area is missing.
                    blockAgvs.AddRange(ControlArea.HitAgvs.ToList());
                    blockAgvs.AddRange(ControlArea.AsTargetAgvs.ToList());
                }
                else if (this.Suppose == Suppose.ByFlowControl)
                {
                    if(ControlArea != null)
                    {
                        blockAgvs.AddRange(ControlArea.HitAgvs.ToList());
                        blockAgvs.AddRange(ControlArea.AsTargetAgvs.ToList());
                    }
                }


                else if (this.Suppose == Suppose.ByRotateAreaProtect)
                {
                    if (RotateAreaLocks?.Count > 0)
                    {
                        foreach (var i in RotateAreaLocks)
                        {
                            blockAgvs.Add(i?.Agv);
                        }
                    }
                }
                // Nulls, the asking agv and repeats are dropped. Example: AreaLocks owned by A, A,
                // self and one lock with no agv yield just [A].
                return blockAgvs.Where(x => x != null && x != self).Distinct().ToList();
            }
              
            /// <summary>
            /// Display text per cause. ToShortString and ToString read it through the indexer, so
            /// the current Suppose must be a key here.
            /// </summary>
            public static Dictionary<Suppose,string> SupposeStringMapping = new Dictionary<Suppose, string>()
            {
                {Suppose.None,"" },
                {Suppose.ByAgv,"空闲的Agv" },
                {Suppose.ByAreaLock,"区域干涉" },
                {Suppose.ByBlockAgv,"阻塞的Agv" },
                {Suppose.ByResPointOccupy,"资源点占用" },
                {Suppose.BySLock,"顺序锁" },
                {Suppose.ByUsedPocket,"口袋保护"},
                {Suppose.ByVirtualAreaLock,"虚拟区域干涉" },
                {Suppose.PathUnavailable,"路径暂时不可用" },
                {Suppose.ByResourcePointOccupy,"系统资源点占用" },
                {Suppose.ByVirtualPath,"虚拟路径"},
                {Suppose.ByControlArea,"交管区域"},
                {Suppose.ByCheckPoint,"检查点分割路径" },
                {Suppose.ByMaxSegmentLength,"由于最大长度主动分段"},
                {Suppose.ByMaxSegmentRouteCount,"由于最大路径数量主动分段" },
                {Suppose.ByRotateAreaProtect,"旋转区域保护算法" },
                {Suppose.ByFlowControl,"流量管制"},
                {Suppose.ManualTraffic,"手动交管"},
                {Suppose.CaseBypassStation,"由于绕路必经点"},
            };
            public string ToShortString()
            {
                // None, and Ok as the same value, give an empty string.
                if (this.Suppose == Suppose.None) return "";
                return $"{SupposeStringMapping[this.Suppose]}";
            }
            public override string ToString()
            {
             
                if (this.Suppose == Suppose.None) return "";
                // The cause text goes on the first line, and the GetSupposeParameters lines go in
                // brackets on the next.
                return $"阻塞 - 原因:{SupposeStringMapping[this.Suppose]} \r\n参数: [{GetSupposeParameters()}]";
            }

            /// <summary>
            /// Builds one line per relevant detail of the cause, appends the route item, drops
            /// empty lines and joins the rest with Environment.NewLine. Example: ByAreaLock with
            /// two locks held by one agv gives a single Agv line after Distinct, plus a RouteItem
            /// line when RouteItem is set. CaseBypassStation has no branch, so only the RouteItem
            /// line can appear.
            /// </summary>
            public string GetSupposeParameters()
            {
                List<string> objCs = new List<string>();
                if (this.Suppose == Suppose.None) return "";
                if (this.Suppose == Suppose.ByAgv)
                {
                    objCs.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByCheckPoint)
                {
                    objCs.Add(string.Format("Station:{0}", Station?.MarkPointValueMirror?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByMaxSegmentLength)
                {
                    objCs.Add(string.Format("Station:{0}", Station?.MarkPointValueMirror?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByMaxSegmentRouteCount)
                {
                    objCs.Add(string.Format("Station:{0}", Station?.MarkPointValueMirror?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByAreaLock)
                {
                    if (AreaLocks?.Count > 0)
                    {
                        foreach (var i in AreaLocks)
                        {
                            objCs.Add(string.Format("Agv:{0}", i?.Agv?.Name?.ToSafeString()));
                        }
                        objCs = objCs.Distinct().ToList();
                    }
                }
                else if (this.Suppose == Suppose.ByBlockAgv)
                {
                    objCs.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByResPointOccupy)
                {
                    objCs.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
                    objCs.Add(string.Format("Station:{0}", Station?.MarkPointValueMirror?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.BySLock)
                {
                    if (SLocks?.Count > 0)
                    {
                        foreach (var i in SLocks)
                        {
                            objCs.Add(string.Format("Agv:{0}", i?.Agv?.Name?.ToSafeString()));
                        }
                        objCs = objCs.Distinct().ToList();
                    }
                }
                else if (this.Suppose == Suppose.ByUsedPocket)
                {
                    objCs.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByVirtualAreaLock)
                {
                    if (AreaLocks?.Count > 0)
                    {
                        foreach (var i in AreaLocks)
                        {
                            objCs.Add(string.Format("Agv:{0}", i?.Agv?.Name?.ToSafeString()));
                        }
                        objCs = objCs.Distinct().ToList();
                    }
                }
                else if (this.Suppose == Suppose.PathUnavailable)
                {
                    objCs.Add(string.Format("Path:{0}", Path?.DefaultName?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByResourcePointOccupy)
                {
                    objCs.Add(string.Format("Object:{0}",ResourcePoint?.Parent?.ToSafeString()));
                }
                else if (this.Suppose == Suppose.ByVirtualPath)
                {
                    objCs.Add(string.Format("Object:{0}", RouteItem?.Path?.DefaultName?.ToSafeString()));
                }
                else if(this.Suppose== Suppose.ByControlArea)
                {
                    objCs.Add(string.Format("ControlArea:{0}", ControlArea?.Name));
                }
                else if (this.Suppose == Suppose.ByFlowControl)
                {
                    objCs.Add(string.Format("ControlArea:{0}", ControlArea?.Name));
                }
                else if (this.Suppose == Suppose.ManualTraffic)
                {
                    // ManualTraffic shows Station.Mark, where the station causes above show
                    // MarkPointValueMirror. A missing station leaves the value after the label
                    // empty.
                    objCs.Add(string.Format("FromSta:{0}", Station == null?"":Station.Mark));
                }
                else if (this.Suppose == Suppose.ByRotateAreaProtect)
                {
                    if (RotateAreaLocks?.Count > 0)
                    {
                        foreach (var i in RotateAreaLocks)
                        {
                            objCs.Add(string.Format("Agv:{0}", i?.Agv?.Name?.ToSafeString()));
                        }
                        objCs = objCs.Distinct().ToList();
                    }
                   
                }
                // Without a RouteItem an empty string is added, and the filter below removes it,
                // so no blank line is left.
                objCs.Add(RouteItem!=null?
                $"RouteItem:{RouteItem?.ToString()}":"");
                objCs = objCs.Where(x => x != "").ToList();
                return string.Join(Environment.NewLine,objCs);
            }
            

            /// <summary>
            /// Two reasons match when their causes are equal and they name the same
            /// LastCanRouteStation by reference, both null included. Agv, Path and the lists are
            /// not compared.
            /// </summary>
            public bool Same(IBlockReason other)
            {
                if (this == null ) return false;
                if (this.Suppose == null ) return false;
                if (other == null) return false;
                if (other.Suppose == null) return false;

                if (this.Suppose == other?.Suppose)
                {
                    if (this.LastCanRouteStation == other?.LastCanRouteStation)
                        return true;
                }
                return false;
            }

            public bool Ignore { get; set; }
            public Suppose Suppose { get; set; } = Suppose.None;

              /// <summary>
              /// Extra causes collected by AddOtherSuppose next to the main Suppose. It starts
              /// empty and is not read by GetBlockAgvs, the text methods or Serialize.
              /// </summary>
              public List<Suppose> OtherSupposes { get; set; } = new List<Suppose>();
            /// <summary>
            /// 选择该站点可以行驶到，但是此站点不行
            /// </summary>
            public Model.Interface.IStation LastCanRouteStation { get; set; }

            public Items.IResourcePoint ResourcePoint { get; set; }

            public IAgv Agv { get; set; } = null;
              
            /// <summary>
            /// The owners of these collections are the blocking agvs for both ByAreaLock and
            /// ByVirtualAreaLock. RotateAreaLocks fills that role for ByRotateAreaProtect.
            /// </summary>
            public List<IAreaLockCollection> AreaLocks { get; set; }
            public List<IAreaLockCollection> RotateAreaLocks { get; set; }
              
            public List<ISLock> SLocks { get; set; }

            public Items.ControlArea ControlArea { get; set; }

            /// <summary>
            /// 是否较准
            /// </summary>
            public bool Result()
            {
                return true;
            }
            public IRouteItem RouteItem { get; set; } = null;

            public IPath Path { get; set; } = null;
            public Model.Interface.IStation Station { get; set; } = null;
              
            public IPocketLines Pocket { get; set; } = null;
            /// <summary>
            /// Each setter stores its value and returns the same instance, so a reason can be built
            /// in one chained expression such as SetSuppose(Suppose.ByAgv).SetAgv(agv).
            /// </summary>
            public IBlockReason AddOtherSuppose(Suppose otherSuppose)
            {
                // Repeats are kept: adding ByAgv twice stores two entries.
                OtherSupposes.Add(otherSuppose);
                return this;
            }

            public IBlockReason SetResourcePoint(Items.IResourcePoint resourcePoint)
            {
                ResourcePoint = resourcePoint;
                return this;
            }
            public IBlockReason SetControlArea(Items.ControlArea controlArea)
            {
                ControlArea = controlArea;
                return this;
            }

            public IBlockReason SetPocket(IPocketLines pocket)
            {
                Pocket = pocket;
                return this;
            }
            public IBlockReason SetIgnore(bool ignore)
            {
                Ignore = ignore;
                return this;
            }

            public IBlockReason SetLastCanRouteStation(Model.Interface.IStation station)
            {
                LastCanRouteStation = station;
                return this;
            }


            public IBlockReason SetSuppose(Suppose suppose)
            {
                Suppose = suppose;
                return this;
            }
            public IBlockReason SetSLocks(List<ISLock> slocks)
            {
                SLocks = slocks;
                return this;
            }
            public IBlockReason SetAgv(IAgv agv)
            {
                Agv = agv;
                return this;
            }

            public IBlockReason SetRouteItem(IRouteItem routeItem)
            {
                RouteItem = routeItem;
                return this;
            }

            public IBlockReason SetPath(IPath path)
            {
                Path = path;
                return this;
            }

            public IBlockReason SetStation(Model.Interface.IStation station)
            {
                Station = station;
                return this;
            }

            public IBlockReason SetAreaLocks(List<IAreaLockCollection> areaLocks)
            {
                AreaLocks = areaLocks;
                return this;
            }
            public IBlockReason SetRotateAreaLocks(List<IAreaLockCollection> areaLocks)
            {
                RotateAreaLocks = areaLocks;
                return this;
            }

          
        }

       
        #region 路由阻塞流量控制管制策略
        /// <summary>
        /// 管制模板 
        /// 针对于区域内的管制组合策略
        /// 满流量:不允许通行
        /// 限流量 ：模板的数量限制，超出即堵塞且等待刷新，剩余数必须等于【下一个可行点的区域】的数量
        /// 开始计数：当Agv出地图范围即重设
        /// </summary>
        public class TempletePathRatio
        {
            /// <summary>
            /// 路径
            /// </summary>
            public IPath Path { get; set; }
            /// <summary>
            /// 起点站点
            /// </summary>
            public Model.Interface.IStation InStation { get; set; }
            /// <summary>
            /// 默认0 表示未被任何Agv使用滚动条
            /// </summary>
            public int CurRatio { get; set; } = 0;

            /// <summary>
            /// 终点站点
            /// </summary>
            public Model.Interface.IStation OutStation { get; set; }
        }

        /// <summary>
        /// 保存一个Agv针对于一条路径的执行进度条缓存
        /// 当Agv断开连接后，这份缓存记录的Ratio信息没有意义
        /// </summary>
        public partial class TempletePathRatioCache : IDisposable
        {
            /// <summary>
            /// GetRatio searches these records in order. If two records share a path and entry
            /// station, the first one is returned.
            /// </summary>
            public SmartArray<TempletePathRatio> Ratios { get; set; } = new SmartArray<TempletePathRatio>();
            public TempletePathRatioCache(IAgv agv)
            {
                Parent = agv;
            }
            public IAgv Parent { get; set; }


            public TempletePathRatio GetRatio(Items.IPathDir pathDir)
            {
                // A null pathDir returns null without searching.
                if (pathDir == null) return null;
                return GetRatio(pathDir.Path, pathDir.InStation);
            }

            public TempletePathRatio GetRatio(IPath path, Model.Interface.IStation inStation)
            {
                // Both Path and InStation are matched by reference, so the same path entered from
                // its other end is a separate record. Returns null when nothing matches.
                var ratio = Ratios.Where(x => x?.Path == path && x?.InStation == inStation).FirstOrDefault();
                return ratio;
            }
            /// <summary>
            /// 重设路径上的比例
            /// </summary>
            /// <param name="pathDir"></param>
            public void ResetRatio(Items.IPathDir pathDir)
            {
                var currentRatio = GetRatio(pathDir);
                // If no record exists for that path and direction, nothing is created. An existing
                // record's CurRatio goes back to 0, its initial value.
                if (currentRatio != null) currentRatio.CurRatio = 0;
            }
        }
        #endregion
    }
}
