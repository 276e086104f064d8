/*
 * Stores typed runtime values in a list and looks them up by exact type, with an optional name.
 * Entries are written through the RunTimeInfoHelper extension methods and read through Get, Take
 * and ExistTake on the collection. Dispose empties and drops the list, after which lookups return
 * null, default or false. Matching compares the stored Type with typeof(T) for equality, and the
 * first match in list order wins.
 */
using static BradeZo.Model.Navigation.RouteHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Model.Interface
{
    public class RunTimeInfoCollection : IRunTimeInfoCollection, IDisposable
    {
        public SmartArray<IRunTimeInfo> RunTimeInfos { get; set; } = new SmartArray<IRunTimeInfo>();


        public IRunTimeInfo this[int idx] { get => RunTimeInfos[idx]; }

        /// <summary>
        /// A value stored as string is not found by Get&lt;object&gt;(), because the type must be
        /// equal, not just assignable.
        /// </summary>
        public IRunTimeValue<T> Get<T>()
        {
            if (this.RunTimeInfos == null) return null;
            var target = this.RunTimeInfos.Where(x => x.Type == typeof(T)).FirstOrDefault();
            if (target == null) return null;
            return target as IRunTimeValue<T>;
        }
        public T Take<T>()
        {
            if (this.RunTimeInfos == null) return default;
            var target = this.RunTimeInfos.Where(x => x.Type == typeof(T)).FirstOrDefault();
            if (target == null) return default;
            var value = (target as RunTimeValue<T>).Value;
            return value;
        }

        /// <summary>
        /// Name matching ignores case and surrounding spaces, so " Speed " finds an entry added as
        /// "speed". Add compares names exactly, so two entries that differ only in case can both be
        /// stored, and only the first is returned here.
        /// </summary>
        public T Take<T>(string name)
        {
            if (this.RunTimeInfos == null) return default;
            var target = this.RunTimeInfos.Where(x => x.Type == typeof(T) && x.Name.ToLower().Trim() == name.ToLower().Trim()).FirstOrDefault();
            if (target == null) return default;
            var value = (target as RunTimeValue<T>).Value;
            return value;
        }

        public bool ExistTake<T>(string name)
        {
            if (this.RunTimeInfos == null) return false;
            var target = this.RunTimeInfos.Where(x => x.Type == typeof(T) && x.Name.ToLower().Trim() == name.ToLower().Trim()).FirstOrDefault();
            if (target == null) return false;
            return true;
        }

        public void Dispose()
        {
            RunTimeInfos?.Clear();
            this.RunTimeInfos = null;
        }
    }

    public static class RunTimeInfoHelper
    {
        public static IRunTimeInfoCollection FactoryCreate()
        {
            RunTimeInfoCollection runTimeInfo = new RunTimeInfoCollection();
            return runTimeInfo;
        }

        public static IRunTimeInfoCollection Add<T>(this IRunTimeInfoCollection collection, string name, T value)
        {
            // Replaces any entry with the same exact name and type, so each name and type pair is
            // stored at most once. The new entry is always appended at the end.
            var oldInfo = collection.RunTimeInfos.Where(x => x.Name == name && x.Type == typeof(T)).FirstOrDefault();
            if (oldInfo != null)
                collection.RunTimeInfos.Remove(oldInfo);
            collection.RunTimeInfos.Add(new RunTimeValue<T>() { Name = name, Value = value, Type = typeof(T) });
            return collection;
        }

        /// <summary>
        /// Unnamed values are keyed by the type's short name. For example, Add(5) stores the name
        /// "Int32", which Take&lt;int&gt;("int32") also finds.
        /// </summary>
        public static IRunTimeInfoCollection Add<T>(this IRunTimeInfoCollection collection, T value)
        {
            var oldInfo = collection.RunTimeInfos.Where(x => x.Name == typeof(T).Name && x.Type == typeof(T)).FirstOrDefault();
            if (oldInfo != null)
                collection.RunTimeInfos.Remove(oldInfo);
            collection.RunTimeInfos.Add(new RunTimeValue<T>() { Name = typeof(T).Name, Value = value, Type = typeof(T) });
            return collection;
        }
    }
}
