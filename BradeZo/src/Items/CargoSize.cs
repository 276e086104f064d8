/*
 * Holds a cargo's width, length and height and reports each change through PropertyChanged so that
 * bound views can update. The values are copied to and from a JSON object with the keys Width,
 * Length and Height.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物的长宽高
    /// </summary>
    public class CargoSize : ICargoSize, DalmeTo.ISerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With the parameterless constructor these defaults give a 50 by 50 footprint with zero
        /// height.
        /// </summary>
        private double width = 50;
        private double length = 50;
        private double height = 0;
        public double Width
        {
            get => width;
            set
            {
                width = value;
                OnPropertyChanged();
            }
        }

        public double Length
        {
            get => length;
            set
            {
                length = value;
                OnPropertyChanged();
            }
        }

        public double Height
        {
            get => height;
            set
            {
                height = value;
                OnPropertyChanged();
            }
        }

        public CargoSize()
        {

        }
        public CargoSize(double width, double length, double height)
        {
            // Assigning through the properties rather than the fields raises a PropertyChanged
            // event for each dimension.
            Width = width;
            Length = length;
            Height = height;
        }
        public override string ToString()
        {
            return $"长:{Length} 宽:{Width} 高:{Height}";
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // A missing key keeps the current value, so a partial object such as {"Height":10}
            // changes only the height and leaves the other two dimensions as they were, for
            // example the default 50 and 50.
            if (jobj["Width"] != null) Width = jobj["Width"].ToObject<double>();
            if (jobj["Length"] != null) Length = jobj["Length"].ToObject<double>();
            if (jobj["Height"] != null) Height = jobj["Height"].ToObject<double>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Width", Width));
            jobj.Add(new JProperty("Length", Length));
            jobj.Add(new JProperty("Height", Height));
            return jobj;
        }

    }

}
