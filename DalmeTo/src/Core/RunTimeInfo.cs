using System;
using System.Linq;

namespace DalmeTo
{
    /// <summary>
    /// A named value handed to a route search (the vehicle, "起始点", "目标点", ...).
    /// </summary>
    public class RunTimeInfo<T> : IRunTimeInfo, IRunTimeValue<T>
    {
        public string Name { get; set; }
        public Type? Type { get; set; } = typeof(T);
        public T Value { get; set; }
    }

    public class RunTimeInfoCollection : IRunTimeInfoCollection
    {
        public SmartArray<IRunTimeInfo> RunTimeInfos { get; set; } = new SmartArray<IRunTimeInfo>();

        public IRunTimeInfo this[int idx] => RunTimeInfos.ElementAtOrDefault(idx);

        /// <summary>The first value of type T, whatever its name; null when there is none.</summary>
        public IRunTimeValue<T> Get<T>() => RunTimeInfos.OfType<IRunTimeValue<T>>().FirstOrDefault();

        public T Take<T>()
        {
            var value = Get<T>();
            return value == null ? default : value.Value;
        }

        public T Take<T>(string name)
        {
            var value = Find<T>(name);
            return value == null ? default : value.Value;
        }

        public bool ExistTake<T>(string name) => Find<T>(name) != null;

        internal IRunTimeValue<T> Find<T>(string name)
            => RunTimeInfos.Where(x => x != null && x.Name == name).OfType<IRunTimeValue<T>>().FirstOrDefault();

        public void Dispose() => RunTimeInfos.Clear();
    }

    public static class RunTimeInfoHelper
    {
        /// <summary>Adds a value named after its type.</summary>
        public static void Add<T>(IRunTimeInfoCollection collection, T value) => Add(collection, typeof(T).Name, value);

        /// <summary>Adds a named value, replacing one of the same name and type.</summary>
        public static void Add<T>(IRunTimeInfoCollection collection, string name, T value)
        {
            var exist = collection.RunTimeInfos.Where(x => x != null && x.Name == name).OfType<IRunTimeValue<T>>().FirstOrDefault();
            if (exist != null)
                exist.Value = value;
            else
                collection.RunTimeInfos.Add(new RunTimeInfo<T> { Name = name, Value = value });
        }
    }
}
