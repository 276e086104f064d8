/*
 * Stores reusable group templates and rebuilds drawings from them. A Templete keeps a group's
 * drawings as a JSON array of view and model pairs, built by From or ReplaceFrom through
 * FromInner. Create replays that array through CreateInner to make new items with fresh IDs, nests
 * them into groups by ID, and applies stored alias values. TempleteCollection is a single shared
 * list of templates that is written to and read from JSON under the key "Tempeletes". ReplaceFrom
 * rebuilds every group whose template name matches this template's Name.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;

namespace BradeZo.Model
{
    /// <summary>
    /// Single shared list of templates, reached through Instance.
    /// </summary>
    public class TempleteCollection : ISerialize, IDisposable
    {
        public static TempleteCollection Instance
        {
            get
            {
                return instance;
            }
        }

        public SafeListObserverable<Templete> Tempeletes { get; set; } = new SafeListObserverable<Templete>();

        /// <summary>
        /// Adds the templates it reads to the existing list without clearing it first; a missing
        /// "Tempeletes" key leaves the list as it is.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["Tempeletes"] != null)
            {
                var jarr = jobj["Tempeletes"] as JArray;
                foreach (var jItem in jarr)
                {
                    var jItemObj = jItem as JObject;

                    var tempelete = new Templete();
                    tempelete.Deserialize(this, jItemObj);

                    Tempeletes.Add(tempelete);
                }
            }
        }

        public void Dispose()
        {
            Tempeletes.Foreach(tempelete => {
                tempelete.Dispose();
            });
        }

        public JObject Serialize()
        {
            var jObj = new JObject();
            var jarr = new JArray();

            Tempeletes.Foreach(tempelete => {
                var jTempelete = tempelete.Serialize();
                jarr.Add(jTempelete);
            });
            jObj.Add(new JProperty("Tempeletes", jarr));
            return jObj;
        }

        private static TempleteCollection instance = new TempleteCollection();
    }

    public static class TempleteCollectionHelper
    {
        /// <summary>
        /// Builds a template from a group view and registers it in the shared collection; it
        /// returns null, and registers nothing, when the view or its Drawings is null.
        /// </summary>
        public static Templete TempleteFactory(this ISGroupView view)
        {
            var tempelete = Templete.From(view);
            if (tempelete == null)
                return null;

            TempleteCollection.Instance.Tempeletes.Add(tempelete);

            return tempelete;
        }
    }

    public class Templete : IDisposable, ISerialize, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private string name = "模板"+ "?";
        /// <summary>
        /// Setting the name also copies it to FromTempleteName on every group view created from
        /// this template, then raises PropertyChanged.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                name = value;

                API.Groups.Foreach(group => {
                    var view = group.View as ISGroupView;
                    if (view != null)
                    {
                        if (view.FromTemplete == this)
                            view.FromTempleteName = name;
                    }
                });

                this.OnPropertyChanged();
            }
        }
        /// <summary>
        /// Number of top-level drawings in the source group; nested children are not counted.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// JSON array text made by FromInner, holding one entry per drawing with its view and
        /// model.
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Serialized ItemsAlias of the source group, whose item names are the original drawing
        /// IDs.
        /// </summary>
        public string NameAlias { get; set; }

        /// <summary>
        /// Rebuilds one entry: it gives the model a fresh ID, deserializes its view, and records in
        /// mapping the new view ID as key and the stored view ID as value. Group children are
        /// looked up in views, so they must have been created earlier in the array.
        /// </summary>
        public void CreateInner(JObject item_jobj, Dictionary<string, string> mapping, List<ISDrawing> views, INetwork network)
        {
            if (item_jobj["model"].HasValues)
            {
                var model_obj = Item.Deserialize(item_jobj["model"] as JObject);
                if (model_obj != null)
                {
                    var model = model_obj as Item;
                    model.ID = Guid.NewGuid();

                    string outDrawings = null;
                    var itemSGroup = model_obj as SGroup;
                    if (itemSGroup != null)
                    {
                        var sGroupView = itemSGroup.View as SGroupView;
                        if (sGroupView != null)
                        {
                            // A group's child list is taken out of the view JSON before the view
                            // is deserialized; its stored IDs are then matched below against the
                            // views already built.
                            if (item_jobj["view"]["DrawingsID"] != null)
                            {
                                outDrawings = item_jobj["view"]["DrawingsID"].ToString();
                                
                                (item_jobj["view"] as JObject).Remove("DrawingsID");
                            }
                        }
                    }

                    var view = SDrawing.Deserialize(model, item_jobj["view"] as JObject);
                    var tmpID = Guid.NewGuid();

                    if (outDrawings != null)
                    {
                        var outDrawingsArr = JArray.Parse(outDrawings);
                        foreach (var id in outDrawingsArr)
                        {
                            var oldId = id.ToString();
                            // Finds the new ID whose recorded original ID equals the stored child
                            // ID; that view is moved out of views into the group, so it does not
                            // also become a top-level item.
                            if (mapping.Where(x => x.Value == oldId).Any())
                            {
                                var kv = mapping.Where(x => x.Value == oldId).FirstOrDefault();
                                var key = kv.Key;

                                var i = views.Where(x => x.ID.ToString() == key).FirstOrDefault();
                                (view as ISGroupView).Drawings.Add(i);
                                i.GroupParent = view as SGroupView;
                                i.IsInGroup = true;
                                views.Remove(i);
                            }
                        }
                    }

                    // The stored ID is saved before view.ID is replaced; CreateInner calls for
                    // later groups and the alias step in Create both use it.
                    mapping.Add(tmpID.ToString(), view.ID.ToString());
                    view.ID = tmpID;

                    Global.Instance.AddItems(model, view.Layer, network);
                    view.CalcBound();
                    view.Loaded();
                    model.Loaded();


                    views.Add(view);
                }
            }
        }

        /// <summary>
        /// Rebuilds the template's drawings and returns the group view, or null if any step throws.
        /// Without groupInner a new group is made and centred on pos; with groupInner the drawings
        /// go into that existing group, placed at pos.
        /// </summary>
        public ISGroupView Create(System.Windows.Point pos, SGroup groupInner = null)
        {
            try
            {
                var mapping = new Dictionary<string, string>();

                // Deserialize
                var itemtobeshows = new List<ISDrawing>();
                var Datajarr = JArray.Parse(Data);
                foreach (var item in Datajarr)
                {
                    var item_jobj = item as JObject;
                    // Entries whose GUID matches a known network are attached to it; otherwise
                    // null is passed as the network.
                    var ID = item_jobj["ID"].ToObject<int>();
                    INetwork net = null;
                    if(item_jobj["GUID"] != null)
                    {
                        var guid = item_jobj["GUID"].ToObject<Guid>();
                        net = Global.Instance.Networks.Where(x => x.GUID == guid).FirstOrDefault();
                    }

                    CreateInner(item_jobj, mapping, itemtobeshows, net);
                }

                // Group中已显示项控制
                SGroup group = null;
                if (groupInner == null)
                    group = new SGroup(itemtobeshows); // 添加已显示项至组中
                else
                {
                    group = groupInner;
                    var groupView = group.View as ISGroupView;
                    groupView.DrawingsAdd(itemtobeshows);

                    // An existing group gets a new alias list with one empty entry per drawing,
                    // named by the drawing's current ID.
                    groupView.ItemsAlias = new EditableInfoType();
                    if (groupView.ItemsAlias.Items.Count == 0 && groupView.Drawings != null)
                    {
                        foreach (var item in groupView.Drawings)
                        {
                            groupView.ItemsAlias.Items.Add(new EditableItemType()
                            {
                                Name = item.ID.ToString(),
                            });
                        }
                    }
                }

                // Name Alias
                if (!string.IsNullOrEmpty(NameAlias))
                {
                    var j_listalias = JObject.Parse(NameAlias);
                    var j_arr = j_listalias["Items"] as JArray;
                    foreach(var item in j_arr)
                    {
                        // Finds the rebuilt view whose original ID, read from mapping, equals the
                        // alias item's name, so a stored alias follows to the drawing's new ID.
                        var view = itemtobeshows.Where(x => mapping.ContainsKey(x.ID.ToString()) && mapping[x.ID.ToString()] == item["Name"].ToString()).FirstOrDefault();
                        if(view != null)
                        {
                            var groupview = group.View as ISGroupView;
                            var editableItem = groupview.ItemsAlias.Items.Where(x => x.Name == view.ID.ToString()).FirstOrDefault();
                            editableItem.Value = item["Value"].ToString();
                        }
                    }
                }

                // Centring example: pos (500,300) and a group of size 200x100 move the group to
                // (400,250).
                if (groupInner == null)
                    group.View.Move(new System.Windows.Point(pos.X - group.View.Size.Width / 2, pos.Y - group.View.Size.Height / 2));
                else
                {
                    group.View.CalcBound();
                    group.View.Move(new System.Windows.Point(pos.X, pos.Y));
                }

                // Add Group to View
                if (groupInner == null)
                    Global.Instance.AddItems(group);
                else
                {
                    group.View.CalcBound();
                    (group.View as ISGroupView).SafeInvalidate();
                }

                var GView = (group.View as ISGroupView);
                GView.FromTemplete = this;

                return GView;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null view or a view with no Drawings list.
        /// </summary>
        public static Templete From(ISGroupView view)
        {
            if (view == null || view.Drawings == null)
                return null;

            var tmp = new Templete();
            var Bqqc = FromInner(view);

            tmp.Count = view.Drawings.Count;
            tmp.Data = Bqqc.ToString();
            tmp.NameAlias = view.ItemsAlias.Serialize().ToString();
            return tmp;
        }

        /// <summary>
        /// Flattens a group depth first: each nested group's entries come before the nested group's
        /// own entry, which is the order CreateInner needs to find children. Idx counts from 0
        /// again inside each nested call.
        /// </summary>
        public static JArray FromInner(ISGroupView groupView)
        {
            var idx = 0;
            var jarr = new JArray();
            groupView.Drawings.Foreach(view => {
                var model = view.Model;

                var subGroupView = view as ISGroupView;
                if (subGroupView != null)
                {
                    var subGroupItems = FromInner(subGroupView);
                    jarr.AddRange(subGroupItems);
                }

                var jobjtmp = new JObject();
                var jViewObj = view.Serialize();
                var jModelObj = model.Serialize();

                // The network's ID and GUID are stored; on rebuild, Create looks the network up by
                // GUID.
                jobjtmp.Add(new JProperty("ID", model.Network.ID));
                jobjtmp.Add(new JProperty("GUID", model.Network.GUID));

                jobjtmp.Add(new JProperty("view", jViewObj));
                jobjtmp.Add(new JProperty("model", jModelObj));
                jobjtmp.Add(new JProperty("Idx", idx));

                jarr.Add(jobjtmp);

                idx ++;
                return false;
            });
            return jarr;
        }

        /// <summary>
        /// Rewrites this template from the view, then clears and rebuilds in place every group
        /// whose FromTempleteName equals Name, at its KeyPoint; the source group is rebuilt too if
        /// its name already matches.
        /// </summary>
        public void ReplaceFrom(ISGroupView view)
        {
            if (view == null || view.Drawings == null)
                return;

            var Bqqc = FromInner(view);
            this.Count = view.Drawings.Count;
            this.Data = Bqqc.ToString();
            this.NameAlias = view.ItemsAlias.Serialize().ToString();

            List<SGroup> myGroups = API.Groups.Where(x => (x.View as ISGroupView).FromTempleteName == this.Name).ToList();
            foreach(var group in myGroups)
            {
                var groupView = (group.View as ISGroupView);
                var keypoint = groupView.KeyPoint;

                // Drawings are deleted before the list is cleared, so Create adds the new drawings
                // to an empty group.
                groupView.Drawings.Foreach(x => {
                    x.Delete(true);
                });
                groupView.Drawings.Clear();

                Create(keypoint, groupView.Model as SGroup);
            }

            view.FromTemplete = this;
        }

        /// <summary>
        /// Name goes through its setter, so groups already marked with this template take the
        /// loaded name; Count and NameAlias are read only when present.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            this.Name = jobj["Name"].ToString();
            this.Data = jobj["Data"].ToString();
            if (jobj["Count"] != null)
                this.Count = jobj["Count"].ToObject<int>();
            if (jobj["NameAlias"] != null)
                this.NameAlias = jobj["NameAlias"].ToString();
        }

        public void Dispose()
        {
        }

        public JObject Serialize()
        {
            var jObj = new JObject();

            jObj.Add(new JProperty("Name", this.Name));
            jObj.Add(new JProperty("Data", this.Data));
            jObj.Add(new JProperty("Count", this.Count));
            jObj.Add(new JProperty("NameAlias", this.NameAlias));

            return jObj;
        }
    }
}
