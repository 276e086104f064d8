/*
 * Holds a drawing layer: a list of child drawings plus display settings (stroke and fill colours,
 * stroke width, depth, visibility, lock, selectability), with each setter raising PropertyChanged
 * so bound views refresh. Setting Color or FillColor also refreshes an internal SkiaSharp copy of
 * that colour. FactoryCreateLayer builds a layer and registers it with Global.Instance.
 * Deserialize rebuilds layers from a project's "Layers" array, resolving each layer's network
 * first. Serialize writes child drawings only as model IDs, and Deserialize reads no "Children"
 * entry. The child methods and Serialize all lock one shared object.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    public class Layer:ILayer, INotifyPropertyChanged
    {
        //==直接属性
        private string name = "";
        private double alpha = 0;
        private Color color = new Color();
        private Color fillColor = new Color();
        /// <summary>
        /// Default stroke width for a new layer, kept unless a caller or Deserialize sets it.
        /// </summary>
        private float strokeWidth = 3;
        private int depth = 0;
        private bool visible = true;
        private bool isLock = false;
        private bool isAllowSelect = true;

        /// <summary>
        /// CallerMemberName fills the name from the calling setter, so assigning Depth raises
        /// PropertyChanged with "Depth".
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = ""){
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        public string Name { get => name; set{ name = value; OnPropertyChanged(); } }
        public override string ToString()
        {
            if (IsLock) return $"{Name} @{Depth} [锁定]";
            else return $"{Name} @{Depth}";
        }
        /// <summary>
        /// Plain auto-property with no change notification; Serialize writes it and Deserialize
        /// restores it.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Internal SkiaSharp form of Color, refreshed by the Color setter so the two stay in step.
        /// </summary>
        internal SkiaSharp.SKColor SColor { get; set; }
        public double Alpha { get => alpha; set { alpha = value; OnPropertyChanged(); } }
        public System.Windows.Media.Color Color
        {
            get => color; 
            set
            {
                color = value;
                SColor = value.ToSKColor();
                OnPropertyChanged();
            }
        }
        public System.Windows.Media.Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                SFillColor = value.ToSKColor();
                OnPropertyChanged();
            }
        }
        internal SkiaSharp.SKColor SFillColor { get; set; }
        public float StrokeWidth { get => strokeWidth; set { strokeWidth = value; OnPropertyChanged(); } }
        public int Depth { get => depth; set { depth = value; OnPropertyChanged(); } }
        /// <summary>
        /// Only this setter also calls Global.Instance.Invalidate(), and it does so before
        /// notifying listeners.
        /// </summary>
        public bool Visible { get => visible; set { visible = value; Global.Instance.Invalidate(); OnPropertyChanged(); } }

        public bool IsLock { get => isLock; set { isLock = value; OnPropertyChanged(); } }
        public bool IsAllowSelect { get => isAllowSelect; set { isAllowSelect = value; OnPropertyChanged(); } }

        public INetwork Network { get; set; }

        public IList<ISDrawing> Children { get; set; } = new List<ISDrawing>();

        /// <summary>
        /// Guards Children inside AddChild, RemoveChild, Clear and Serialize; code that uses the
        /// public Children list directly does not take this lock.
        /// </summary>
        private readonly object lockChildren = new object();

        /// <summary>
        /// The constructor does not register the layer with Global.Instance; FactoryCreateLayer and
        /// Deserialize do that through LayersAdd.
        /// </summary>
        public Layer(string name, INetwork network)
        {

            this.Name = name;
            this.Network = network;
            // Going through the Color and FillColor setters also sets SColor and SFillColor, so
            // both start as the colour parsed from "#ffffff".
            Color = CoreHelper.ToColor("#ffffff");
            SColor = Color.ToSKColor();
            FillColor = CoreHelper.ToColor("#ffffff");
            SFillColor = FillColor.ToSKColor();

        }



        /// <summary>
        /// 新建图层
        /// </summary>
        /// <param name="name"></param>
        /// <param name="network"></param>
        /// <returns></returns>
        public static Layer FactoryCreateLayer(string name, INetwork network)
        {
            // Create layers here when they should appear in the global layer list at once.
            Layer nl = new Layer(name, network);
            Global.Instance.LayersAdd(nl);
            return nl;
        }

        public void ChangeSColor(SkiaSharp.SKColor color)
        {

        }
        /// <summary>
        /// 添加一个子元素
        /// </summary>
        /// <param name="drawing">子元素</param>
        public void AddChild(ISDrawing drawing)
        {
            // A null drawing is ignored.
            if (drawing == null) return;
            lock (lockChildren)
            {
                // While a project loads, the drawing is appended without the IndexOf scan, which
                // is linear in Children.Count; a drawing added twice during loading is stored
                // twice.
                if (Global.Instance.LoadingProject) { Children.Add(drawing); return; }
                // Outside loading, a drawing already in the list is not added again.
                if (Children.IndexOf(drawing) == -1) Children.Add(drawing);
            }
        }

        /// <summary>
        /// 删除指定的元素
        /// </summary>
        /// <param name="drawing">指定元素</param>
        public void RemoveChild(ISDrawing drawing)
        {
            if (drawing == null) return;
            lock (lockChildren)
            {
                // List Remove deletes only the first matching entry and does nothing when the
                // drawing is absent.
                if (Global.Instance.LoadingProject) { Children.Remove(drawing); return; }
                if (Children.IndexOf(drawing) != -1) Children.Remove(drawing);
            }
        }
        /// <summary>
        /// 清除所有的元素
        /// </summary>
        public void Clear()
        {
            lock (lockChildren)
            {
                Children.Clear();
            }
        }

        //==============featrues==============

        public JObject Serialize()
        {
            JObject root = new JObject();
            root.Add(new JProperty("Name", Name));
            root.Add(new JProperty("Index", Index));

            // Both the numeric ID and the GUID of the network are written so Deserialize can
            // prefer the GUID and fall back to the ID.
            root.Add(new JProperty("NetID", Network.ID));
            root.Add(new JProperty("NetGUID", Network.GUID));

            root.Add(new JProperty("IsLock", IsLock));
            root.Add(new JProperty("Alpha", Alpha));
            root.Add(new JProperty("Depth", Depth));
            root.Add(new JProperty("Color", Color.convertToString()));
            root.Add(new JProperty("FillColor", FillColor.convertToString()));
            // The width is stored as a string; Deserialize reads it back with ToObject<float>.
            root.Add(new JProperty("StrokeWidth", StrokeWidth.convertToString()));
            root.Add(new JProperty("Visible", Visible));
            root.Add(new JProperty("IsAllowSelect", IsAllowSelect));

            JArray children = new JArray();
            lock (lockChildren)
            {
                foreach (var child in Children)
                {
                    // Only each child's model ID is saved, not the drawing itself.
                    children.Add(child.Model.ID);
                }
            }

            root.Add(new JProperty("Children", children));


            return root;
        }

        /// <summary>
        /// Takes the project root, not a single layer; a root without "Layers" adds nothing. With
        /// importAdd, a layer whose name already exists is skipped.
        /// </summary>
        public static void Deserialize(JObject jobj, bool importAdd = false)
        {

            if (jobj["Layers"] != null)
            {
                JArray layers = jobj["Layers"] as JArray;
                foreach (JToken layer in layers)
                {
                    if (importAdd) {
                        var name = layer["Name"].ToString();
                        if (Global.Instance.GetLayerFromName(name) != null) continue;
                    }

                    INetwork network = null;
                    // The GUID wins when present; otherwise the older integer NetID is used.
                    if (layer["NetGUID"] != null) network = Global.Instance.GetNetFromID(layer["NetGUID"].ToObject<Guid>());
                    else network = Global.Instance.GetNetFromID(layer["NetID"].ToObject<int>());
                    
                    // A layer whose network cannot be found is dropped with no error.
                    if (network != null)
                    {
                        Layer l = new Layer(layer["Name"].ToString(), network);
                        l.Index = layer["Index"].ToObject<int>();
                        l.IsLock = layer["IsLock"].ToObject<bool>();
                        l.Alpha = layer["Alpha"].ToObject<double>();
                        l.Depth = layer["Depth"].ToObject<int>();
                        l.Color = CoreHelper.ToColor(layer["Color"].ToString());
                        l.FillColor = CoreHelper.ToColor(layer["FillColor"].ToString());
                        l.StrokeWidth = layer["StrokeWidth"].ToObject<float>();
                        // Each restored layer's Visible setter calls Global.Instance.Invalidate().
                        l.Visible = layer["Visible"].ToObject<bool>();
                        // IsAllowSelect is optional and defaults to true; every other key read
                        // here must be present, or indexing gives null and ToObject throws.
                        if (layer["IsAllowSelect"] != null) l.IsAllowSelect = layer["IsAllowSelect"].ToObject<bool>();
                        Global.Instance.LayersAdd(l);


                    }
                }

            }
        }

    }
}
