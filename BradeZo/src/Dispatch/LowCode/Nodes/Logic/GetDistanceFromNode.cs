/*
 * Computes the distance between two objects when the signal input turns true, then passes the
 * signal on. Each object may be an IItem, whose view's key point is used, or a bare Point.
 * GetPoint turns either one into a Point and anything else into null. Load installs one watcher on
 * the signal and on both object inputs, but only a change of the signal runs the calculation.
 * Setting the objects alone therefore updates nothing until the next true signal.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 获取两个对象之间距离
    /// </summary>
    public class GetDistanceFromNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new ConstantNodeType();

        public static string NameDefine { get; set; } = "获取两个对象之间距离";

        public static new string FIcon { get; set; } = "\uE7BA";

        public static int SortIndex { get; set; } = 2;

        /// <summary>
        /// The endpoint list is built by reflection from the declaring type. Inside this static
        /// initializer that type is this node class, so each node class gets its own list.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        /// <summary>
        /// Returns null for a null input or any other type, which makes the caller skip the
        /// distance update.
        /// </summary>
        public Point? GetPoint(object? obj)
        {
            if (obj is IItem item)
            {
                return item.View.KeyPoint;
            }
            else if (obj is Point point)
            {
                return point;
            }

            return null;
        }

        /// <summary>
        /// The object inputs are untyped so that either an item or a Point can be wired in;
        /// GetPoint sorts them out later.
        /// </summary>
        private ValueNodeInput<object?> Object1 = new()
        {
            Name = "对象1",
            Editor = new EditorTextBoxVM()
        };

        private ValueNodeInput<object?> Object2 = new()
        {
            Name = "对象2",
            Editor = new EditorTextBoxVM()
        };

        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输入")
            .ToString()
        };

        private ValueNodeOutput<double> Distance = new()
        {
            Name = "距离",
            Editor = null
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出",
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输出")
            .ToString()
        };


        public GetDistanceFromNode() : base()
        {
            InputsAdd(Object1);
            InputsAdd(Object2);
            InputsAdd(TI);
            OutputsAdd(Distance);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                // The watcher receives the endpoint that changed and its new value, and it acts
                // only when that endpoint is the signal input.
                if (obj == TI)
                {
                    // val must be a bool or null here, or the cast throws. False and null skip the
                    // calculation but are still passed on below.
                    if ((bool?)val == true)
                    {
                        Point? vo1 = GetPoint(Object1.Value);
                        Point? vo2 = GetPoint(Object2.Value);

                        // If either object has no point, Distance keeps its previous value instead
                        // of being cleared.
                        if (vo1 != null && vo2 != null)
                        {
                            Point p1 = (Point)vo1;
                            Point p2 = (Point)vo2;
                            
                            Distance.Value = GeometryHelper.Dist(p1, p2);
                        }
                    }

                    // The output mirrors the input for true, false and null alike, and it is
                    // written after Distance has been updated.
                    TO.Value = (bool?)val;
                }
            };

            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(Object1, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(Object2, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
