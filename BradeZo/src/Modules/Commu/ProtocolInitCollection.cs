/*
 * Keeps one shared list of protocol script entities and compiles them from script folders.
 * Entities are looked up by project name alone, or by entry path plus project name. The list is
 * saved as a JSON object whose Entitys array holds each entity's own serialized form.
 * ProtocolInitHelper.Compile reuses or creates the entity for a project and disposes its previous
 * loader. It then deletes that project's old files from the Temp folder and compiles the script
 * into a dll and pdb named after the project.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Viewer.View;
using System.IO;
using System.Runtime.Loader;
using static BradeZo.Associate;
using Path = System.IO.Path;

namespace BradeZo.Modules.Commu
{
    /// <summary>
    /// 协议集合
    /// </summary>
    public class ProtocolInitCollection : IDisposable, ISerialize
    {
        /// <summary>
        /// 集合
        /// </summary>
        public SafeListObserverable<ProtocolInitEntity> Entitys { get; set; } = new SafeListObserverable<ProtocolInitEntity>();

        public void Dispose()
        {
            // Disposal runs over a copied list, and then the live collection is emptied, so the
            // singleton stays usable but holds no entities.
            var entitys = Entitys.ToList();
            ///释放掉所有的初始脚本对象
            foreach (var entity in entitys)
            {
                entity.Dispose();
            }
            ///清空集合
            Entitys.Clear();
        }

        public Newtonsoft.Json.Linq.JObject? Serialize() 
        {
            // Produces an object whose Entitys array has one item per entity, in collection order.
            JObject jobj = new JObject();
            JArray jarr = new JArray();
            ///序列化每一个对象
            Entitys.Foreach(entity =>jarr.Add(entity.Serialize()));
            jobj.JsonAdd("Entitys", jarr);
            return jobj;
        }


        public void Deserialize(object? obj, Newtonsoft.Json.Linq.JObject? jobj)
        {
            // A missing Entitys key leaves the collection unchanged. Loaded entities are appended
            // to whatever Entitys already holds, and this collection is passed to each entity's
            // Deserialize.
            if (jobj["Entitys"] != null)
            {
                ///反序列化每个对象
                JArray arr = jobj["Entitys"] as JArray;
                foreach (JToken token in arr)
                {
                    var entity = new ProtocolInitEntity();
                    entity.Deserialize(this, token as JObject);
                    AddEntity(entity);
                }
            }
        }

        #region 单例
        /// <summary>
        /// Created when the type is first used; Compile and the protocol config viewer both work
        /// through this instance.
        /// </summary>
        private static ProtocolInitCollection instance = new ProtocolInitCollection();
        /// <summary>
        /// 协议集合的实例对象
        /// </summary>
        public static ProtocolInitCollection Instance => instance;
        #endregion

        #region 集合功能
        /// <summary>
        /// 获取协议地址
        /// </summary>
        /// <param name="projName">项目名称</param>
        /// <param name="path">入口脚本地址</param>
        /// <returns></returns>
        public ProtocolInitEntity this [string path,string projName] => Entitys.Where(x => x.Path == path && x.ProjName == projName).FirstOrDefault();

        /// <summary>
        /// 通过项目名称获取协议地址
        /// </summary>
        /// <param name="projName">项目名称</param>
        /// <returns></returns>
        public ProtocolInitEntity this[string projName] => Entitys.Where(x => x.ProjName == projName).FirstOrDefault();

        /// <summary>
        /// 添加一个项目实体
        /// </summary>
        /// <param name="entity"></param>
        public void AddEntity(ProtocolInitEntity entity) 
        {
            Entitys.Add(entity);
        }

        /// <summary>
        /// 移除一个项目实体
        /// </summary>
        /// <param name="projName">项目名称</param>
        /// <param name="path">入口脚本地址</param>
        public void RemoveEntity(string projName, string path) 
        {
            // This method takes the project name first, but the two-key indexer takes the path
            // first. An unknown pair yields null, which is then passed to RemoveEntity.
            ProtocolInitEntity entity = this[path, projName];
            RemoveEntity(entity);
        }

        /// <summary>
        /// 移除一个项目实体
        /// </summary>
        /// <param name="entity"></param>
        public void RemoveEntity(ProtocolInitEntity entity)
        {
            Entitys.Remove(entity);
        }
        #endregion
        
        /// <summary>
        /// 获取所有的初始化协议项目
        /// </summary>
        /// <returns></returns>
        public static List<InitDirInfo> GetAllInitProject() 
        {
            ///创建集合
            List<InitDirInfo> infos = new List<InitDirInfo>();
            // Only the direct subfolders of CommuScript under the application directory count as
            // projects; files there and deeper folders are ignored.
            string[] subDir = Directory.GetDirectories(Associate.GetApplicationDirectory() + $"\\CommuScript", "", SearchOption.TopDirectoryOnly);
            ///获取文件结点
            foreach (var path in subDir)
            {
                // The project name is the folder name without anything after its last dot; for
                // example, a folder named Alpha.v2 yields Alpha.
                string projName = System.IO.Path.GetFileNameWithoutExtension(path);
                infos.Add(new InitDirInfo() { Path = path, ProjName = projName });
            }
            return infos;
        }
    }

    /// <summary>
    /// 协议辅助类
    /// </summary>
    public static class ProtocolInitHelper 
    {
        /// <summary>
        /// 通过脚本路径编译脚本生成协议初始化对象
        /// </summary>
        /// <param name="path">脚本目录\入口脚本地址</param>
        /// <returns></returns>
        public static string Compile(this ProtocolInitCollection collection, string projName, string path)
        {
            // The lookup goes through the singleton, while a new entity is added to the collection
            // argument. An existing entity keeps its place and only has its Loader disposed before
            // recompiling.
            ProtocolInitEntity entity = ProtocolInitCollection.Instance[path, projName];
            ///编译之前,释放掉上一次的资源
            entity?.Loader.Dispose();
            if (entity == null)
            {
                entity = new ProtocolInitEntity() { Parent = collection, ProjName = projName, Path = path, DllPath = GetApplicationDirectory()+ $"\\Temp\\{projName}.dll"};
                ///存储到缓冲区
                collection.AddEntity(entity);
            }
            List<string> proteocolInits = new List<string>();

            ///先清除掉上次生成的中间dll文件,否则会占用文件而导致编译报错
            var files = Directory.GetFiles(GetApplicationDirectory() + "\\Temp", "*.*", SearchOption.TopDirectoryOnly);
            // Temp files are matched by name prefix, so for project Proj this also deletes
            // Proj2.dll. A file that cannot be deleted is left in place, and compilation still
            // proceeds.
            foreach (var file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (name.StartsWith(projName))
                {
                    try
                    {
                       File.Delete(file);
                    }
                    catch (Exception e) 
                    {
                        ///删除没删除掉,可能被占用
                    }
                }
            }
            // The dll and pdb are written to the Temp folder under
            // AppDomain.CurrentDomain.BaseDirectory.
            string outdll = AppDomain.CurrentDomain.BaseDirectory + $"Temp{Path.DirectorySeparatorChar}{projName}.dll";
            string pdb = AppDomain.CurrentDomain.BaseDirectory + $"Temp{Path.DirectorySeparatorChar}{projName}.pdb";
            //编译文件
            var error = CodeCompiler.CreateCompiler(projName, path, true, true, outdll, pdb);
            var info = CodeCompiler.GetCompilerInfo(projName, path, true);
            ///编译失败,返回错误信息
            if (error != "")
            {
                // A non-empty string is the compiler's error text; an empty string means success.
                return error;
            }
            else 
            {
                return "";
            }
        }
    }
}
