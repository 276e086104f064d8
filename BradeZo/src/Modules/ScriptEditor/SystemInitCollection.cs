using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The system initialisation script projects (folder "InitScript", classes implementing
    /// ISystemInit), saved with the map and initialised when it loads.
    /// </summary>
    public class SystemInitCollection : IDisposable, ISerialize
    {
        private static SystemInitCollection instance = new SystemInitCollection();
        public static SystemInitCollection Instance => instance;

        public SafeListObserverable<SystemInitScriptEntity> Entitys { get; set; } = new SafeListObserverable<SystemInitScriptEntity>();

        /// <summary>
        /// First entity matching both Path and ProjName; null when there is none.
        /// </summary>
        public SystemInitScriptEntity this[string path, string projName] => Entitys.Where(x => x.Path == path && x.ProjName == projName).FirstOrDefault();

        public void RemoveEntity(SystemInitScriptEntity entity)
        {
            Entitys.Remove(entity);
        }

        public void Dispose()
        {
            // A snapshot, because each entity's Dispose removes it from Entitys.
            foreach (var entity in Entitys.ToList())
                entity.Dispose();
            // Clears any entity whose Parent was null and so was not removed by its own Dispose.
            Entitys.Clear();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            JArray jarr = new JArray();
            Entitys.Foreach(entity => jarr.Add(entity.Serialize()));
            Model.Commu.CommuHelper.JsonAdd(jobj, nameof(Entitys), jarr);
            return jobj;
        }

        /// <summary>
        /// Restores the entities and loads and initialises each one.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj?[nameof(Entitys)] is JArray jarr)
            {
                foreach (JToken jitem in jarr)
                {
                    SystemInitScriptEntity entity = new SystemInitScriptEntity();
                    entity.Deserialize(this, jitem as JObject);
                    Entitys.Add(entity);
                }
            }
            // Load and Init run for every entity in Entitys, including any that were there before
            // this call.
            Entitys.Foreach(entity =>
            {
                // A failure in one entity is swallowed so the others still start; Init also runs
                // after a failed Load and then only returns an error text.
                try
                {
                    entity.Load();
                    entity.Init();
                }
                catch
                {
                }
            });
        }
    }

    public class SystemInitScriptEntity : IDisposable, ISerialize
    {
        public string Path { get; set; }
        public string ProjName { get; set; }
        public string DllPath { get; set; }
        public SystemInitCollection Parent { get; set; }
        public ISystemInit SystemInitObject { get; set; }
        public PCLoader Loader { get; set; }

        /// <summary>
        /// Set once Init has run, cleared by Dispose.
        /// </summary>
        public bool Running { get; set; } = false;

        public SystemInitScriptEntity()
        {
            // Each entity owns its own loader and disposes it in Dispose.
            Loader = PCLoaderCollectionHelper.PCLoaderFactory();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            Model.Commu.CommuHelper.JsonAdd(jobj, nameof(Path), Path);
            Model.Commu.CommuHelper.JsonAdd(jobj, nameof(ProjName), ProjName);
            Model.Commu.CommuHelper.JsonAdd(jobj, nameof(DllPath), DllPath);
            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            Parent = obj as SystemInitCollection;
            Path = jobj[nameof(Path)]?.ToString();
            ProjName = jobj[nameof(ProjName)]?.ToString();
            DllPath = jobj[nameof(DllPath)]?.ToString();
        }

        /// <summary>
        /// Creates BradeZo.&lt;ProjName&gt; from the dll; false when the dll, the type or its
        /// parameterless constructor is missing, or it is not an ISystemInit.
        /// </summary>
        public bool Load()
        {
            // A missing dll returns false without an exception.
            if (!File.Exists(DllPath))
                return false;
            try
            {
                var ass = Loader.LoadAssembly(DllPath);
                // The type name must be exactly BradeZo.<ProjName>: project "Startup" needs the
                // type BradeZo.Startup.
                var constructor = ass?.GetType($"BradeZo.{ProjName}")?.GetConstructor(Type.EmptyTypes);
                if (constructor == null)
                    return false;
                SystemInitObject = constructor.Invoke(null) as ISystemInit;
                if (SystemInitObject == null)
                    return false;
                // Registered together with this entity, so Dispose can remove exactly this pair.
                Instance.PCScripts.Add((SystemInitObject, this));
                return true;
            }
            catch (Exception e)
            {
                Model.ExceptionHelper.ToExceptionString(e);
                return false;
            }
        }

        public string Init()
        {
            // Failures come back as text rather than exceptions; "" means success.
            if (SystemInitObject == null)
                return "没有实例对象";
            try
            {
                SystemInitObject.Init();
                // Running is set only when Init returned without throwing.
                Running = true;
            }
            catch (Exception e)
            {
                Model.ExceptionHelper.ToExceptionString(e);
                return e.Message;
            }
            return "";
        }

        public void Dispose()
        {
            try
            {
                SystemInitObject?.Dispose();
                var item = Instance.PCScripts.Where(x => x.Item1 == SystemInitObject && x.Item2 == this).FirstOrDefault();
                Instance.PCScripts.Remove(item);
            }
            catch (Exception e)
            {
                Model.ExceptionHelper.ToExceptionString(e);
            }
            SystemInitObject = null;
            Running = false;
            // The loader is disposed after the script object that was created from its assembly.
            Loader.Dispose();
            // Removes itself from the parent, which is why the collection's Dispose iterates a
            // snapshot.
            Parent?.RemoveEntity(this);
        }
    }

    public static class SystemInitHelper
    {
        /// <summary>
        /// Returns "" on success, otherwise the error text; the entity is registered first.
        /// </summary>
        public static string Compile(this SystemInitCollection collection, string projName, string path)
        {
            SystemInitScriptEntity entity = collection[path, projName];
            // An entity that is already registered only has its loader disposed here; it is
            // neither re-created nor reloaded.
            entity?.Loader.Dispose();
            if (entity == null)
            {
                // DllPath is <application directory>\Temp\<projName>.dll, e.g. Temp\Startup.dll
                // for "Startup".
                entity = new SystemInitScriptEntity() { Parent = collection, ProjName = projName, Path = path, DllPath = Associate.GetApplicationDirectory() + $"\\Temp\\{projName}.dll" };
                collection.Entitys.Add(entity);
            }
            // The entity stays registered even when compiling fails.
            return AppScriptHelper.CompileToTemp(projName, path);
        }
    }
}
