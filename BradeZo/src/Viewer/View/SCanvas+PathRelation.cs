/*
 * Turns a set of connected path segments into ordered chains, and turns a chain into one polygon
 * drawing. Add records which end (S or E) of a source path meets which end of another path, and
 * Create keeps one PathRelationItem per source. GetChain walks these links from loose ends,
 * following one unvisited neighbour at a time, then keeps the longest chains that share no items.
 * ChainType.GeneratePolygonView links each item to its chain for Prev and Next, adds one Polygon
 * view to the current layer and network, and deletes the source drawings.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public class PathRelation
        {
            public List<PathRelationItem> Relations { get; set; } = new List<PathRelationItem>();
            /// <summary>
            /// Taken by RelationsAdd, RelationsRemove and Count around each single list operation.
            /// </summary>
            private readonly object lockRelations = new object();
            public void RelationsAdd(PathRelationItem item)
            {
                lock (lockRelations)
                {
                    Relations.Add(item);
                }
            }
            public void RelationsRemove(PathRelationItem item)
            {
                lock (lockRelations)
                {
                    Relations.Remove(item);
                }
            }
            public int Count
            {
                get
                {
                    lock (lockRelations)
                    {
                        return Relations.Count;
                    }
                }
            }

            /// <summary>
            /// Working list that GetChain's first phase fills and its second phase empties again,
            /// so it holds nothing between calls.
            /// </summary>
            private List<ChainType> chains = new List<ChainType>();
            private readonly object lockChains = new object();
            public void chainsAdd(ChainType chain)
            {
                lock (lockChains)
                {
                    chains.Add(chain);
                }
            }
            public void chainsClear()
            {
                lock (lockChains)
                {
                    chains.Clear();
                }
            }

            /// <summary>
            /// Returns null when there are no relations. Otherwise it returns non-overlapping
            /// chains, longest first.
            /// </summary>
            public List<ChainType> GetChain()
            {
                chainsClear();
                // A walk that starts on an item whose start end is free leaves that item through
                // its End.
                const EnterDirectionEnum startEnterDirection = EnterDirectionEnum.End;

                //  ==================== 计算链条 ====================
                if (Count > 0)
                {
                    PathRelationItem nextPathRelationItem = null;
                    // Names the end of the current item the walk leaves through: End means follow
                    // EConnItem, Start means follow SConnItem.
                    EnterDirectionEnum nextEnterDirection = startEnterDirection;
                    ChainType chain = null;

                    // Local pool of start candidates. Finished chains are removed from it, while
                    // Relations itself is untouched.
                    List<PathRelationItem> relations = Relations.ToList();

                    while (true)
                    {
                        //  添加chain
                        if (nextPathRelationItem == null)
                        {
                            // Finished items leave the candidate pool, but they can still be
                            // reached as neighbours, because SConnItem and EConnItem resolve
                            // through Parent's full Relations list. So one item may land in
                            // several chains until the second phase chooses among them.
                            if (chain != null)
                            {
                                foreach (PathRelationItem item in chain)
                                    relations.Remove(item);
                            }
                            if (relations.Count == 0) break;
                            //  无连接关系的作为起始点
                            nextPathRelationItem = relations.Where(x => x.SConnItem.Count == 0).FirstOrDefault();
                            nextEnterDirection = startEnterDirection;
                            if (nextPathRelationItem == null)
                            {
                                nextPathRelationItem = relations.Where(x => x.EConnItem.Count == 0).FirstOrDefault();
                                nextEnterDirection = EnterDirectionEnum.Start;
                            }
                            // Every remaining item connects at both ends, as in a closed ring, so
                            // the first one is used and the walk leaves it through its Start.
                            if (nextPathRelationItem == null)
                            {
                                nextPathRelationItem = relations[0];
                                nextEnterDirection = EnterDirectionEnum.Start;
                            }
                            if (nextPathRelationItem == null) break;
                            chain = new ChainType();
                            chainsAdd(chain);
                        }
                        // Each step appends the current item before deciding where to go next.
                        chain.Add(nextPathRelationItem);

                        //  链条连接数为1的节点连接类型，用于查找下个节点
                        ConnType? Type;
                        if (nextEnterDirection == EnterDirectionEnum.End)
                        {
                            // The chain ends when this end is free, the neighbour is already in
                            // the chain, or no neighbour with a known type is left.
                            if (nextPathRelationItem.EConnItem.Count == 0)
                                nextPathRelationItem = null;
                            else if (nextPathRelationItem.EConnItem.Count == 1)
                            {
                                // A neighbour already in this chain means the walk has come back
                                // on itself, so the chain ends.
                                if (chain.Contains(nextPathRelationItem.EConnItem[0])) nextPathRelationItem = null;
                                else
                                {
                                    // GetPointType gives null when the neighbour item is null.
                                    // That happens when the connected path was never itself passed
                                    // to Add as a source, and the chain then ends.
                                    Type = nextPathRelationItem.GetPointType(nextPathRelationItem.EConnItem[0]);
                                    if (Type != null)
                                    {
                                        // The second letter tells which end of the neighbour is
                                        // touched. Entering it at its End (SE, EE) means leaving
                                        // through its Start, and entering at its Start (SS, ES)
                                        // means leaving through its End. Example: A's end meets
                                        // B's start, so A holds B under ES and the walk continues
                                        // out of B's End.
                                        if (Type == ConnType.SE || Type == ConnType.EE) nextEnterDirection = EnterDirectionEnum.Start;
                                        else if (Type is ConnType.SS or ConnType.ES) nextEnterDirection = EnterDirectionEnum.End;
                                        nextPathRelationItem = nextPathRelationItem.EConnItem[0];
                                    }
                                    else nextPathRelationItem = null;
                                }
                            }
                            else if (nextPathRelationItem.EConnItem.Count > 1)
                            {
                                // With several neighbours, take the first one in list order that
                                // is not in this chain and has a known type. The rest can start or
                                // join later chains. isloop only records whether one was found.
                                bool isloop = false;
                                foreach (PathRelationItem item in nextPathRelationItem.EConnItem)
                                {
                                    if (chain.Contains(item)) continue;
                                    Type = nextPathRelationItem.GetPointType(item);
                                    if (Type != null)
                                    {
                                        if (Type == ConnType.SE || Type == ConnType.EE) nextEnterDirection = EnterDirectionEnum.Start;
                                        else if (Type is ConnType.SS or ConnType.ES) nextEnterDirection = EnterDirectionEnum.End;
                                        nextPathRelationItem = item;
                                        isloop = true;
                                        break;
                                    }
                                }
                                if (!isloop) nextPathRelationItem = null;
                            }
                        }
                        else
                        {
                            // Same as the branch above, but leaving through the Start and using
                            // SConnItem.
                            if (nextPathRelationItem.SConnItem.Count == 0)
                                nextPathRelationItem = null;
                            else if (nextPathRelationItem.SConnItem.Count == 1)
                            {
                                if (chain.Contains(nextPathRelationItem.SConnItem[0])) nextPathRelationItem = null;
                                else
                                {
                                    Type = nextPathRelationItem.GetPointType(nextPathRelationItem.SConnItem[0]);
                                    if (Type != null)
                                    {
                                        if (Type == ConnType.SE || Type == ConnType.EE) nextEnterDirection = EnterDirectionEnum.Start;
                                        else if (Type is ConnType.SS or ConnType.ES) nextEnterDirection = EnterDirectionEnum.End;
                                        nextPathRelationItem = nextPathRelationItem.SConnItem[0];
                                    }
                                    else nextPathRelationItem = null;
                                }
                            }
                            else if (nextPathRelationItem.SConnItem.Count > 1)
                            {
                                bool isloop = false;
                                foreach (PathRelationItem item in nextPathRelationItem.SConnItem)
                                {
                                    if (chain.Contains(item)) continue;
                                    Type = nextPathRelationItem.GetPointType(item);
                                    if (Type != null)
                                    {
                                        if (Type == ConnType.SE || Type == ConnType.EE) nextEnterDirection = EnterDirectionEnum.Start;
                                        else if (Type is ConnType.SS or ConnType.ES) nextEnterDirection = EnterDirectionEnum.End;
                                        nextPathRelationItem = item;
                                        isloop = true;
                                        break;
                                    }
                                }
                                if (!isloop) nextPathRelationItem = null;
                            }
                        }
                    }

                    //  ==================== 展示最优方案 ====================
                    List<ChainType> chainsNew = new List<ChainType>();
                    // Second phase: choose chains greedily by length from a fresh copy of all
                    // items.
                    List<PathRelationItem> relationsNew = Relations.ToList();
                    while (true)
                    {
                        // Longest remaining chain. OrderByDescending is stable, so among chains of
                        // equal length the one built first wins.
                        ChainType chain_tmp = chains.OrderByDescending(x => x.Count).FirstOrDefault();
                        if (chain_tmp == null) break;
                        bool flag_tmp = false;
                        // The copy is what gets returned, so the original can be removed from
                        // chains below.
                        ChainType chain_tmp_clone = chain_tmp.Clone();
                        foreach (PathRelationItem item in chain_tmp_clone)
                        {
                            // Reject the chain if a longer kept chain already used any of its
                            // items. Example: with chains [A,B,C] and [C,D], the first is kept and
                            // removes A, B and C from relationsNew, so [C,D] is dropped.
                            if (!relationsNew.Contains(item))
                            {
                                flag_tmp = true;
                                break;
                            }
                        }
                        if (!flag_tmp)
                        {
                            chainsNew.Add(chain_tmp_clone);
                            foreach (PathRelationItem item in chain_tmp_clone)
                                relationsNew.Remove(item);
                        }
                        // Each pass removes one chain, kept or not, so the loop ends once chains
                        // is empty.
                        chains.Remove(chain_tmp);
                    }
                    return chainsNew;
                }
                // Null rather than an empty list when there are no relations.
                return null;
            }

            /// <summary>
            /// Next ID handed out by Create. IDs count up from 0 in creation order within one
            /// PathRelation.
            /// </summary>
            private int idCur = 0;
            /// <summary>
            /// One source path with its links, grouped by which end of Src meets which end of the
            /// connected path.
            /// </summary>
            public class PathRelationItem
            {
                public int ID { get; set; }
                public PathRelationItem(PathRelation parent)
                {
                    Parent = parent;
                }
                public PathRelation Parent { get; set; }
                public ChainType Chain { get; set; }
                public IPath Src { get; set; }
                /// <summary>
                /// The first letter is the end of Src and the second is the end of the connected
                /// path, as SConn and EConn show by grouping on the first letter.
                /// </summary>
                public List<IPath> SSConn { get; set; } = new List<IPath>();
                public List<IPath> SEConn { get; set; } = new List<IPath>();
                public List<IPath> ESConn { get; set; } = new List<IPath>();
                public List<IPath> EEConn { get; set; } = new List<IPath>();
                /// <summary>
                /// Each access builds a new list, so adding to it does not change the stored
                /// connections.
                /// </summary>
                public List<IPath> SConn
                {
                    get { return SSConn.Concat(SEConn).ToList(); }
                }
                public List<IPath> EConn
                {
                    get { return ESConn.Concat(EEConn).ToList(); }
                }
                /// <summary>
                /// Resolved through Parent's indexer. An entry is null when the connected path has
                /// no item of its own.
                /// </summary>
                public List<PathRelationItem> SConnItem
                {
                    get { return SConn.ConvertAll(x => Parent[x]).ToList(); }
                }
                public List<PathRelationItem> EConnItem
                {
                    get { return EConn.ConvertAll(x => Parent[x]).ToList(); }
                }
                /// <summary>
                /// Neighbour in Chain. Null until GeneratePolygonView assigns Chain, at the first
                /// position, or when this item is not in Chain.
                /// </summary>
                public PathRelationItem Prev
                {
                    get
                    {
                        if (Chain == null) return null;
                        int index = Chain.IndexOf(this);
                        if (index != -1)
                        {
                            --index;
                            if (index >= 0 && index < Chain.Count)
                                return Chain[index];
                        }
                        return null;
                    }
                }
                public PathRelationItem Next
                {
                    get
                    {
                        if (Chain == null) return null;
                        int index = Chain.IndexOf(this);
                        if (index != -1)
                        {
                            ++index;
                            if (index >= 0 && index < Chain.Count)
                                return Chain[index];
                        }
                        return null;
                    }
                }
                /// <summary>
                /// Type of the link to the chain neighbour. Null when there is no neighbour or when
                /// the neighbour is not in this item's connection lists.
                /// </summary>
                public ConnType? PrevType
                {
                    get
                    {
                        PathRelationItem tmp = Prev;
                        if (tmp == null) return null;
                        return GetPointType(tmp);
                    }
                }
                public ConnType? NextType
                {
                    get
                    {
                        PathRelationItem tmp = Next;
                        if (tmp == null) return null;
                        return GetPointType(tmp);
                    }
                }
                /// <summary>
                /// Lists are tested in SS, SE, ES, EE order, so a path listed under more than one
                /// type reports the first match. Returns null for a null item or an unlisted path.
                /// </summary>
                public ConnType? GetPointType(PathRelationItem item)
                {
                    if (item == null) return null;
                    if (SSConn.Contains(item.Src)) return ConnType.SS;
                    if (SEConn.Contains(item.Src)) return ConnType.SE;
                    if (ESConn.Contains(item.Src)) return ConnType.ES;
                    if (EEConn.Contains(item.Src)) return ConnType.EE;
                    return null;
                }
            }

            /// <summary>
            /// Ordered run of items in which each one meets the next at one end.
            /// </summary>
            public class ChainType : List<PathRelationItem>
            {
                /// <summary>
                /// Shallow copy: a new list holding the same item objects.
                /// </summary>
                public ChainType Clone()
                {
                    ChainType chainType = new ChainType();
                    chainType.AddRange(this.ToList());
                    return chainType;
                }

                public PolygonView GeneratePolygonView()
                {
                    // Points every item at this chain first, so Prev, Next and their types answer
                    // for this chain from now on. An item that pointed at another chain is
                    // re-pointed.
                    foreach (PathRelationItem item in this)
                    {
                        item.Chain = this;
                    }

                    //  生成正式布环
                    Polygon onlyPolygon = new Polygon();
                    PolygonView onlyPolygonView = onlyPolygon.View as PolygonView;

                    foreach (PathRelationItem item in this)
                    {
                        onlyPolygonView.Add(item);
                    }

                    //  计算起点与终点坐标
                    Point? startPoint = onlyPolygonView.Polygons?.First?.Path.StartPoint?.Point;
                    Point? endPoint = onlyPolygonView.Polygons?.Last?.Path.EndPoint?.Point;
                    if (startPoint != null) onlyPolygonView.StartPoint = startPoint.Value;
                    if (endPoint != null) onlyPolygonView.EndPoint = endPoint.Value;

                    onlyPolygonView.CalcBound();
                    onlyPolygonView.Finished(false);

                    //  将图案添加到场景中
                    INetwork network = Global.Instance.AgvMapEditorObjectNetWork == null ?
                        Global.Instance.CurrentNetwork : Global.Instance.AgvMapEditorObjectNetWork;
                    Global.Instance.AddItems(onlyPolygonView.Model, Global.Instance.CurrentLayer, network);

                    //  隐藏掉路线中的这些线段
                    foreach (PathRelationItem item in this)
                    {
                        // Source drawings are deleted once the combined polygon stands in for
                        // them. Sources that are not SDrawing stay.
                        if (item.Src is SDrawing sDrawing)
                        {
                            sDrawing.Delete(false);
                        }
                    }

                    return onlyPolygonView;
                }

            }

            public enum ConnType
            {
                SS, SE,
                ES, EE
            }

            public enum EnterDirectionEnum
            {
                Start,
                End
            }

            /// <summary>
            /// Lookup by the same path instance. Returns null when the path has no item.
            /// </summary>
            public PathRelationItem this[IPath src]
            {
                get { return Relations.Where(x => x.Src == src).FirstOrDefault(); }
            }

            /// <summary>
            /// Returns the existing item for src, or numbers and registers a new one, so through
            /// Create each path gets at most one item.
            /// </summary>
            public PathRelationItem Create(IPath src)
            {
                PathRelationItem prItem = Relations.Where(x => x.Src == src).FirstOrDefault();
                if (prItem == null)
                {
                    PathRelationItem pr = new PathRelationItem(this) { Src = src, ID = idCur };
                    ++idCur;
                    RelationsAdd(pr);
                    return pr;
                }
                return prItem;
            }

            /// <summary>
            /// Records only src's side: conn gets no item or back-link here, so the reverse link
            /// needs its own call with conn as src. A null src or conn is ignored. A repeated conn
            /// under the same type is stored once, though it may appear under different types.
            /// </summary>
            public void Add(IPath src, ConnType type, IPath conn)
            {
                if (src == null || conn == null) return;

                PathRelationItem prItem = Create(src);
                if (type == ConnType.SS)
                {
                    if (!prItem.SSConn.Contains(conn))
                        prItem.SSConn.Add(conn);
                }
                else if (type == ConnType.SE)
                {
                    if (!prItem.SEConn.Contains(conn))
                        prItem.SEConn.Add(conn);
                }
                else if (type == ConnType.ES)
                {
                    if (!prItem.ESConn.Contains(conn))
                        prItem.ESConn.Add(conn);
                }
                else if (type == ConnType.EE)
                {
                    if (!prItem.EEConn.Contains(conn))
                        prItem.EEConn.Add(conn);
                }

                return;
            }
        }
    }
}
