/*
 * Binds a communication channel to a protocol script compiled into a DLL. Each entity records the
 * script path, the class name and the DLL path, and owns a loader for that DLL. Load creates an
 * IProtocol from the class BradeZo.<ProjName> for a given ICommuMedia and registers it in the
 * global script list. Clone makes a per-channel copy whose CloneFrom always points at the first
 * source, and that source keeps one child per media in Children. Dispose tears down the channels
 * bound to the protocol, then the clones, the script registration, the loader and the link to the
 * parent collection.
 */
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Commu.Protocol;
using static BradeZo.Model.Global;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Commu
{
    public class ProtocolInitEntity : IDisposable, ISerialize
    {
        /// <summary>
        /// 存储在script下的绝对路径
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 类名
        /// </summary>
        public string ProjName { get; set; }
        /// <summary>
        /// 路径
        /// </summary>
        public string DllPath { get; set; }
        /// <summary>
        /// 克隆对象
        /// </summary>
        public ProtocolInitEntity CloneFrom { get; set; }
        /// <summary>
        /// Set by Deserialize from the owning collection; Dispose uses it to remove this entity
        /// from that collection.
        /// </summary>
        public ProtocolInitCollection Parent { get; set; }
        /// <summary>
        /// 初始化类对象
        /// </summary>
        public IProtocol ProtocolInitObject { get; set; }
        /// <summary>
        /// 加载器
        /// </summary>
        public PCLoader Loader { get; set; }
        /// <summary>
        /// 子通道（当前协议用于的通道）
        /// </summary>
        public SafeList<(ProtocolInitEntity, ICommuMedia)> Children { get; set; } = new SafeList<(ProtocolInitEntity, ICommuMedia)>();
        /// <summary>
        /// Every entity, clones included, gets its own loader from the factory.
        /// </summary>
        public ProtocolInitEntity():base()
        {
            Loader = PCLoaderCollectionHelper.PCLoaderFactory();
        }

        /// <summary>
        /// 克隆当前对象用于新的通道使用
        /// </summary>
        public ProtocolInitEntity Clone(ICommuMedia media)
        {
            //克隆当前对象
            ProtocolInitEntity initEntity = new ProtocolInitEntity();
            // Only the three path fields are copied; the new entity has no protocol object until
            // Load is called on it.
            initEntity.Path = this.Path;
            initEntity.ProjName = this.ProjName;
            initEntity.DllPath = this.DllPath;
            //寻找下一级的克隆源头
            initEntity.CloneFrom=this.CloneFrom == null?this : this.CloneFrom;
            //记录克隆的协议用于何方
            var remove = initEntity.CloneFrom.Children.Where(x=>x.Item2== media).ToList();
            // Drops any earlier clone for the same media, so the source holds at most one child
            // per channel. For example, if A is cloned for M1 and then again for M1, the first
            // (clone, M1) entry is replaced. If a clone B of A is cloned for M2, the result also
            // points at A and is listed in A's Children.
            initEntity.CloneFrom.Children.RemoveRange(remove);
            initEntity.CloneFrom.Children.Add((initEntity, media));
            return initEntity;
        }
        /// <summary>
        /// Writes only the three path fields; the protocol object, parent and children are rebuilt
        /// at runtime.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            CommuHelper.JsonAdd(jobj, "Path", Path);
            CommuHelper.JsonAdd(jobj, "ProjName", ProjName);
            CommuHelper.JsonAdd(jobj, "DllPath", DllPath);
            return jobj;
        }
        /// <summary>
        /// obj is taken as the owning ProtocolInitCollection; any other type leaves Parent null.
        /// </summary>
        public void Deserialize(object obj,JObject jobj)
        {
            Parent = obj as ProtocolInitCollection;
            Path = jobj["Path"]?.ToString();
            ProjName = jobj["ProjName"]?.ToString();
            if (Path.EndsWith(".dll"))
                Path = Associate.GetApplicationDirectory() + "\\CommuScript\\" + ProjName;
            DllPath = jobj["DllPath"]?.ToString();

            // Loads the assembly as soon as it is read, so a later Load can find it through this
            // loader.
            Loader.LoadAssembly(DllPath);
        }
        /// <summary>
        /// 根据路径加载脚本 并创建对应对象
        /// </summary>
        public bool Load(ICommuMedia commu)
        {
            //先清除之前的对象映射关系
            if (ProtocolInitObject != null)
            {
                // Any protocol object from an earlier Load gets its maps unregistered and is
                // disposed before a new one is created.
                ProtocolInitObject.Maps.Foreach(map =>
                {
                    if (map == null) return;
                    map.UnRegisterSelf();
                });
                ProtocolInitObject.Dispose();
            }
            // A missing DLL returns false, but the earlier protocol object has already been
            // disposed by this point.
            if (!File.Exists(DllPath)) return false;
            try
            {
                System.Reflection.Assembly assembly = null;
                // A global search comes first; a loader is only used when that search finds
                // nothing.
                assembly = Instance.PCLoaderGlobal.SearchAssembly(DllPath);
                if(assembly== null)
                {
                    //先看现有的协议对象里面有没有加载
                    if (CloneFrom != null)
                        assembly = CloneFrom.Loader.LoadAssembly(DllPath);
                    else
                        assembly = Loader.LoadAssembly(DllPath);
                }
                
                // The type must be named BradeZo.<ProjName> and have a constructor taking
                // ICommuMedia, or Load returns false.
                Type type = assembly.GetType($"BradeZo.{this.ProjName}");
                ConstructorInfo consturct = null;
                try
                {
                    consturct = type?.GetConstructor(new Type[] { typeof(ICommuMedia) });
                }
                catch (Exception c)
                {
                    ExceptionHelper.ToExceptionString(c);
                }
                // A missing type or a missing (ICommuMedia) constructor both end here with false.
                if (consturct == null) return false;

                try
                {
                    // The "as" cast gives null if the created object does not implement IProtocol,
                    // which then returns false below.
                    ProtocolInitObject = consturct.Invoke(new object[] { commu }) as IProtocol;
                }
                catch (Exception c)
                {
                    ExceptionHelper.ToExceptionString(c);
                    ProtocolInitObject = null;
                }
                if (ProtocolInitObject == null) return false;
                // The (object, entity) pair is what Dispose looks up to remove this registration.
                Instance.PCScripts.Add((ProtocolInitObject, this));//加载了把脚本加入进来 删除的时候也好删除
                return true;
            }
            catch
            {
                // Any other failure, such as a null assembly, also returns false.
                return false;
            }
        }

        public bool Running { get; set; }

        /// <summary>
        /// Disposal order matters: bound channels first, then clones, then the script registration
        /// and protocol, and the loader last, after nothing uses the assembly's objects.
        /// </summary>
        public void Dispose()
        {
            //释放上一级对应的通道绑定
            Instance.AllCommus.Foreach(commu =>
            {
                // Only channels whose protocol is this exact object are torn down; the null check
                // keeps channels that have no protocol from matching while this entity is
                // unloaded.
                if (commu.Protocol == ProtocolInitObject && ProtocolInitObject != null)
                {
                    commu.Protocol?.Dispose();
                    commu.Dispose();
                    commu.Protocol = null;
                    commu.ProtocolInitEntity= null;
                }
            });
            //释放子协议
            foreach (var item in Children.ToList())
            {
                // Each clone is disposed recursively; the loop runs over a copy of the list so the
                // list can change while it runs.
                item.Item1.Dispose();
            }
            Children.Clear();
            //解除内存绑定
            try
            {
                // Matches both the object and this entity; FirstOrDefault gives a default tuple
                // when nothing matches.
                var script=Instance.PCScripts.Where(x=> x.Item1==ProtocolInitObject&& x.Item2 == this).FirstOrDefault();
                Instance.PCScripts.Remove(script);

                if (ProtocolInitObject != null)
                {
                    ProtocolInitObject.Maps.Foreach(map =>
                    {
                        if (map == null) return;
                        map.UnRegisterSelf();
                    });
                    ProtocolInitObject.Dispose();
                    // Clears the script events registered under this class name.
                    API.EventClearScript(ProjName);
                    ProtocolInitObject = null;
                }
            }
            catch
            {
                
            }
            // Runs after the try block, so the loader is disposed even if the steps above threw.
            Loader.Dispose();

            Parent?.RemoveEntity(this);
        }
    }
    public class InitDirInfo
    {
        public string ProjName { get; set; }
        public string Path { get; set; }
    }
}
