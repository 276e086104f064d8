/*
 * Holds a global registry of named operations that a client can trigger on objects, each tied to a
 * CLR type, a control kind, an action and a match predicate. InfoOperateHelper registers
 * operations into the shared SafeList, reusing an existing entry when name, type and control
 * already match, and InfoOperateInit fills the registry with the operations for Agv and Station
 * when its singleton is created. The collection then serializes either the whole list or, through
 * MatchJson, only the names whose predicate accepts a given object.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using System;
using System.Linq;

namespace BradeZo.Modules.BSFrame
{
    public class InfoOperate
    {
        public Type Type { get; set; }
        public string Name { get; set; }
        public InfoOperateControl Control { get; set; }

        public Action<string, object> Action { get; set; } = null;

        public Func<object, bool> Match { get; set; } = null;

        /// <summary>
        /// Only Name and Control (as its integer value) are sent; Type, Action and Match stay on
        /// the server side.
        /// </summary>
        public JObject ToJson()
        {
            var obj = new JObject();
            obj.Add(new JProperty("Name", Name));
            obj.Add(new JProperty("Control", (int)Control));
            return obj;
        }
    }
    public class InfoOperateCollection
    {
        public static InfoOperateCollection Instance => instance;
        static InfoOperateCollection instance = new();
        public SafeList<InfoOperate> InfoOperates { get; set; } = new();
        public JArray ToJsonArray()
        {
            JArray arr = new JArray();
            foreach (var item in InfoOperates)
            {
                var subobj = item.ToJson();
                arr.Add(subobj);
            }
            return arr;
        }
        /// <summary>
        /// Returns the names of the operations that apply to obj; an operation with no Match is
        /// skipped, since a null result compared with true is false. Example: for an Agv, the five
        /// Agv entries match and the two Station entries do not.
        /// </summary>
        public JArray MatchJson(object obj)
        {
            JArray arr = new JArray();
            foreach (var item in InfoOperates)
            {
                if(item.Match?.Invoke(obj)==true)arr.Add(item.Name);
            }
            return arr;
        }
    }
    public static class InfoOperateHelper
    {
        /// <summary>
        /// Operations are keyed by name, T and control; when one already exists it is returned
        /// unchanged and the supplied action and match are discarded, so registering twice neither
        /// duplicates nor replaces an entry.
        /// </summary>
        public static InfoOperate InfoOperateFactory<T>(string name, InfoOperateControl control,Action<string,object> action,Func<object, bool> match)
        {
            var type = typeof(T);
            var ret = InfoOperateCollection.Instance.InfoOperates.Where(x =>  x.Name == name&&
            x.Type == type&&x.Control == control).FirstOrDefault();
            if (ret == null)
            {
                ret = new InfoOperate() { Type = type, Name = name, Control = control ,Action = action, Match=match};
                InfoOperateCollection.Instance.InfoOperates.Add(ret);
            }
            return ret;
        }
    }
    public class InfoOperateInit
    {
        public static InfoOperateInit Instance => instance;
        static InfoOperateInit instance = new();
        /// <summary>
        /// Registers five Agv operations and two Station operations; each predicate accepts only an
        /// instance of the operation's own type.
        /// </summary>
        public InfoOperateInit()
        {
            InfoOperateHelper.InfoOperateFactory<Agv>("暂停", InfoOperateControl.Button, (name,obj)=>
            {
                var agv = obj as Agv;
            },
                (obj) =>
                {
                    if (obj is not Agv) return false;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Agv>("恢复", InfoOperateControl.Button, (name, obj) =>
            {
                var agv = obj as Agv;
            },
                (obj) =>
                {
                    if (obj is not Agv) return false;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Agv>("下线", InfoOperateControl.Button, (name, obj) =>
            {
                var agv = obj as Agv;
            },
                (obj) =>
                {
                    if (obj is not Agv) return false;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Agv>("抽检", InfoOperateControl.Button, (name, obj) =>
            {
                var agv = obj as Agv;
            },
                (obj) =>
                {
                    if (obj is not Agv) return false;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Agv>("强制通行", InfoOperateControl.Button, (name, obj) =>
            {
                var agv = obj as Agv;
            },
                (obj) =>
                {
                    if (obj is not Agv) return false;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Station>("切入", InfoOperateControl.Button, (name, obj) =>
            {
                var station = obj as Station;
            },
                (obj) =>
                {
                    if (obj is not Station) return false;
                    var station = obj as Station;
                    return true;
                });

            InfoOperateHelper.InfoOperateFactory<Station>("切出", InfoOperateControl.Button, (name, obj) =>
            {
                var station = obj as Station;
            },
                (obj) =>
                {
                    if (obj is not Station) return false;
                    var station = obj as Station;
                    return true;
                });
        }
        /// <summary>
        /// Wraps the full registry, with no match filtering, under the InfoOperateCollection key.
        /// </summary>
        public JObject GetJson()
        {
            var infooperJ = InfoOperateCollection.Instance.ToJsonArray();
            return new JObject(
                new JProperty("InfoOperateCollection", infooperJ)
                );
        }
    }
}
