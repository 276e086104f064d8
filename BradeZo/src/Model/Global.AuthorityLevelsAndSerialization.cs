/*
 * Builds the default per-level authority table for each main operation and moves Global's saved
 * properties to and from a JObject. InitDefaultAuthorityDic replaces AuthorityDefaultSwitchList
 * with fixed Operate values per level. GetDefinedLevelNameInfo reads that list and returns one
 * level's Operate value for each operation. Serialize and DeserializeEntity both find the static
 * PropertySave collection by reflection and walk its Map: Serialize writes each detail's value as
 * a string under its Keyname, and DeserializeEntity reads values back into Global.Instance.
 * Deserialize applies the input and removes the PInfo keys it finds, then keeps a deep copy of the
 * rest in UnparsedJObj, which Reparse applies again later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.Authority;
using BradeZo.Viewer.View;

namespace BradeZo.Model
{
    /// <summary>
    /// 全局单实例类。提供各模块全局可访问的属性
    /// </summary>
    public partial class Global : INotifyPropertyChanged, IDisposable, TaskInfo.ITaskOwner, IGPropertyShowInMapOwner, ReparseObject, IRecordChild
    {
        /// <summary>
        /// 获取定义的等级信息
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo> GetDefinedLevelNameInfo(AuthorityLevelEnum level)
        {
            // A new dictionary is built on each call, so callers can change the result without
            // touching AuthorityDefaultSwitchList.
            ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo> value = new ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo>();
            foreach (var item in AuthorityDefaultSwitchList)
            {
                var mOpe = item.Key;
                var itemValue = item.Value;
                // Takes the first entry whose Level matches; in the defaults each operation lists
                // each level once. Example: level Editor gives 3 for Authority and 15 for
                // MapOperate and Task. An operation that lists no entry for the level is left out
                // of the result rather than mapped to null.
                var nameInfo = itemValue.Where(info => info.Level == level).FirstOrDefault();
                if (nameInfo == null)
                    continue;
                // Only Operate is set on the new AuthorityNameInfo, so the result holds no
                // reference to the AuthorityLevelInfo items in the list.
                var preOpe = nameInfo.Operate;
                AuthorityNameInfo nameInfoCopy = new AuthorityNameInfo
                {
                    Operate = preOpe
                };
                // Keys come from a Dictionary and are unique, so each operation is added once. The
                // update delegate would only replace the value with nameInfoCopy.
                value.AddOrUpdate(mOpe, nameInfoCopy, (MainOperateEnum key, AuthorityNameInfo value) =>
                {
                    return value = nameInfoCopy;
                });
            }
            // Empty when AuthorityDefaultSwitchList is empty or no operation lists the requested
            // level.
            return value;
        }

        /// <summary>
        /// Restores the default authority table: 14 operations, each with exactly one entry for
        /// each of the five levels Master, Editor, User, Viewer and UserDefine. Master has 15 and
        /// UserDefine has 0 for every operation, while the other levels vary; for example, Editor
        /// has 3 for Authority but 15 for MapOperate. GetDefinedLevelNameInfo reads whatever this
        /// method leaves in place.
        /// </summary>
        public void InitDefaultAuthorityDic()
        {
            // Clear runs on the old dictionary before it is replaced, so any other holder of that
            // same instance also sees it emptied. AuthorityDefaultSwitchList must be non-null when
            // this method is called, because Clear is called on it.
            AuthorityDefaultSwitchList.Clear();
            // The property gets a new dictionary rather than being refilled, so references taken
            // to the old dictionary do not see these values.
            AuthorityDefaultSwitchList = new Dictionary<MainOperateEnum, List<AuthorityLevelInfo>>() 
            { 
                // 主菜单权限设置
                { MainOperateEnum.Authority, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=3},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 地图权限设置
                { MainOperateEnum.MapOperate, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 属性权限
                { MainOperateEnum.PropertyOperate, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 规则权限
                { MainOperateEnum.RuleConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 事件权限
                { MainOperateEnum.EventConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 通讯权限
                { MainOperateEnum.CommuConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 导航权限
                { MainOperateEnum.NavigationConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 操作配置权限
                { MainOperateEnum.OperateConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 用户变量权限
                { MainOperateEnum.UserDefineVariableConfig, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 脚本编写权限
                { MainOperateEnum.ScriptEdit, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=5},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                // 任务配置权限
                { MainOperateEnum.Task, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                { MainOperateEnum.ExitSystem, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=0},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },


                { MainOperateEnum.UIProgramSystem, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },

                { MainOperateEnum.BS_System, new List<AuthorityLevelInfo>()
                {
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Master,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Editor,Operate=15},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.User,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.Viewer,Operate=1},
                    new AuthorityLevelInfo(){Level=AuthorityLevelEnum.UserDefine,Operate=0}
                } },
            };
        }

        /// <summary>
        /// 序列化为Jobj
        /// 需要序列化的属性集合在 <see cref="PropertySaver"/>中初始化
        /// </summary>
        /// <returns>Jobj</returns>
        public virtual JObject Serialize()
        {
            // Stays empty, without even the Type key, when the runtime type has no PropertySave
            // property or that property does not hold a SavePropertyDetailCollection.
            JObject jobj = new JObject();

            // The lookup and the Type name both use the runtime type, while DeserializeEntity
            // always looks on typeof(Global).
            var type = GetType();

            //此对象所属类型PropertySave类型静态属性
            PropertyInfo type_prosave = type.GetProperty("PropertySave",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (type_prosave != null)
            {
                //获取PropertySave类型对应的SavePropertyDetailCollection，
                if (type_prosave.GetValue(null) is SavePropertyDetailCollection sspc)
                {
                    // Type records the runtime class name. DeserializeEntity never reads it, so it
                    // stays in the copy that Deserialize keeps unless a detail uses the key Type.
                    // JObject.Add throws on a name that already exists, so every Keyname must be
                    // unique and differ from Type.
                    jobj.Add(new JProperty("Type", type.Name));

                    foreach (var prodetail in sspc.Map)
                    {
                        var detail = prodetail.Value;
                        object value = null;

                        // PInfo details are read through the reflected property and GInfo details
                        // through IGlobalProperty. A detail of any other kind keeps value null,
                        // and that null goes on to the converter and to convertToString.
                        if (detail.DetailType == Dispatch.PPT.PropertyDetail.DetailTypeEnum.PInfo)
                        {
                            PropertyInfo info = detail.PropertyInfo;
                            value = info.GetValue(this);
                        }
                        else if (detail.DetailType == Dispatch.PPT.PropertyDetail.DetailTypeEnum.GInfo)
                        {
                            IGlobalProperty info = detail.GPropertyInfo;
                            value = info.GetValue(this);
                        }

                        // ValueInvertConverter maps the live value to the stored form. On load,
                        // DeserializeEntity parses that form as ValueConverterType and
                        // ValueConverter maps it back, so the two converters must undo each other
                        // for a save and load to return the same value.
                        if (detail.ValueInvertConverter != null)
                            value = detail.ValueInvertConverter(this, value);

                        // Every value is written as a string, numbers and booleans included, and
                        // CoreHelper.fromString parses the text again on load.
                        var valuestr = CoreHelper.convertToString(value);
                        jobj.Add(new JProperty(detail.Keyname, valuestr));
                    }
                }
            }

            return jobj;
        }

        /// <summary>
        /// Holds the deep copy that Deserialize keeps after DeserializeEntity has removed the PInfo
        /// keys; it is null until Deserialize runs, and Reparse reads it. Example: an input with
        /// keys A (PInfo), B (GInfo) and C (no detail) leaves B and C here; Reparse then sets B
        /// again and leaves only C.
        /// </summary>
        public JToken UnparsedJObj { get; set; } = null;

        /// <summary>
        /// 再次解析
        /// </summary>
        public void Reparse()
        {
            // Skips when nothing was kept or the token has no child values, such as an empty
            // object.
            if (UnparsedJObj != null && UnparsedJObj.HasValues)
            {
                // The cast returns the same object, not a copy, and canRemoveGInfo is true, so the
                // GInfo keys applied here are removed from UnparsedJObj and a later Reparse only
                // sees the keys left over. Values are written to Global.Instance, not to this.
                DeserializeEntity(UnparsedJObj as JObject, true);
            }
        }

        /// <summary>
        /// 从JObject反序列化为Entit对象
        /// 需要反序列化的属性集合在 <see cref="PropertySaver"/>中初始化
        /// </summary>
        /// <param name="jobj">序列JObj</param>
        public static void DeserializeEntity(JObject jobj, bool canRemoveGInfo = false)
        {
            //此对象所属类型PropertySave类型静态属性
            PropertyInfo type_prosave = typeof(Global).GetProperty("PropertySave",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            // Looks up PropertySave on typeof(Global) rather than on a runtime type, so the same
            // detail set is used whatever the caller holds. When no such property exists, nothing
            // is set and jobj is left unchanged.
            if (type_prosave != null)
            {
                //获取PropertySave类型对应的SavePropertyDetailCollection，
                if (type_prosave.GetValue(null) is SavePropertyDetailCollection sspc)
                {
                    // The loop runs over the detail map, not over jobj, so keys can be removed
                    // from jobj inside it. Keys in jobj that match no detail are never touched and
                    // survive into the copy that Deserialize keeps.
                    foreach (var prodetail in sspc.Map)
                    {
                        var detail = prodetail.Value;

                        if (detail.DetailType == Dispatch.PPT.PropertyDetail.DetailTypeEnum.PInfo)
                        {
                            //获取对应此detail的属性
                            PropertyInfo info = detail.PropertyInfo;
                            // A key missing from jobj leaves the property's current value as it
                            // is. A key holding JSON null is still present and goes on to
                            // fromString.
                            if (jobj[detail.Keyname] != null)
                            {
                                //本地序列化过序列化该属性
                                object value = CoreHelper.fromString(jobj[detail.Keyname].ToString(),
                                    detail.ValueConverterType == null ? info.PropertyType : detail.ValueConverterType,
                                    Global.Instance);
                                // When ValueConverterType is set, fromString parses the text to
                                // that type and ValueConverter turns the result into the
                                // property's value. Otherwise the text is parsed straight to
                                // PropertyType, and ValueConverter, if present, still runs on the
                                // result.
                                if (detail.ValueConverter != null)
                                {
                                    value = detail.ValueConverter(Global.Instance, value);
                                }
                                //给属性赋值
                                info.SetValue(Global.Instance, value);
                                //从jobj中移除已解析的属性，剩余为再本地注册的键值对
                                jobj.Remove(detail.Keyname);
                            }
                        }
                        else if (detail.DetailType == Dispatch.PPT.PropertyDetail.DetailTypeEnum.GInfo)
                        {
                            //给GInfo属性赋值和PInfo一样，应为GInfo获取的键值对中不会含有UserGroup和UserName所以不需要调用InitUse
                            IGlobalProperty pgl = detail.GPropertyInfo;
                            // GInfo values are parsed and converted the same way as PInfo values,
                            // but pgl.Type is the default parse type and the value is set through
                            // IGlobalProperty.
                            if (jobj[detail.Keyname] != null)
                            {
                                object value = CoreHelper.fromString(jobj[detail.Keyname].ToString(),
                                    detail.ValueConverterType == null ? pgl.Type : detail.ValueConverterType,
                                    Global.Instance);

                                if (detail.ValueConverter != null)
                                {
                                    value = detail.ValueConverter(Global.Instance, value);
                                }

                                // Like the PInfo branch, this always writes to Global.Instance
                                // whatever object started the call.
                                pgl.SetValue(Global.Instance, value);

                                // When called from Deserialize this is false, so GInfo keys stay
                                // in jobj and end up in the copy kept in UnparsedJObj, where
                                // Reparse can apply them again and then remove them. PInfo keys,
                                // by contrast, are removed as soon as they are applied.
                                if (canRemoveGInfo)
                                    jobj.Remove(detail.Keyname);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从JObject反序列化
        /// </summary>
        /// <param name="jobj">序列化JObj</param>
        public static void Deserialize(JObject jobj)
        {
            //反序列化为Entity
            Global.DeserializeEntity(jobj);
            //深拷贝
            Instance.UnparsedJObj = jobj.DeepClone(); ;
        }
    }
}
