using System;
using System.Linq.Expressions;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Compiled property setters, used by bindings in place of PropertyInfo.SetValue.
    /// </summary>
    public static class FastInvoke
    {
        /// <summary>
        /// Builds (target, value) => ((T)target).Property = (PropertyType)value. T is the runtime
        /// type of the target, so the setter also reaches non-public properties of the endpoint.
        /// </summary>
        public static Action<object, object> BuildUntypedSetterT<T>(T target, PropertyInfo property)
        {
            var setter = property.GetSetMethod(true);
            if (setter == null) return null;
            var obj = Expression.Parameter(typeof(object), "target");
            var value = Expression.Parameter(typeof(object), "value");
            var call = Expression.Call(
                Expression.Convert(obj, property.DeclaringType),
                setter,
                Expression.Convert(value, property.PropertyType));
            return Expression.Lambda<Action<object, object>>(call, obj, value).Compile();
        }
    }
}
