/*
 * Holds one network's items and AGVs, issues integer IDs from a shared static list, and saves or
 * rebuilds the network as JSON. AddItem and RemoveItem update both Items and ItemsInner, mark the
 * cached IPath list stale and schedule a delayed depth re-sort, so the path cache is rebuilt on
 * the next read of IPathList or ForeachIPathInvert. Serialize writes each saved item as a view and
 * model pair under "network", and the instance Deserialize reads that array back, registering each
 * item through Global before running its load hooks. The static Deserialize creates the Network
 * objects themselves from a "Networks" array and registers them with Global.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using System.Linq.Expressions;

namespace BradeZo.Items
{
    public class Network : INetwork, DalmeTo.ISerialize
    {
        /// <summary>
        /// 枚举所有ID 静态
        /// </summary>
        public static List<int> IDList { get; set; } = new List<int>();
        /// <summary>
        /// GetID holds this lock while it reads the maximum and appends the new value, so two
        /// concurrent GetID callers cannot both receive the same number.
        /// </summary>
        private static readonly object lockIDList = new object();
        /// <summary>
        /// 从静态的DIDList 中查找可以用的ID
        /// </summary>
        /// <returns></returns>
        public static int GetID()
        {
            lock (lockIDList)
            {
                // The next ID is one past the largest recorded, not the lowest free gap: with
                // IDList {0, 1, 5} this returns 6 and records it, and an empty list yields 0.
                int i = -1;
                if (IDList.Count == 0)
                    i = 0;
                else
                    i = IDList.Max() + 1;
                IDList.Add(i);
                return i;
            }
        }

        public string WareHouseFloorNumber { get; set; } = "";

        /// <summary>
        /// Cached IPath views of Items, rebuilt lazily whenever needRefreshIPathList is set.
        /// </summary>
        private List<IPath> pathList = new List<IPath>();

        public SmartArray<IItem> Items { get; set; } = new SmartArray<IItem>();
        public SafeListObserverable<IItem> ItemsInner { get; set; } = new SafeListObserverable<IItem>();
        public SmartArray<IAgv> Agvs { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// Set by AddItem and RemoveItem and cleared by whichever reader rebuilds the cache, so
        /// repeated reads between changes reuse the same list.
        /// </summary>
        protected bool needRefreshIPathList = false;

        /// <summary>
        /// 防止频繁的延时 减少大规
        /// </summary>
        private DelayTask delayTask = new DelayTask(500, true);

        public Network()
        {
            ID = GetID();
            GUID = Guid.NewGuid();
        }

        /// <summary>
        /// Records the given id in IDList as is, with no duplicate check, so later GetID calls
        /// continue above it.
        /// </summary>
        public Network(int id)
        {
            ID = id;
            IDList.Add(id);
            GUID = Guid.NewGuid();
        }

        /// <summary>
        /// A supplied GUID still gets a fresh integer ID from GetID.
        /// </summary>
        public Network(Guid guid)
        {
            ID = GetID();
            GUID = guid;
        }

        public int ID { get; set; }

        /// <summary>
        /// 唯一标识
        /// </summary>
        public Guid GUID { get; set; }


        /// <summary>
        /// 站点列表
        /// </summary>
        public List<IPath> IPathList
        {
            get { if (needRefreshIPathList)
                {
                    needRefreshIPathList = false;
                    // The rebuild keeps Items order, so the paths follow whatever order
                    // RefreshDepth last gave Items.
                    pathList = Items.Select(x => x.View).OfType<IPath>().ToList();
                }
                return pathList; }
            // An assigned list is replaced again on the next read after an add or remove.
            set { pathList = value; }
        }

        /// <summary>
        /// Visits paths from the last index down to the first and stops at the first one for which
        /// action returns true; an empty list calls action zero times.
        /// </summary>
        public void ForeachIPathInvert(Func<IPath, bool> action)
        {
            if (needRefreshIPathList)
            {
                needRefreshIPathList = false;
               IPathList= Items.Select(x => x.View).OfType<IPath>().ToList();
            }
            for (int i = IPathList.Count - 1; !(i < 0); i--)
            {
                IPath item = IPathList[i];
                if (action(item))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 将视觉组件按照深度显示
        /// </summary>
        public void RefreshDepth()
        {
            // Distinct drops repeated references before sorting, so an item added twice appears
            // once after Replace.
            Items.Replace(Items.Distinct().OrderBy(x => x?.View?.Depth));
        }

        /// <summary>
        /// 延时刷新深度信息 避免造成大规模创建元件时性能骤降
        /// </summary>
        public void RefreshDepthDelay()
        {
            delayTask.Action(() =>
            {
                RefreshDepth();
            });
        }

        /// <summary>
        /// 向本layer中添加图元
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(IItem item)
        {
            // Both collections receive the item; the path cache is only marked stale here and
            // rebuilt when next read.
            Items.Add(item);
            ItemsInner.Add(item);
            needRefreshIPathList = true;
            RefreshDepthDelay();
        }

        /// <summary>
        /// 从本Layer中移除item图元
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItem(IItem item)
        {
            Items.Remove(item);
            ItemsInner.Remove(item);
            // The item leaves both collections before its own Delete runs; a null item skips
            // Delete but still marks the cache stale.
            item?.Delete();
            needRefreshIPathList = true;
            RefreshDepthDelay();
        }

        /// <summary>
        /// Header for the network itself, separate from its items; the static Deserialize reads
        /// GUID first and falls back to ID from such objects.
        /// </summary>
        public JObject SerializeNet()
        {
            JObject network = new JObject();
            network.Add(new JProperty("ID", ID));
            network.Add(new JProperty("GUID", GUID));
            network.Add(new JProperty(nameof(WareHouseFloorNumber), WareHouseFloorNumber));
            return network;
        }
        public JObject Serialize()
        {
            JObject rootObj = new JObject();
            JArray jarr = new JArray();
            Items.Foreach(item =>
            {
                JObject item_obj = new JObject();
                var view = item.View;
                // Items whose view has DontSave set are left out of the array entirely.
                if (view.DontSave) return false;
                JObject view_jobj = view.Serialize();
                JObject model_jobj = item.Serialize();
                // ID and GUID written here are this network's values, not the item's; the item's
                // own data is inside the model and view objects.
                item_obj.Add(new JProperty("ID", ID));
                item_obj.Add(new JProperty(nameof(GUID), GUID));
                item_obj.Add(new JProperty("view", view_jobj));
                item_obj.Add(new JProperty("model", model_jobj));
                jarr.Add(item_obj);
                return false;
            });
            rootObj.Add(new JProperty("network", jarr));
            return rootObj;
        }
        /// <summary>
        /// Loads items in two passes: each entry is registered and gets Loaded as it is read, and
        /// AllLoaded runs only after every entry has been added.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            try
            {
                List<Item> loadedItems = new List<Item>();
                if (jobj["network"] != null)
                {
                    JArray jarr = jobj["network"] as JArray;
                    foreach (var item in jarr)
                    {
                        JObject jitem = item as JObject;
                        int id = jitem["ID"].ToObject<int>();
                        if (jitem[nameof(GUID)] != null)
                        {
                            var guid = jitem[nameof(GUID)].ToObject<Guid>();
                        }
                        // Entries whose model object is empty, or which Item.Deserialize turns
                        // into null, are skipped without error.
                        if (jitem["model"].HasValues)
                        {
                            var mitem = Item.Deserialize(jitem["model"] as JObject);
                            if (mitem != null)
                            {
                                var mmitem = mitem as Item;
                                mmitem.ID = mitem.ID;
  
                                // The view is built against the deserialized model, then Global
                                // registers both on the view's layer for this network before
                                // bounds are calculated and the view and model Loaded hooks run.
                                var mview = SDrawing.Deserialize(mmitem,
                                          jitem["view"] as JObject);
                                BradeZo.Model.Global.Instance.AddItems(mmitem, mview.Layer, this);
                                mview.CalcBound();
                                mview.Loaded();


                                mmitem.Loaded();
                                loadedItems.Add(mmitem);
                            }
                        }
                    }

                    foreach (var item in loadedItems)
                    {
                        item.AllLoaded();
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged; items registered before the failure stay
                // registered and none of them get AllLoaded.
                throw;
            }

        }
        /// <summary>
        /// Each entry yields one Network: with a GUID it takes a new integer ID from GetID,
        /// otherwise it keeps the stored ID and adds it to IDList.
        /// </summary>
        public static void Deserialize(JObject jobj)
        {
            if (jobj["Networks"] != null)
            {
                JArray jarr = jobj["Networks"] as JArray;
                foreach (var item in jarr)
                {
                    INetwork net = null;
                    if (item[nameof(GUID)] != null)
                        net = new Network(item[nameof(GUID)].ToObject<Guid>());
                    else
                        net = new Network(item["ID"].ToObject<int>());
                    BradeZo.Model.Global.Instance.NetworksAdd(net);
                }
            }

        }

        /// <summary>
        /// 删除该网络下的所有元件
        /// </summary>
        public void DeleteItems()
        {
            // Iterates over a copy, so anything Delete does to Items cannot disturb the loop.
            List<IItem> list = Items.ToList();
            foreach (var item in list)
            {
                item.Delete();
                item.View.Delete(false);
            }

            // Both collections are emptied after every item and view has been deleted.
            Items.Clear();
            ItemsInner.Clear();
        }
    }
}
