using System;
using System.Collections.Generic;
using System.Reflection;
using BradeZo.Viewer.View;

namespace BradeZo.Model
{
    /// <summary>
    /// Shared helpers: a reflection lookup for property values and a property copier that clones
    /// ICopiable values.
    /// </summary>
    public static class GlobalAsset
    {
        public static int DelayTaskCount { get; set; }

        /// <summary>
        /// Retrieves the value of a property, public or non-public, static or instance.
        /// Pass obj to read an instance property; leave it null for a static property.
        /// </summary>
        /// <param name="type">The class type.</param>
        /// <param name="name">The property name.</param>
        /// <param name="obj">The instance to read from.</param>
        /// <returns>
        /// the value of the property, or null if no such property exists.
        /// </returns>
        public static object GetPropertyValue(this Type type, string name, object? obj = null)
        {
            object? value = null;

            // The lookup covers public and non-public, static and instance members, so private and
            // static properties resolve too. If more than one property has this name, GetProperty
            // throws AmbiguousMatchException.
            var prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (prop != null)
                value = prop.GetValue(obj);

            return value;
        }

        public static void CopyProperties(this List<PropertyInfo> properties, object target, object src, bool notApplyWithFormat = false)
        {
            // A null or empty list copies nothing.
            if (properties == null || properties.Count == 0) return;

            try
            {
                foreach (var item in properties)
                {
                    object data = item.GetValue(src);
                    if (data is ICopiable)
                    {
                        data = ((ICopiable)data).IClone(target);
                    }
                    // If writing one property fails, the error is ignored and the remaining
                    // properties are still copied.
                    try
                    {
                        if (item.CanWrite) item.SetValue(target, data);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
            }
        }


    }
}
