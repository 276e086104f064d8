/*
 * Records where a cargo or container sits on a path: the path, a direction, a ratio along the
 * path, the resulting position and tangent, and an optional origin position and tangent. Calc
 * recomputes the position and tangent from the path, direction and ratio. SerializeToWeb turns the
 * record into a JSON object.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public class MovementCargoInfo
    {
        public ICargoBase Cargo { get; set; }
        public IPath On { get; set; }
        public Point Position { get; set; }
        public Point? OriginPosition { get; set; }

        public double Tangent { get; set; }

        public double? OriginTangent { get; set; }

        public DirectionEnum Direction { get; set; }

        public double Ratio { get; set; }
        /// <summary>
        /// The direction picks the path's start point or end point as the reference.
        /// GetPosAndTangent then resolves Ratio, narrowed to float, from that point.
        /// </summary>
        public void Calc()
        {
            Point p = new Point();
            if (Direction == DirectionEnum.StartToEnd)
                p = On.GetStartPoint();
            else
                p = On.GetEndPoint();
            On.GetPosAndTangent(p, (float)Ratio, out Point np, out double t);
            Position = np;
            Tangent = t;

        }
        /// <summary>
        /// ICargo is tested first, so an object that implements both interfaces is written as
        /// cargo. If Cargo matches neither interface, only the position, direction and ratio fields
        /// are written. Sizes pass through ToPixelSize.
        /// </summary>
        public JObject SerializeToWeb()
        {
            JObject obj = new JObject();
            if (Cargo is ICargo cargo)
            {
                obj.Add(new JProperty("cargo", cargo.Info.Name));
                obj.Add(new JProperty("id", cargo.GUID));
                obj.Add(new JProperty("width", cargo.Info.Size.Width.ToPixelSize()));
                obj.Add(new JProperty("length", cargo.Info.Size.Length.ToPixelSize()));
                obj.Add(new JProperty("height", cargo.Info.Size.Height.ToPixelSize()));
            }
            else if (Cargo is IContainer container)
            {
                // Container types other than the three listed here get no containerType property.
                if (container.Info.DefaultType == ContainerInfo.DefaultTypeEnum.CargoCar)
                    obj.Add(new JProperty("containerType", "cargoCar"));
                else if (container.Info.DefaultType == ContainerInfo.DefaultTypeEnum.CargoBox)
                    obj.Add(new JProperty("containerType", "cargoBox"));
                else if (container.Info.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet)
                    obj.Add(new JProperty("containerType", "pallet"));
                obj.Add(new JProperty("container", container.Info.Name));
                obj.Add(new JProperty("id", container.GUID));
                obj.Add(new JProperty("width", container.Info.Size.Width.ToPixelSize()));
                obj.Add(new JProperty("length", container.Info.Size.Length.ToPixelSize()));
                obj.Add(new JProperty("height", container.Info.Size.Height.ToPixelSize()));
            }
            obj.Add(new JProperty("position", Position.convertToString()));
            obj.Add(new JProperty("tangent", Tangent));
            // Origin fields are written only when they have a value.
            if (OriginPosition.HasValue) obj.Add(new JProperty("originposition", OriginPosition.convertToString()));
            if (OriginTangent.HasValue) obj.Add(new JProperty("origintangent", OriginTangent));

            // Direction is written as its integer value.
            obj.Add(new JProperty("direction", (int)Direction));
            obj.Add(new JProperty("ratio", Ratio));
            return obj;

        }
    }
}
