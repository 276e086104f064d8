/*
 * Keeps a global registry of typed conversion functions keyed by source and destination type.
 * ObjectConverterFactory wraps a delegate in an ObjectConverter and registers it once per type
 * pair. GetConverter finds the entry for an object's runtime type and calls its ConvertFunc
 * through reflection, returning the result with a success flag.
 */
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System.Data;
using System.Reflection;

namespace BradeZo.Modules.Database
{
    public class ObjectConverterBase
    {
        public Type SrcType { get; set; }
        public Type DestType { get; set; }

        /// <summary>
        /// Resolved to ConvertFunc in the constructor, so callers holding only the untyped base can
        /// invoke the conversion without knowing TSrc and TDest.
        /// </summary>
        public System.Reflection.MethodInfo ConverterMethod { get; set; }
    }


    public class ObjectConverter<TSrc, TDest> : ObjectConverterBase
    {
        public Func<TSrc, TDest> Converter { get; set; }

        /// <summary>
        /// Casts obj to TSrc, so a mismatched object throws; with no delegate set it returns
        /// default(TDest).
        /// </summary>
        public TDest ConvertFunc(object obj)
        {
            if (Converter != null)
                return Converter((TSrc)obj);
            return default;
        }

        public ObjectConverter()
        {
            SrcType = typeof(TSrc);
            DestType = typeof(TDest);
            this.ConverterMethod = this.GetType().GetMethod("ConvertFunc", BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public |
                BindingFlags.NonPublic);
        }
    }

    public class ObjectConverterCollection
    {
        private static ObjectConverterCollection instance = new ObjectConverterCollection();

        public static ObjectConverterCollection Instance
        {
            get
            {
                return instance;
            }
        }

        public SafeList<ObjectConverterBase> Converters { get; set; } = new SafeList<ObjectConverterBase>();
        public ObjectConverterBase this[Type src, Type dest]
        {
            get
            {
                // Uses exact type equality, so a converter registered for a base class or
                // interface is not found for a derived runtime type.
                return Converters.Where(x => x.SrcType == src && x.DestType == dest).FirstOrDefault();
            }
        }
    }


    public static class ObjectConverterHelper
    {
        public static bool ObjectConverterFactory<TSrc, TDest>(Func<TSrc, TDest> func)
        {
            if (func == null)
                return false;
            var item = ObjectConverterCollection.Instance[typeof(TSrc), typeof(TDest)];
            // Returns false instead of replacing an existing converter, so the first registration
            // for a type pair stays in effect.
            if (item != null)
                return false;
            var conv = new ObjectConverter<TSrc, TDest>();
            conv.Converter = func;
            ObjectConverterCollection.Instance.Converters.Add(conv);
            return true;
        }

        /// <summary>
        /// Returns (default, false) for a null source or when no converter matches the runtime
        /// type; otherwise it returns (result, true), even if the converter itself produced
        /// default.
        /// </summary>
        internal static (TDest, bool) GetConverter<TDest>(this object src)
        {
            if (src == null)
                return (default, false);
            var typeSrc = src.GetType();
            var conv = ObjectConverterCollection.Instance[typeSrc, typeof(TDest)];
            if (conv == null)
                return (default, false);
            if (conv.ConverterMethod == null)
                return (default, false);
            var res = conv.ConverterMethod.Invoke(conv, new object[] { src });
            return ((TDest)res, true);
        }
    }

}
