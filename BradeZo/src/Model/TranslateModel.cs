/*
 * DotInfo is a named coordinate origin. Unbound, it uses its own name, id and position. Bound to a
 * CircleDot, it reads those values live from the dot's CircleDotView. DotInfoCollection is a
 * singleton holding the dots, the current dot and the last converted point, and it relays view
 * renames as PropertyChanged events. DotInfoHelper creates and registers dots, removes them, and
 * converts points into a dot's frame and back. That conversion translates by the origin, rotates
 * by ReferenceAngle degrees and optionally flips axes. Serialization stores name, id and position,
 * and deserialization rebinds a dot by finding a view with the stored id in the current and
 * warehouse networks.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Model
{
    public class DotInfo : IDotInfo, ISerialize, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private string name = "";
        public string Name
        {
            // When bound, the getter always returns the view's name and ignores the stored field;
            // the setter still writes the field, which only matters while unbound. BelongId and
            // DotPosition follow the same rule.
            get => BelongDot == null ? name : (BelongDot.View as CircleDotView).Name;
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// view的id
        /// </summary>
        private Guid id = Guid.Empty;
        public Guid BelongId
        {
            get => BelongDot == null ? id : (BelongDot.View as CircleDotView).ID;
            set
            {
                id = value;
            }
        }
        public CircleDot BelongDot { get; set; }
        private Point dotPosition = new Point(0, 0);
        /// <summary>
        /// 映射到该坐标系下坐标
        /// </summary>
        public Point DotPosition
        {
            get => BelongDot == null ? dotPosition : (BelongDot.View as CircleDotView).KeyPoint;
            set
            {
                dotPosition = value;
            }
        }
        public override string ToString()
        {
            return Name;
        }
        public JObject Serialize()
        {
            JObject jObject = new JObject();
            jObject.JsonAdd("Name", Name);
            jObject.JsonAdd("BelongId", BelongId);
            // Written with the invariant culture so the stored text does not depend on the
            // machine's number format.
            jObject.JsonAdd("DotPosition", DotPosition.ToString(CultureInfo.InvariantCulture));
            return jObject;
        }

        /// <summary>
        /// Name, id and position are restored into the fields first. Only then does the dot bind to
        /// a view: a non-empty id is looked up in the current network and every warehouse network.
        /// The outer loop does not stop on a match, so a matching CircleDotView in a later network
        /// replaces an earlier one. Once bound, the getters return the view's values instead of the
        /// restored ones.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj["Name"].ToString();
            var str = jobj["BelongId"].ToObject<string>();
            BelongId = (Guid)CoreHelper.fromString(str, typeof(Guid));
            DotPosition = jobj["DotPosition"].ToObject<Point>();
            if(BelongId != Guid.Empty)
            {
                var networks = new List<INetwork>();
                networks.Add(Global.Instance.CurrentNetwork);
                networks.AddRange(Global.Instance.WareHouseNetworks);
                foreach(var net in networks)
                {
                    net.Items.Foreach(item => {
                        if(item.View.ID == BelongId)
                        {
                            if(item.View is CircleDotView)
                            {
                                BelongDot = item as CircleDot;
                                return true;
                            }
                        }
                        return false;
                    });
                }
            }                
        }
    }
    public class DotInfoCollection : IDisposable, ISerialize, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 转换点
        /// </summary>
        private Point currentConvertPoint = new Point(0, 0);
        /// <summary>
        /// Written by ConvertPixelPointToDotPoint; the setter raises PropertyChanged so bound views
        /// refresh.
        /// </summary>
        public Point CurrentConvertPoint
        {
            get => currentConvertPoint;
            set
            {
                currentConvertPoint = value;
                OnPropertyChanged(nameof(CurrentConvertPoint));
            }
        }
        /// <summary>
        /// 当前坐标点
        /// </summary>
        private DotInfo currentDot = null;
        public DotInfo CurrentDot
        {
            get => currentDot;
            set
            {
                currentDot = value;
                OnPropertyChanged(nameof(CurrentDot));
            }
        }
        /// <summary>
        /// 包含的信息
        /// </summary>
        public Global.SafeListObserverable<DotInfo> Dots { get; set; } = new Global.SafeListObserverable<DotInfo>();
        /// <summary>
        /// Returns the first dot with this name, or null. For bound dots the name is the view's
        /// current name.
        /// </summary>
        public DotInfo this[string name]
        {
            get => Dots.Where(x => x.Name == name).FirstOrDefault();
        }
        private static DotInfoCollection instance = new DotInfoCollection();
        public static DotInfoCollection Instance => instance;
        /// <summary>
        /// For a dot bound to a CircleDotView, the view's NameChanged is hooked so a rename raises
        /// PropertyChanged on both the dot and the collection.
        /// </summary>
        public void Add(DotInfo dot)
        {
            var circleView = dot?.BelongDot?.View as CircleDotView;
            if(circleView != null)
                circleView.NameChanged += Viewer_NameChanged;
            Dots.Add(dot);
        }

        /// <summary>
        /// Only the first dot bound to the renamed view is notified.
        /// </summary>
        private void Viewer_NameChanged(object sender, CircleDotView.NameChangedEventArgs e)
        {
            var dot = Dots.Where(x => x.BelongDot?.View == sender).FirstOrDefault();
            if(dot != null)
            {
                dot.OnPropertyChanged(nameof(dot.Name));
                OnPropertyChanged(nameof(Dots));
            }
        }

        /// <summary>
        /// dot may be null, as DotInfoRemove passes when no dot matches; the unhook step is then
        /// skipped before Dots.Remove.
        /// </summary>
        public void Remove(DotInfo dot)
        {
            var circleView = dot?.BelongDot?.View as CircleDotView;
            if (circleView != null)
                circleView.NameChanged -= Viewer_NameChanged;
            Dots.Remove(dot);
        }

        /// <summary>
        /// The factory already adds the unbound origin at (0,0) to this collection, so it only
        /// needs to become the current dot here.
        /// </summary>
        public void Init()
        {
            var dot = DotInfoHelper.DotInfoFactory("系统原点".Map(), new Point(0, 0), null);
            CurrentDot = dot;
        }

        /// <summary>
        /// Clears the list only; NameChanged handlers hooked by Add stay attached to their views.
        /// </summary>
        public void Dispose()
        {
            Dots.Clear();
        }

        public JObject Serialize()
        {
            var jobj = new JObject();
            var jarr = new JArray();
            Dots.Foreach(dot => {
                jarr.Add(dot.Serialize());
            });
            jobj.JsonAdd("Dots", jarr);
            return jobj;
        }

        /// <summary>
        /// Without ImportV8Map the list is replaced; with it, incoming dots are merged. An incoming
        /// dot is skipped when an existing one has the same name and position, so importing a dot
        /// named "A" at (1,2) twice adds it once. A null or dot-less object returns early, after
        /// clearing in replace mode. CurrentDot becomes the first dot, or null, in both modes.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (!Global.Instance.ImportV8Map)
                Dots.Clear();
            if (jobj == null || jobj["Dots"] == null) return;
            var jarr = jobj["Dots"] as JArray;
            foreach (var item in jarr)
            {
                var dotJobj = item as JObject;
                if (Global.Instance.ImportV8Map)
                {
                    var dotName = dotJobj["Name"].ToString();
                    var dotPosition = dotJobj["DotPosition"].ToObject<Point>();
                    var sameDot = Dots.Where(dot => dot.Name == dotName && dot.DotPosition == dotPosition).FirstOrDefault();
                    if (sameDot != null)
                        continue;
                }
                var dot = new DotInfo();
                dot.Deserialize(this, dotJobj);
                Dots.Add(dot);
            }
            CurrentDot = Dots.FirstOrDefault();
        }
    }
    public static class DotInfoHelper
    {
        /// <summary>
        /// Every call adds a new dot to the singleton collection, even if an equal one exists.
        /// BelongId is stored from belong.ID, though a bound dot's getter reads the view's ID
        /// instead.
        /// </summary>
        public static DotInfo DotInfoFactory(string name, Point position, CircleDot belong)
        {
            var info = new DotInfo();
            info.Name = name;
            info.DotPosition = position;
            info.BelongDot = belong;
            if (belong != null)
                info.BelongId = belong.ID;
            DotInfoCollection.Instance.Add(info);
            return info;
        }
        /// <summary>
        /// Removes only the first dot bound to belong.
        /// </summary>
        public static void DotInfoRemove(CircleDot belong)
        {
            var dot = DotInfoCollection.Instance.Dots.Where(x => x.BelongDot == belong).FirstOrDefault();
            DotInfoCollection.Instance.Remove(dot);
        }
        /// <summary>
        /// Applies the same transform as ConvertToDotCoordinate, then scales each component with
        /// ToWorldSize. The result is published through CurrentConvertPoint instead of being
        /// returned.
        /// </summary>
        internal static void ConvertPixelPointToDotPoint(this DotInfo dot,Point point)
        {
            if (dot == null) return;
            var v = point - dot.DotPosition;
            if (dot.BelongDot != null) { 
                // ReferenceAngle is in degrees and converted to radians here.
                var angle = dot.BelongDot.ReferenceAngle / 180.0 * Math.PI;
                v = new Vector(v.X * Math.Cos(angle) + v.Y * Math.Sin(angle), v.Y * Math.Cos(angle) - v.X * Math.Sin(angle));

                if (dot.BelongDot.XAxisInvert == true) v = new Vector(v.X * -1, v.Y);
                if (dot.BelongDot.YAxisInvert == true) v = new Vector(v.X, v.Y * -1);
            }
            DotInfoCollection.Instance.CurrentConvertPoint = new Point(v.X.ToWorldSize(), v.Y.ToWorldSize());
        }
        /// <summary>
        /// The offset from the origin is rotated by minus the reference angle, then flipped. At 90
        /// degrees, offset (1,0) becomes (0,-1). A null dot returns pos unchanged, and an unbound
        /// dot only subtracts its origin.
        /// </summary>
        public static Point ConvertToDotCoordinate(this DotInfo dot, Point pos)
        {
            if (dot == null) return pos;
            var v = pos-dot.DotPosition;
            if(dot.BelongDot != null)
            {
                var angle = dot.BelongDot.ReferenceAngle / 180.0 * Math.PI;
                v = new Vector(v.X * Math.Cos(angle) + v.Y * Math.Sin(angle), v.Y * Math.Cos(angle) - v.X * Math.Sin(angle));

                // Only an explicit true flips an axis, and the flips come after the rotation,
                // which ConvertFromDotCoordinate undoes in reverse order.
                if (dot.BelongDot.XAxisInvert == true) v = new Vector(v.X * -1, v.Y);
                if (dot.BelongDot.YAxisInvert == true) v = new Vector(v.X, v.Y * -1);
            }
            return new Point(v.X, v.Y);
        }
        /// <summary>
        /// This is the inverse of ConvertToDotCoordinate. At 90 degrees with no flips, (0,-1)
        /// rotates back to (1,0) before the origin is added.
        /// </summary>
        public static Point ConvertFromDotCoordinate(this DotInfo dot, Point pos)
        {
            if (dot == null) return pos;
            // The flips are undone first, then the inverse rotation, then the origin is added. At
            // angle 0 with no flips and origin (10,20), (5,5) gives (15,25).
            Point v = pos;
            if (dot.BelongDot != null)
            {
                var angle = dot.BelongDot.ReferenceAngle / 180.0 * Math.PI;
                if (dot.BelongDot.XAxisInvert == true) v = new Point(v.X * -1, v.Y);
                if (dot.BelongDot.YAxisInvert == true) v = new Point(v.X, v.Y * -1);

                v = new Point(v.X * Math.Cos(angle) - v.Y * Math.Sin(angle), v.X * Math.Sin(angle) + v.Y * Math.Cos(angle));
            }
            return new Point(v.X + dot.DotPosition.X, v.Y + dot.DotPosition.Y);
        }
    }
}
