/*
 * Groups a set of locked grid cells for one item or one AGV, keeping the cells, their bounding
 * rectangle and packed 64-bit keys; Network lazily picks the owning network from the route item,
 * AGV or item, and BoolCache1 lazily combines the extension bound flags.
 */
using AvalonDock.Layout;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Model.Navigation
{
    public class AreaLockCollection : IAreaLockCollection
    {

        BradeZo.Items.INetwork? network = null;
        public BradeZo.Items.INetwork? Network
        {
            get
            {
                // A non-null network is cached, so later changes to RouteItem, Agv, Item or the
                // flags are ignored; a null result is recomputed on every read.
                if (network != null) return network;
                else
                {
                    // RouteItem wins; otherwise the AGV's network is used if any AGV bound flag or
                    // IsExtensionPBSBound is set, else the item's network.
                    if (RouteItem != null) network = this.RouteItem.Path.Model.Network;
                    else if (Agv != null && (!(!IsAgvBound && !IsAgvExtendBound && !IsAgvPocketProtectBound) || this.IsExtensionPBSBound))
                        network = Agv.Network;
                    else
                    {
                        if (RouteItem != null) network = RouteItem.Path.Model.Network;
                        if (this.Item != null)
                            network = this.Item.Network;
                    }
                    return network;
                }
            }
            set
            {
                network = value;
            }
        }
        bool? boolCache1 = null;
        public bool BoolCache1
        {
            get
            {
                if (boolCache1 != null)
                    return boolCache1.Value;
                else
                {
                    // Computed on first read and never reset, so later flag changes are not
                    // reflected.
                    boolCache1 = (IsExtensionPBSBound || IsAgvPocketProtectBound) || IsAgvExtendBound;
                    return boolCache1.Value;
                }
            }
        }
        public HashSet<(int, int)> Areas { get; set; }
        public List<long> AreasCache { get; set; }
        public bool IsAgvBound { get; set; } = false;
        public IAgv? Agv { get; set; }
        public IResPoint? ResPoint { get; set; }
        public IItem? Item { get; set; }
        public bool IsAgvExtendBound { get; set; } = false;
        public bool IsAgvPocketProtectBound { get; set; } = false;
        public bool IsExtensionPBSBound { get; set; } = false;
        public bool NeedInsideTest { get; set; }
        public bool OnlyWithRotate { get; set; }
        public bool IsCargoAreaLock { get; set; }
        public Rect Bound { get; set; }

        public IRouteItem? RouteItem { get; set; }


        public AreaLockCollection(HashSet<(int, int)> areas, IItem item)
        {
            Areas = areas;
            // Bound and AreasCache are built once here; assigning Areas later updates neither.
            Bound = AreaList.GetBound2(areas);

            List<long> longList = new List<long>();
            foreach (var t in areas)
            {
                long l = 0;
                // Packing example: cell (3, -1) gives low half 0xFFFFFFFF via (uint)-1 and high
                // half 3, key 0x3FFFFFFFF; the uint cast stops the low half sign-extending.
                l = (uint)t.Item2;
                l |= (long)((ulong)t.Item1 << 32);
                longList.AddSorted(l);

            }
            AreasCache = longList;
            Item = item;
        }


        // 解锁agv区域用这个构造
        public AreaLockCollection(HashSet<(int, int)> areas, IAgv agv, IResPoint resPoint)
        {
            Areas = areas;
            Bound = AreaList.GetBound2(areas);

            List<long> longList = new List<long>();
            foreach (var t in areas)
            {
                long l = 0;
                l = (uint)t.Item2;
                l |= (long)((ulong)t.Item1 << 32);
                longList.AddSorted(l);

            }
            AreasCache = longList;
            Agv = agv;
            ResPoint = resPoint;
        }




    }
}
