/*
 * Represents a set of grid cells locked together by one AGV or one item. Each constructor stores
 * the cells and their bounding rectangle from AreaList.GetBound2. It also builds a list of the
 * cells packed into 64-bit keys, inserted through AddSorted. The network the lock belongs to is
 * resolved lazily from the route item, the bound AGV or the item, and is then kept. BoolCache1
 * likewise freezes a combination of the binding flags at its first read.
 */
using System.Collections.Generic;
using System.Windows;

namespace DalmeTo
{
    public class AreaLockCollection : IAreaLockCollection
    {
        public INetwork Network 
        {
            get
            { 
                // A non-null result is kept for later reads. A null result is retried on every
                // read, so setting RouteItem, the binding flags or Item later still takes effect
                // until a network is found.
                if(network == null)
                {
                    if (RouteItem != null)
                        network = RouteItem.Path.Network;
                    else if (Agv != null && (IsAgvBound || IsAgvExtendBound || IsAgvPocketProtectBound || IsExtensionPBSBound))
                        network = Agv.Network;
                    else
                    {
                        // Reached when there is no route item and the AGV is absent or has none of
                        // the four binding flags set; the item's network is then used if an item
                        // is present.
                        if (RouteItem != null)
                            network = RouteItem.Path.Network;
                        if (Item != null)
                            network = Item.Network;
                    }
                }
                return network;
            }
            set
            {
                network = value;
            }
        }
        public bool BoolCache1 
        {
            get
            {
                // Evaluated once, so changing IsExtensionPBSBound, IsAgvPocketProtectBound or
                // IsAgvExtendBound after the first read does not change the returned value.
                if (boolCache1 != null)
                    return boolCache1.Value;
                boolCache1 = IsExtensionPBSBound || IsAgvPocketProtectBound || IsAgvExtendBound;
                return boolCache1.Value;
            }
        }
        /// <summary>
        /// 占用区域
        /// </summary>
        public HashSet<(int, int)> Areas { get; set; }
        /// <summary>
        /// 用于快速试别，排序的Hashset
        /// </summary>
        public List<long> AreasCache { get; set; }
        /// <summary>
        /// 小车
        /// </summary>
        public IAgv Agv { get; set; }
        /// <summary>
        /// 货物
        /// </summary>
        public IItem Item { get; set; }
        /// <summary>
        /// 是否是AGV自己站在里面，用这个的原因是：AGV在出减速点后，会延时一秒再标记外墙区域锁
        /// </summary>
        public bool NeedInsideTest { get; set; }
        /// <summary>
        /// 只有转向时占用的
        /// </summary>
        public bool OnlyWithRotate { get; set; }
        /// <summary>
        /// 是否是减速区产生的货物区域锁
        /// </summary>
        public bool IsCargoAreaLock { get; set; }
        /// <summary>
        /// 占用资源点
        /// </summary>
        public IResPoint ResPoint { get; set; }
        /// <summary>
        /// 区域锁的Bound
        /// </summary>
        public Rect Bound { get; set; }
        /// <summary>
        /// 是否被AGV绑定
        /// </summary>
        public bool IsAgvBound { get; set; } = false;
        /// <summary>
        /// 是否被Agv减速区绑定
        /// </summary>
        public bool IsAgvExtendBound { get; set; } = false;
        /// <summary>
        /// 是否被ExtensionPBS碰撞域绑定
        /// </summary>
        public bool IsAgvPocketProtectBound { get; set; } = false;
        /// <summary>
        /// 是否是运行过程中ExtensionPBSAreaLock
        /// </summary>
        public bool IsExtensionPBSBound { get; set; } = false;
        /// <summary>
        /// 路线项
        /// </summary>
        public IRouteItem RouteItem { get; set; }


        private INetwork network = null;
        private bool? boolCache1 = null;






        /// <summary>
        /// 小车/减速提供AreaLock
        /// </summary>
        public AreaLockCollection(HashSet<(int, int)> areas, IItem item)
        {

            Areas = areas;
            Bound = AreaList.GetBound2(areas);
            var cache = new List<long>();
            foreach (var area in areas)
            {
                long key = 0;
                // Item2 goes through uint so a negative value fills only the low 32 bits; without
                // that cast its sign extension would overwrite Item1 in the OR. Example: (2, -1)
                // packs to 0x00000002FFFFFFFF.
                key = (long)(uint)area.Item2;
                key |= (long)area.Item1 << 32;
                cache.AddSorted(key);
            }
            AreasCache = cache;
            Item = item;
        }
        public AreaLockCollection(HashSet<(int, int)> areas, IAgv agv, IResPoint resPoint)
        {

            // Uses the same packing as the item constructor. Item stays null here, so Network
            // falls back to the AGV only when one of the binding flags is set.
            Areas = areas;
            Bound = AreaList.GetBound2(areas);
            var cache = new List<long>();
            foreach (var area in areas)
            {
                long key = 0;
                key = (long)(uint)area.Item2;
                key |= (long)area.Item1 << 32;
                cache.AddSorted(key);
            }
            AreasCache = cache;
            Agv = agv;
            ResPoint = resPoint;
        }
    }
}
