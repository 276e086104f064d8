using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.PPT
{ //// Wrap up a concrete, generic collection along with a
    //// Fully qualified type name.
    //// Doing this will allow code to call the non generic extension methods without ambiguity.

    public class PropertyDetailCollection
    {
        private string typeName = "";
        private Dictionary<string, PropertyDetail> map = new Dictionary<string, PropertyDetail>();
        private List<PropertyInfo> properties = new List<PropertyInfo>();
        public PropertyDetailCollection(string typeName)
        {
            this.typeName = typeName;
        }
        public string TypeName
        {
            set { typeName = value; }
            get { return typeName; }
        }
        public Dictionary<string, PropertyDetail> Map
        {
            set { map = value; }
            get { return map; }
        }
        public List<PropertyInfo> Properties
        {
            set { properties = value; }
            get { return properties; }
        }

        /// <summary>
        /// Merges another collection into this one. For a key present in both maps, this
        /// collection's entry is kept.
        /// </summary>
        public void Combine(PropertyDetailCollection other)
        {
            if (other == null) return;
            foreach (var c in other.Map)
            {
                if (!this.Map.ContainsKey(c.Key))
                    this.Map.Add(c.Key, c.Value);
            }

            // Only the other collection's first property is tested; if it is absent here, the
            // whole list is appended. An empty other list appends nothing.
            if (this.Properties.IndexOf(other.Properties.FirstOrDefault()) == -1)
                this.Properties.AddRange(other.Properties);
        }
    }

    // PropertyCollection Extension Method Wrappers- (Create New Map And Attach Via Extension Method)
    // For Each New Method Name And Body. You Must Copy This Code.
    public static class PPTHelper
    {
        /// <summary>
        /// Adds an entry for the property chosen by a lambda such as x =&gt; x.Width. The body must
        /// be a direct member access; a conversion or a call in the body fails the cast below.
        /// </summary>
        public static PropertyDetail PropertyAdd<T, TValue>(this PropertyDetailCollection show, Expression<Func<T, TValue>> memberAccess, string _keyname, PropertyDetail.WorkSystemModeEnum workMode = PropertyDetail.WorkSystemModeEnum.AllMode)
        {
            if (memberAccess == null || memberAccess.Body == null) return null;
            PropertyInfo prop = null;

            //get the MemberExpression of memberAccess
            var memberExp = (MemberExpression)memberAccess.Body;
            //Get the PropertyInfo from the MemberExpression
            PropertyInfo tmp = memberExp.Member as PropertyInfo;
            if (tmp != null)
            { //if the property isn't IN the properties list for the collection, is a normal property, add it.
                // Only the first entry for a given PropertyInfo receives it. Later entries for the
                // same property pass null as prop.
                if (!show.Properties.Contains(tmp))
                {
                    prop = tmp;
                    show.Properties.Add(tmp);
                }
            }

            var item = new PropertyDetail(show.Map, prop, show.TypeName, memberExp.Member.Name, _keyname);
            // Signed integer and floating types set the value check. Bool and all other types keep
            // PropertyDetail's default.
            if (memberExp.Type == typeof(int) || memberExp.Type == typeof(short) || memberExp.Type == typeof(byte) || memberExp.Type == typeof(long))
            {
                item.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Integer;
            }
            else if (memberExp.Type == typeof(double) || memberExp.Type == typeof(float) || memberExp.Type == typeof(decimal))
            {
                item.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Number;
            }
            else if (memberExp.Type == typeof(bool))
            {
            }

            item.WorkMode = workMode;

            return item;
        }

        /// <summary>
        /// Entry with no backing property. The key name is used both as the member name and as the
        /// key name.
        /// </summary>
        public static PropertyDetail PropertyAdd(this PropertyDetailCollection show, string _keyname, PropertyDetail.WorkSystemModeEnum workMode = PropertyDetail.WorkSystemModeEnum.AllMode)
        {
            var item = new PropertyDetail(show.Map, null, show.TypeName, _keyname, _keyname);
            item.WorkMode = workMode;
            return item;
        }

      

        public static void PropertyRemove(this PropertyDetailCollection show, string _keyname)
        {
            // Removes the first entry whose Keyname matches. With no match the pair is default,
            // its Key is null, and nothing is removed.
            var arr = show.Map.Where(x => x.Value.Keyname == _keyname).FirstOrDefault();
            if (arr.Key != null && show.Map.ContainsKey(arr.Key)) show.Map.Remove(arr.Key);
        }


    }
}
