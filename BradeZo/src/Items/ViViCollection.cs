/*
 * Holds the working state of one navigation search: the candidate IViViItem list, the agv, the
 * source and destination marks, counters and limits. Every instance adds itself to the static
 * ViViCollections registry when constructed. Dispose removes it from that registry and empties its
 * lists. Removal takes two steps: Remove only flags and counts an item, and ClearAll later drops
 * every flagged item from ViVis. This lets items be marked while ViVis is being iterated.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
namespace BradeZo.Items
{
    public class ViViCollection : IViViCollection, IDisposable
    {
        /// <summary>
        /// 运行过程的相对路径
        /// </summary>
        public List<IViViItem> ViVis { get; set; } = new List<IViViItem>();
        public IAgv Agv { get; set; }
        /// <summary>
        /// 是否第一次调用,第一次需要加速
        /// </summary>
        public bool FirstNavigate { get; set; } = false;
        /// <summary>
        /// 生成序列号
        /// </summary>
        public int GenerateNumber { get; set; } = 0;
        /// <summary>
        /// 极值区域锁定次数
        /// </summary>
        public int CalcAreaLockCount { get; set; }
        /// <summary>
        /// 货物区域锁定次数
        /// </summary>
        public int CalcCargoAreaLockCount { get; set; }
        /// <summary>
        /// 计算比值次数
        /// </summary>
        public int CalcRatioDistCount { get; set; } = 0;
        /// <summary>
        /// 移除计数
        /// </summary>
        public int RemoveViVisCount { get; set; } = 0;
        /// <summary>
        /// 按层统计中结果数量
        /// </summary>
        public List<(int, double)> EveryDepthViVisCount { get; set; } = new List<(int, double)>();
        /// <summary>
        /// 来源标记
        /// </summary>
        public string SrcMark { get; set; }
        /// <summary>
        /// 目的标记
        /// </summary>
        public string DestMark { get; set; }
        /// <summary>
        /// 所用时间
        /// </summary>
        public double CostTime { get; set; } = -1;
        /// <summary>
        /// 是否取消了导航
        /// </summary>
        public bool Cancel { get; set; } = false;
        /// <summary>
        /// An object for callers to lock on; no method in this class takes it itself.
        /// </summary>
        public object Lock { get; set; } = new object();
        public IStation DestSta { get; set; }
        public List<IPocketLines> SrcBelongPockets { get; set; } = new List<IPocketLines>();
        public List<IPocketLines> DestBelongPockets { get; set; } = new List<IPocketLines>();
        /// <summary>
        /// 目的节点
        /// </summary>
        public int DestNode { get; set; } = -1;
        /// <summary>
        /// 当前深度
        /// </summary>
        public int CurrentDepth { get; set; } = 0;
        public Agv.INavigateCache Cache { get; set; }
        /// <summary>
        /// 允许最大时间
        /// </summary>
        public double MaxNavigateTime { get; set; } = 5;
        /// <summary>
        /// 路径满足的最小结果数量
        /// </summary>
        public int MinResultSum { get; set; } = 0;
        /// <summary>
        /// 记录当前对象被添加的时间
        /// </summary>
        public DateTime RecordTime { get; set; }

        public ViViCollection()
        {
            // Because registration happens here, an instance that is never disposed stays
            // referenced by the singleton.
            ViViCollections.Instance.Collections.Add(this);
        }
        public void Add(IViViItem item)
        {
            // Null items are skipped silently rather than stored.
            if (item == null) return;
            ViVis.Add(item);
        }
        public void Remove(IViViItem item)
        {
            if (item == null) return;
            // The counter rises on every non-null call, even when the item was already flagged or
            // is not in ViVis.
            RemoveViVisCount++;
            // The item stays in ViVis until ClearAll runs.
            item.NeedRemove = true;
        }
        public void ClearAll()
        {
            // Null entries are kept, and only flagged non-null items go. Example: after Remove(a)
            // and Remove(b) on [a, b, c], ViVis becomes [c].
            ViVis.RemoveAll(x => x != null ? x.NeedRemove : false);
        }
        public void Dispose()
        {
            ViViCollections.Instance.Collections.Remove(this);
            ViVis.Clear();
            SrcBelongPockets.Clear();
            // DestBelongPockets is null-checked because its public setter can assign null.
            DestBelongPockets?.Clear();
        }
    }

    public class ViViCollections
    {
        /// <summary>
        /// An eagerly created static instance shared by every ViViCollection.
        /// </summary>
        private static ViViCollections instance = new ViViCollections();
        public static ViViCollections Instance => instance;
        public RouteHelper.SmartArray<IViViCollection> Collections { get; set; } = new RouteHelper.SmartArray<IViViCollection>();
    }
}
