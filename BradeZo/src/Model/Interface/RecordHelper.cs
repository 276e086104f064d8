/*
 * Accumulates elapsed wall-clock seconds into a double property picked by a lambda such as x =>
 * x.Info.IdleTime. CreateTime finds or creates a RecordItem for the object and property name in
 * the shared Items list. It stores the start time and, for a one-level nested access, the
 * intermediate object. ClearTime restarts the clock without adding anything. AddTime adds the
 * seconds since the last call or reset to the property, then restarts the clock. Records are keyed
 * by object reference and final property name only, so two lambdas ending in the same property
 * name on one object share a record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using static BradeZo.Model.Global;

namespace BradeZo.Model.Interface
{
    public class RecordItem
    {
        /// <summary>
        /// Holds only the immediate owner property of the accessed member, so one level of nesting
        /// is supported.
        /// </summary>
        public List<PropertyInfo> NestProperties { get; set; } = new List<PropertyInfo>();
        public object Obj { get; set; }
        public PropertyInfo Property { get; set; }
        public string PropertyName { get; set; }
        public DateTime LastTime { get; set; } = DateTime.Now;
        public object LastObj { get; set; }
        public List<(PropertyInfo, object)> NestPropertyObjects { get; set; } = new List<(PropertyInfo, object)>();
    }
    public static  class RecordHelper
    {
        /// <summary>
        /// Static list shared by all callers; nothing in this class removes entries.
        /// </summary>
        public static SafeList<RecordItem> Items { get; set; } = new SafeList<RecordItem>();
        public static RecordItem CreateTime<T, TValue>(this object obj, Expression<Func<T, TValue>> memberAccess)
        {
            if (obj != null && memberAccess != null && memberAccess.Body != null)
            {
                PropertyInfo property = null;

                // The lambda body must be a member access; any other body, such as x => x.A + 1,
                // fails this cast.
                var me = (MemberExpression)memberAccess.Body;


                if (me.Member is PropertyInfo member)
                    property = member;

                if (property is null)
                {
                    return null;
                }

                // Searches a snapshot, so the lookup and the following Add are separate steps on
                // the shared list.
                var selected = Items.ToList().Where(x => x.Obj == obj && x.PropertyName == property.Name).FirstOrDefault();
                if (selected == null)
                {
                    var record = new RecordItem()
                    {
                        LastTime = DateTime.Now,
                        Obj = obj,
                        PropertyName = property.Name,
                        Property = property,
                    };

                    Items.Add(record);

                    selected = record;
                    //生成多级字段
                    if (me.Expression is MemberExpression ownerAccess)
                    {
                        var ownerProperty = ownerAccess.Member as PropertyInfo;

                        if (ownerProperty != null)
                            selected.NestProperties.Add(ownerProperty);


                        // Reads the owner object from obj once, when the record is created, and
                        // keeps it in LastObj so AddTime writes to it rather than to obj.
                        var nestobj = obj;
                        foreach (var nestproperty in selected.NestProperties)
                        {
                            var val_nestpro = nestproperty.GetValue(nestobj);
                            if (val_nestpro != null)
                            {
                                selected.NestPropertyObjects.Add((nestproperty, val_nestpro));
                                selected.LastObj = val_nestpro;
                            }
                        }

                    }

                }

                // An existing record is returned unchanged, keeping the LastTime set by the
                // previous call.
                return selected;
            }
            return null;
        }

        public static void ClearTime<T,TValue>(this object obj, Expression<Func<T,TValue>> memberAccess)
        {
            if (obj == null)
                return;
            if (memberAccess == null || memberAccess.Body == null)
                return;

            PropertyInfo property = null;

            var me = (MemberExpression)memberAccess.Body;


            if (me.Member is PropertyInfo member)
                property = member;

            if (property == null)
                return;


            // Creates the record when absent, so calling this first starts timing from now.
            var selected = CreateTime(obj, memberAccess);

            selected.LastTime = DateTime.Now;

        }
        public static void AddTime<T, TValue>(this object obj, Expression<Func<T, TValue>> memberAccess)
        {
            if (obj == null)
                return;
            if (memberAccess == null || memberAccess.Body == null)
                return;

            PropertyInfo property = null;

            var me = (MemberExpression)memberAccess.Body;


            if (me.Member is PropertyInfo member)
                property = member;

            if (property == null)
                return;

     

            var selected = CreateTime(obj, memberAccess);

            // Writes to the recorded nested object when there is one, otherwise to obj itself.
            var target = selected.LastObj == null ? obj : selected.LastObj;
            //累加时间

            var timespan = DateTime.Now - selected.LastTime;
            // With a last time of 10:00:00 and a current time of 10:00:30, this adds 30. The first
            // call right after CreateTime adds almost nothing because LastTime was just set.
            var val = Math.Abs(timespan.TotalSeconds);

            // The clock restarts before the write, so if the write below fails, those seconds are
            // dropped.
            selected.LastTime = DateTime.Now;

            try
            {
                // Only works for a double property; for any other type the unboxing cast throws,
                // the exception is swallowed and the value stays unchanged.
                var value = (double)property.GetValue(target);

                value += val;

                property.SetValue(target, value);
            }
            catch
            {

            }

        }
    }
}
