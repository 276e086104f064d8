/*
 * Defines a map landmark whose value is either a 64-bit number or a string, plus an extension that
 * finds the station whose mark point matches a value. SetValue stores the value in the field
 * chosen by ValueType and copies its text into MarkPointValueMirror; IsEqual compares against that
 * same field. When the mark point is linked to a station, its position and world point come from
 * that station. GetCurrentIndex and GetValue are tagged for use from low-code nodes.
 */
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetMethodNode;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using BradeZo.Items;
using System;
using System.Linq;
using System.Windows;
using static BradeZo.Model.Interface.IMarkPoint;

namespace BradeZo.Model.Interface
{
    public static class MarkPointHelper
    {
        /// <summary>
        /// Returns the first station in Global.Instance.Stations order whose mark point matches str
        /// through IsEqual, or null when none does.
        /// </summary>
        public static IStation FindStation(this string str)
        {
            var selected = Global.Instance.Stations.Where(x => x.MarkPoint != null && x.MarkPoint.IsEqual(str)).FirstOrDefault();
            return selected;
        }
    }
    /// <summary>
    /// 数值的定义，分为字符串与数值类型
    /// </summary>
    public class MarkPoint : IMarkPoint, IAgvOn
    {
        private Point position = default;

        /// <summary>
        /// 如果关联站点则使用站点的坐标
        /// </summary>
        public Point Position
        {
            get
            {
                // The stored position is ignored while a station is linked; the setter still
                // writes it, so it applies again once RelationSta is cleared.
                if (RelationSta != null)
                    return RelationSta.Position;
                else
                    return position;
            }
            set
            {
                position = value;
            }
        }
        /// <summary>
        /// 只有关联站点会生成世界坐标
        /// </summary>
        public Point WorldPoint
        {
            get
            {
                // Callers must test for this with double.IsNaN, because NaN never compares equal
                // to itself.
                if (RelationSta == null)
                    return new Point(double.NaN, double.NaN);
                else
                    return API.ToWorldPoint(RelationSta.Dot.ConvertToDotCoordinate(RelationSta.Coordinate));
            }
        }
        public Action ExtensionParse { get; set; }

        public IStation RelationSta { get; set; }
        /// <summary>
        /// A new mark point holds a string value of RFID type.
        /// </summary>
        public MarkPointValueTypeEnum ValueType { get; set; } = MarkPointValueTypeEnum.String;
        public MarkPointTypeEnum Type { get; set; } = MarkPointTypeEnum.RFID;
        public double BuildingLayer { get; set; } = 1;
        /// <summary>
        /// 作为镜像值+关联的网络找到对应的地标
        /// 1、用于pathPoint绑定地标点使用
        /// </summary>
        public string MarkPointValueMirror { get; set; } = "";
        public string Mark => MarkPointValueMirror;

        [LowCodeMethod("获取当前网表下的站点索引","空",new string[] { "空" })]
        public int GetCurrentIndex()
        {
            // Returns -1 when no station is linked.
            if (RelationSta == null)
                return -1;
            return MapAnalysisInfo.IndexOfStation(RelationSta);
        }

        public long NumberValue { get; set; }
        public string StringValue { get; set; }

        [LowCodeMethod("根据不同的地标类型返回地标", "空", new string[] { "空" })]
        public object GetValue()
        {
            // Returns a boxed long or a string depending on ValueType, and null for any other
            // value type.
            if (ValueType == MarkPointValueTypeEnum.Number)
                return NumberValue;
            else if (ValueType == MarkPointValueTypeEnum.String)
                return StringValue;
            return null;
        }
        public bool SetValue(object val)
        {
            try
            {
                // "42" stores 42 with mirror "42", and 3.6 rounds to 4. Non-numeric input throws
                // before any assignment, so the old value stays and the method returns false.
                if (ValueType == MarkPointValueTypeEnum.Number)
                {
                    NumberValue = Convert.ToInt64(val);
                    MarkPointValueMirror = NumberValue.ToString();
                }
                else if (ValueType == MarkPointValueTypeEnum.String)
                {

                    // A value that is not a string becomes null here, the mirror becomes null too,
                    // and the method still returns true.
                    StringValue = val as string;
                    MarkPointValueMirror = StringValue;
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// In number mode, text that fails the isNumber check or the conversion compares as not
        /// equal. String mode compares the value's text exactly.
        /// </summary>
        public bool IsEqual(object value)
        {
            if (ValueType == MarkPointValueTypeEnum.Number)
            {
                if (Viewer.View.CoreHelper.isNumber(value.ToString()))
                {

                    try
                    {
                        var val = Convert.ToInt64(value);
                        return val == NumberValue;
                    }
                    catch
                    {

                    }
                }

            }
            else if (ValueType == MarkPointValueTypeEnum.String)
            {
                return value.ToString() == StringValue;
            }
            return false;
        }
    }


}
