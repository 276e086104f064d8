/*
 * Keeps one shared list of script entities, saves it as a JSON object holding an "Entitys" array,
 * and rebuilds and starts the entities when loading. Deserialize first adds every entity from the
 * array. It then calls Load, Init and RunMain on each entity in turn. Dispose disposes every
 * entity and empties the list. Entities find their way back to this collection through Parent, and
 * AppScriptEntity.Dispose uses it to remove itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Modules.Commu;

namespace BradeZo.Modules.ScriptEditor
{
    public class AppScriptCollection : IDisposable, ISerialize
    {

        /// <summary>
        /// The static field is created once when the type is first used, and every caller shares it
        /// through Instance.
        /// </summary>
        private static AppScriptCollection instance = new AppScriptCollection();
        public static AppScriptCollection Instance =>instance;


        public  void Dispose()
        {
            // Each entity's Dispose calls Parent?.RemoveEntity(this), which removes it from
            // Entitys. The loop therefore walks a copy so that the list is not changed while it is
            // being enumerated.
            var list=Entitys.ToList();

            foreach (var entity in list)
            {
                entity.Dispose();
            }

            Entitys.Clear();
        }

        public Newtonsoft.Json.Linq.JObject Serialize()
        {

            Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();

            //任务实体序列化
            Newtonsoft.Json.Linq.JArray jarr =
                new Newtonsoft.Json.Linq.JArray();

            Entitys.Foreach(entity =>
            {
                jarr.Add(entity.Serialize());
            });

            Model.Commu.CommuHelper.JsonAdd(jobj, nameof(Entitys), jarr);

            return jobj;
        }

        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            // When the key is missing, no entity is added, but the start-up pass below still runs
            // over any entities already in the list.
            if (jobj[nameof(Entitys)] != null)
            {
                Newtonsoft.Json.Linq.JArray jarr = jobj[nameof(Entitys)] as Newtonsoft.Json.Linq.JArray;

                //加载每一个实体
                foreach (Newtonsoft.Json.Linq.JToken jitem in jarr)
                {
                    AppScriptEntity entity = new AppScriptEntity();
                    entity.Deserialize(this, jitem as Newtonsoft.Json.Linq.JObject);

                    Entitys.Add(entity);
                }
            }

            //加载后依次初始化任务实例
            Entitys.Foreach(entity => {

                // Load's false result and the error strings from Init and RunMain are ignored.
                // Only thrown exceptions are caught, and they are dropped so that the remaining
                // entities still start.
                try
                {
                    entity.Load();
                    entity.Init();
                    entity.RunMain();
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// 实物实体数组
        /// </summary>
        public Model.Global.SafeListObserverable<AppScriptEntity> Entitys { get; set; }
            = new Model.Global.SafeListObserverable<AppScriptEntity>();

        /// <summary>
        /// The key order is path first, then project name. A miss returns null, and when there are
        /// duplicates the first match wins.
        /// </summary>
        public AppScriptEntity this[ string path,string projName]
        {
            get
            {
                var item= Entitys.Where(x => x.Path == path && x.ProjName == projName).FirstOrDefault();

                return item;
            }
        }

        /// <summary>
        /// This overload takes the project name first, the reverse of the indexer's order. It hands
        /// on whatever the indexer returns, including null.
        /// </summary>
        public void RemoveEntity(string projName,string path)
        {
            var item = this[path, projName];

            RemoveEntity(item);
        }

        public void RemoveEntity(AppScriptEntity entity)
        {
            Entitys.Remove(entity);
        }

        //加载所有启动工程目录
        public static List<InitDirInfo> GetAllInitProject()
        {
            List<InitDirInfo> list = new List<InitDirInfo>();

            // Each top-level subfolder of the application's "script" folder becomes one entry.
            // ProjName drops the text after the last dot, so a folder "My.Proj" gives ProjName
            // "My".
            foreach (var item in System.IO.Directory.GetDirectories(Associate.GetApplicationDirectory() + "\\script", "", System.IO.SearchOption.TopDirectoryOnly))
            {
                string projName = System.IO.Path.GetFileNameWithoutExtension(item);

                list.Add(new InitDirInfo() 
                { Path = item, ProjName=projName });
             
            }

            return list;
        }

        //插入测试对象，非正式启动
        public void Test()
        {
            // Every project found is passed to AppScriptHelper.Compile together with this
            // collection.
            var list= GetAllInitProject();

            foreach (var item in list)
            {
                AppScriptHelper.Compile(this, item.ProjName, item.Path);
            }
        }
    }
}
