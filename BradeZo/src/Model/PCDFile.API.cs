/*
 * Data types for a PCD point cloud file. PCDFile holds the header fields as raw strings next to
 * list-typed counterparts. PointCloud holds one point's named field values, and its Init turns the
 * X, Y and Z entries into a Point3D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// One named field of a point, with its value and its type.
        /// </summary>
        public class PointCloudValue
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public Type Type { get; set; }
        }

        public class PointCloud
        {
            public PCDFile Parent { get; set; }
            public List<PointCloudValue> Values { get; set; } = new List<PointCloudValue>();

            public object Origin { get; set; }
            public Point3D Point { get; set; }

            /// <summary>
            /// Names are matched case-insensitively through ToUpper, taking the first match. If Z
            /// is missing, it becomes 0; if X or Y is missing, Point is left unchanged. The casts
            /// unbox, so each Value must hold a float. For example, x=1.5f and y=2f with no z give
            /// (1.5, 2, 0).
            /// </summary>
            public void Init()
            {
                var valueX = Values.Where(x => x.Name.ToUpper() == "X").FirstOrDefault();
                var valueY = Values.Where(x => x.Name.ToUpper() == "Y").FirstOrDefault();
                var valueZ = Values.Where(x => x.Name.ToUpper() == "Z").FirstOrDefault();
                if (valueX != null && valueY != null && valueZ != null)
                    Point = new Point3D((float)valueX.Value, (float)valueY.Value, (float)valueZ.Value);
                else if(valueX != null && valueY != null)
                    Point = new Point3D((float)valueX.Value, (float)valueY.Value, 0);
            }
        }

        /// <summary>
        /// PCDFile文件
        /// </summary>
        public partial class PCDFile
        {
            public string Version { get; set; }
            public string Fields { get; set; }
            public string Size { get; set; }
            public string Type { get; set; }
            public string Count { get; set; }
            /// <summary>
            /// Unlike the other header fields, the point count is stored as an int.
            /// </summary>
            public int PointsTotal { get; set; }
            public string Format { get; set; }

            public List<string> FieldsConv { get; set; }
            public List<int> SizeConv { get; set; }
            public List<string> TypeConv { get; set; }
            public List<int> CountConv { get; set; }
        }
    }
}
