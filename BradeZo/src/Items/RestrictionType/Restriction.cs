using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Windows;
using BradeZo.Model.Navigation;
using BradeZo.Model;
using Microsoft.Web.WebView2.Core;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items.RestrictionType
{
    /// <summary>
    /// The delegate returns bool. When several handlers are attached, invoking the event directly
    /// yields only the last handler's result.
    /// </summary>
    public delegate bool TestRoutingEventHandler(object sender, TestRoutingEventArgs e);

    /// <summary>
    /// Base of the restrictions a station, door or path carries (ICanRestrictionDevive). The
    /// RestrictionEditor offers every public subclass of this namespace; the properties marked with
    /// PropertyControl are edited there and saved beside Name, Enable and Global.
    /// </summary>
    public class Restriction : IRestriction
    {
        /// <summary>
        /// Where a restriction was found for a decision: on its path, or at its in or out station.
        /// </summary>
        public enum ModeType
        {
            Path,
            InStation,
            OutStation
        }

        public event TestRoutingEventHandler TestRoutingEvent;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public bool TestRoutingEventConnectted() => TestRoutingEvent != null;

        /// <summary>
        /// Null when no handler is attached; with several, the last handler's answer.
        /// </summary>
        public bool? OnTestRouting(string sourceMark, string destMark, string prevMark, string curMark, string prevPath, string curPath, IAgv agv, double angle)
        {
            return TestRoutingEvent?.Invoke(this, new TestRoutingEventArgs { SourceMark = sourceMark, DestMark = destMark, PrevMark = prevMark, CurMark = curMark, PrevPath = prevPath, CurPath = curPath, Agv = agv, AgvAngle = angle });
        }

        public System.Type Type => GetType();

        public ICanRestrictionDevive Owner { get; set; }

        private string name = "未命名";
        public string Name { get => name; set { name = value; OnPropertyChanged(); } }

        private bool enable = true;
        public bool Enable { get => enable; set { enable = value; OnPropertyChanged(); } }

        private bool global = true;
        public bool Global { get => global; set { global = value; OnPropertyChanged(); } }

        /// <summary>
        /// Type carries the full class name, which SmartArray.Deserialize uses to create the entry.
        /// </summary>
        public virtual JObject Serialize()
        {
            var j = new JObject();
            j.Add(new JProperty("Type", Type.FullName));
            j.Add(new JProperty("Name", Name));
            j.Add(new JProperty("Enable", Enable));
            j.Add(new JProperty("Global", Global));
            foreach (var (info, _) in RestrictionHelper.GetControlsType(Type))
                j.Add(new JProperty(info.Name, info.GetValue(this)));
            return j;
        }

        /// <summary>
        /// A missing key keeps the current value.
        /// </summary>
        public virtual void Deserialize(object obj, JObject jobj)
        {
            if (jobj["Name"] != null) Name = jobj["Name"].ToString();
            if (jobj["Enable"] != null) Enable = jobj["Enable"].ToObject<bool>();
            if (jobj["Global"] != null) Global = jobj["Global"].ToObject<bool>();
            foreach (var (info, _) in RestrictionHelper.GetControlsType(Type))
                if (jobj[info.Name] != null) info.SetValue(this, jobj[info.Name].ToObject(info.PropertyType));
        }

        /// <summary>
        /// The copy has no owner and no routing handlers.
        /// </summary>
        public IRestriction Clone()
        {
            var r = (IRestriction)System.Activator.CreateInstance(Type);
            CopyTo(r);
            return r;
        }

        public void CopyTo(IRestriction restriction)
        {
            restriction?.Deserialize(null, Serialize());
        }
    }

    public static class RestrictionHelper
    {
        /// <summary>
        /// The class's static TypeName, or its class name when it has none.
        /// </summary>
        public static string GetRestrictionTypeName(System.Type type)
        {
            return type?.GetProperty("TypeName", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null) as string ?? type?.Name;
        }

        /// <summary>
        /// The properties of the class that carry a PropertyControl attribute, in declaration order.
        /// </summary>
        public static System.Collections.Generic.List<(System.Reflection.PropertyInfo, PropertyControlAttribute)> GetControlsType(System.Type type)
        {
            return type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Select(x => (x, x.GetCustomAttributes(typeof(PropertyControlAttribute), true).FirstOrDefault() as PropertyControlAttribute))
                .Where(x => x.Item2 != null).ToList();
        }
    }
}
