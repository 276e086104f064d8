/*
 * Extension methods on ROM that keep named, typed entries in memory and mirror them as rows of
 * rom.Table through rom.DataCenter. Config registers an entry with a default value and optional
 * parse and save converters, inserting its row at once when the name is new. Set and SetFromGP
 * write a typed value, while SetFromString writes text and only to existing entries. Each setter
 * either inserts or updates the row during the call, or only flags the item with NeedWrite for a
 * later write. Get turns a pending ValuePreview into T on first read, and Remove drops both the
 * entry and its row.
 */
using BradeZo.Modules.Database.DB;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// All members are extension methods on ROM, and none of them keeps state of its own.
    /// </summary>
    public static class ROMHelper
    {
        /// <summary>
        /// 设置rom中名为name的值是否禁止界面修改
        /// </summary>
        /// <param name="rom">rom</param>
        /// <param name="name">带全称的名</param>
        /// <param name="isReadonly">是否禁止界面修改</param>
        public static void UIReadOnly(this ROM rom, string name, bool isReadonly)
        {
            // An empty name is ignored silently, as in every method of this class.
            if (string.IsNullOrEmpty(name))
                return;
            // An unknown name is not created here, so the flag only sticks to entries that already
            // exist.
            var exist = rom[name];
            if (exist != null)
            {
                exist.ForbiddenUIModify = isReadonly;
            }
        }

        /// <summary>
        /// 预读取rom中名为name的值 如果name值不存在 则以该值为默认值创建name值
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="rom">rom</param>
        /// <param name="name">带全称的名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="parse">如果从数据库中读取时，需要特殊解析则传入解析方法</param>
        /// <param name="save">如果需要特殊保存则传入特殊保存方法</param>
        public static void Config<T>(this ROM rom, string name, T defaultValue, Func<object, T> parse = null, Func<T, object> save = null)
        {
            // Nothing is registered for an empty name, so later Get calls for it return
            // default(T).
            if (string.IsNullOrEmpty(name))
                return;
            var existData = rom[name];
            if (existData == null)
            {
                RomItem<T> rit = new RomItem<T>();
                rit.Name = name;
                rit.Value = defaultValue;
                rit.GUID = rom.GetGUID();
                rit.Parse = parse;
                rit.Save = save;
                // The SQL type string of T picks the SaveType: INTEGER maps to Integer, REAL to
                // Real, and both TEXT and BLOB to Text. Any other string leaves SaveType at
                // whatever the new item already holds.
                var ts = DBSqlite.GetTypeToTypeString(typeof(T));
                rom.Add(rit);
                if (ts == "INTEGER")
                    rit.SaveType = SaveTypeEnum.Integer;
                else if (ts == "BLOB")
                    rit.SaveType = SaveTypeEnum.Text;
                else if (ts == "REAL")
                    rit.SaveType = SaveTypeEnum.Real;
                else if (ts == "TEXT")
                    rit.SaveType = SaveTypeEnum.Text;

                // The row stores the output of the Save converter when one was passed, otherwise
                // the raw default value.
                object saveValue = null;
                if (rit.Save != null)
                    saveValue = rit.Save(rit.Value);
                else
                    saveValue = rit.Value;
                // Config takes no save mode, so a new entry is always inserted into the table
                // during the call.
                rom.DataCenter.Insert(rom.Table.Name, f =>
                {
                    f["GUID"] = rit.GUID;
                    f["typeName"] = rit.TypeName;
                    f["comefromGP"] = rit.FromGP;
                    f["name"] = rit.Name;
                    f["type"] = (int)rit.SaveType;
                    // SaveType picks exactly one value column (int, double or string), and the
                    // other two are not set.
                    if (rit.SaveType == SaveTypeEnum.Integer)
                        f["int"] = saveValue;
                    else if (rit.SaveType == SaveTypeEnum.Real)
                        f["double"] = saveValue;
                    else if (rit.SaveType == SaveTypeEnum.Text)
                        f["string"] = saveValue;
                });
            }
            else
            {
                // An entry that already has a different type is left untouched, and its parse and
                // save converters are not changed.
                if (existData.Type != null && existData.Type != typeof(T))
                    return;
                RomItem<T> rit = null;
                // An entry that is not yet RomItem<T> (for example one whose Type is null) is
                // wrapped and put back into the rom. Later typed calls then find the typed
                // instance.
                if (existData is RomItem<T>)
                    rit = existData as RomItem<T>;
                else
                {
                    rit = new RomItem<T>(existData);
                    rom[name] = rit;
                }
                // For an existing entry only the converters are replaced, and the stored value
                // wins over defaultValue. Passing null here clears converters that were set
                // earlier.
                rit.Parse = parse;
                rit.Save = save;
            }
        }

        /// <summary>
        /// System only flags items for a later write, while Immediately issues the database insert
        /// or update inside the setter itself.
        /// </summary>
        public enum SaveModeEnum
        {
            /// <summary>
            /// 自动保存
            /// </summary>
            System,
            /// <summary>
            /// 立刻保存
            /// </summary>
            Immediately
        }
        /// <summary>
        /// 设置rom中名为name的值 如果name值不存在 则以该值创建name值
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="rom">rom</param>
        /// <param name="name">带全称的名</param>
        /// <param name="data">值</param>
        /// <param name="mode">保存方式</param>
        public static void Set<T>(this ROM rom, string name, T data, SaveModeEnum mode = SaveModeEnum.System)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var existData = rom[name];
            if (existData == null)
            {
                RomItem<T> rit = new RomItem<T>();
                rit.Name = name;
                rit.Value = data;
                // Clearing ValuePreview stops Get from later overwriting this value with a stale
                // pending one.
                rit.ValuePreview = null;
                rit.GUID = rom.GetGUID();
                var ts = DBSqlite.GetTypeToTypeString(typeof(T));
                rom.Add(rit);
                if (ts == "INTEGER")
                    rit.SaveType = SaveTypeEnum.Integer;
                else if (ts == "BLOB")
                    rit.SaveType = SaveTypeEnum.Text;
                else if (ts == "REAL")
                    rit.SaveType = SaveTypeEnum.Real;
                else if (ts == "TEXT")
                    rit.SaveType = SaveTypeEnum.Text;

                object saveValue = null;
                if (rit.Save != null)
                    saveValue = rit.Save(rit.Value);
                else
                    saveValue = rit.Value;
                // ValueCache keeps the database-ready form of the value. The ValueString
                // notification lets bound views refresh their text.
                rit.ValueCache = saveValue;
                rit.OnPropertyChanged("ValueString");
                // For a new entry, Immediately inserts the full row now. System sets NewWrite as
                // well as NeedWrite, which is the only flag difference from the existing-entry
                // path.
                if (mode == SaveModeEnum.Immediately)
                {
                    rom.DataCenter.Insert(rom.Table.Name, f =>
                    {
                        f["GUID"] = rit.GUID;
                        f["typeName"] = rit.TypeName;
                        f["comefromGP"] = rit.FromGP;
                        f["name"] = rit.Name;
                        f["type"] = (int)rit.SaveType;
                        if (rit.SaveType == SaveTypeEnum.Integer)
                            f["int"] = saveValue;
                        else if (rit.SaveType == SaveTypeEnum.Real)
                            f["double"] = saveValue;
                        else if (rit.SaveType == SaveTypeEnum.Text)
                            f["string"] = saveValue;
                    });
                }
                else if (mode == SaveModeEnum.System)
                {
                    rit.NeedWrite = true;
                    rit.NewWrite = true;
                }
            }
            else
            {
                // A value of a different type than the stored entry is dropped without error, and
                // nothing in memory or in the table changes.
                if (existData.Type != null && existData.Type != typeof(T))
                    return;
                RomItem<T> item = null;
                if (existData is RomItem<T>)
                    item = existData as RomItem<T>;
                else
                {
                    item = new RomItem<T>(existData);
                    rom[name] = item;
                }
                item.ValuePreview = null;
                // Unlike a new entry, an existing entry may carry a Save converter from Config,
                // and that converter is used to build the value that gets stored.
                item.Value = data;
                object saveValue = null;
                if (item.Save != null)
                    saveValue = item.Save(item.Value);
                else
                    saveValue = item.Value;
                item.ValueCache = saveValue;
                item.OnPropertyChanged("ValueString");
                if (mode == SaveModeEnum.Immediately)
                {
                    // The update matches the row by name, not by GUID, and writes only the value
                    // column chosen by SaveType. The name is formatted into the condition text.
                    rom.DataCenter.Update(rom.Table.Name, f =>
                    {
                        if (item.SaveType == SaveTypeEnum.Integer)
                            f["int"] = saveValue;
                        else if (item.SaveType == SaveTypeEnum.Real)
                            f["double"] = saveValue;
                        else if (item.SaveType == SaveTypeEnum.Text)
                            f["string"] = saveValue;
                    }, "name='{0}'", item.Name);
                }
                else if (mode == SaveModeEnum.System)
                {
                    // Only NeedWrite is set here, and NewWrite keeps whatever value it already
                    // had.
                    item.NeedWrite = true;
                }

            }
        }
        /// <summary>
        /// Mirrors Set, with one difference: entries it creates get FromGP set to true, and an
        /// immediate insert stores comefromGP as 1 or 0. Entries that already exist keep their
        /// current FromGP value.
        /// </summary>
        internal static void SetFromGP<T>(this ROM rom, string name, T data, SaveModeEnum mode = SaveModeEnum.System)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var existData = rom[name];
            if (existData == null)
            {
                RomItem<T> rit = new RomItem<T>();
                rit.Name = name;
                rit.Value = data;
                rit.ValuePreview = null;
                rit.GUID = rom.GetGUID();
                var ts = DBSqlite.GetTypeToTypeString(typeof(T));
                rom.Add(rit);
                if (ts == "INTEGER")
                    rit.SaveType = SaveTypeEnum.Integer;
                else if (ts == "BLOB")
                    rit.SaveType = SaveTypeEnum.Text;
                else if (ts == "REAL")
                    rit.SaveType = SaveTypeEnum.Real;
                else if (ts == "TEXT")
                    rit.SaveType = SaveTypeEnum.Text;

                object saveValue = null;
                if (rit.Save != null)
                    saveValue = rit.Save(rit.Value);
                else
                    saveValue = rit.Value;
                // FromGP is set before the insert closure runs, so the row records the flag.
                rit.FromGP = true;
                rit.ValueCache = saveValue;
                rit.OnPropertyChanged("ValueString");
                if (mode == SaveModeEnum.Immediately)
                {
                    rom.DataCenter.Insert(rom.Table.Name, f =>
                    {
                        f["GUID"] = rit.GUID;
                        f["typeName"] = rit.TypeName;
                        f["comefromGP"] = rit.FromGP ? 1 : 0;
                        f["name"] = rit.Name;
                        f["type"] = (int)rit.SaveType;
                        if (rit.SaveType == SaveTypeEnum.Integer)
                            f["int"] = saveValue;
                        else if (rit.SaveType == SaveTypeEnum.Real)
                            f["double"] = saveValue;
                        else if (rit.SaveType == SaveTypeEnum.Text)
                            f["string"] = saveValue;
                    });
                }
                else if (mode == SaveModeEnum.System)
                {
                    rit.NeedWrite = true;
                    rit.NewWrite = true;
                }
            }
            else
            {
                if (existData.Type != null && existData.Type != typeof(T))
                    return;
                RomItem<T> item = null;
                if (existData is RomItem<T>)
                    item = existData as RomItem<T>;
                else
                {
                    item = new RomItem<T>(existData);
                    rom[name] = item;
                }
                item.ValuePreview = null;
                item.Value = data;
                object saveValue = null;
                if (item.Save != null)
                    saveValue = item.Save(item.Value);
                else
                    saveValue = item.Value;
                item.ValueCache = saveValue;
                item.OnPropertyChanged("ValueString");
                if (mode == SaveModeEnum.Immediately)
                {
                    rom.DataCenter.Update(rom.Table.Name, f =>
                    {
                        if (item.SaveType == SaveTypeEnum.Integer)
                            f["int"] = saveValue;
                        else if (item.SaveType == SaveTypeEnum.Real)
                            f["double"] = saveValue;
                        else if (item.SaveType == SaveTypeEnum.Text)
                            f["string"] = saveValue;
                    }, "name='{0}'", item.Name);
                }
                else if (mode == SaveModeEnum.System)
                {
                    item.NeedWrite = true;
                }
            }
        }
        /// <summary>
        /// Applies a text value to an existing, typed entry; unknown names and entries whose Type
        /// is null are ignored. SetValueFromString does the conversion, and a null result means
        /// nothing is written or flagged.
        /// </summary>
        internal static void SetFromString(this ROM rom, string name, string data, SaveModeEnum mode = SaveModeEnum.System)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var exist = rom[name];
            if (exist == null)
                return;
            if (exist.Type == null)
                return;
            // The pending preview is dropped first so that Get does not replace the value set from
            // the string.
            exist.ValuePreview = null;
            var saveValue = exist.SetValueFromString(data);
            if (saveValue != null)
            {
                // ValueCache is assigned only in the System branch. In the Immediately branch only
                // the row is updated by name.
                if (mode == SaveModeEnum.Immediately)
                {
                    rom.DataCenter.Update(rom.Table.Name, f =>
                    {
                        if (exist.SaveType == SaveTypeEnum.Integer)
                            f["int"] = saveValue;
                        else if (exist.SaveType == SaveTypeEnum.Real)
                            f["double"] = saveValue;
                        else if (exist.SaveType == SaveTypeEnum.Text)
                            f["string"] = saveValue;
                    }, "name='{0}'", exist.Name);
                }
                else if (mode == SaveModeEnum.System)
                {
                    exist.NeedWrite = true;
                    exist.ValueCache = saveValue;
                }
            }
        }

        /// <summary>
        /// 获取rom中名为name的值
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="rom">rom</param>
        /// <param name="name">带全称的名</param>
        /// <returns>值</returns>
        public static T Get<T>(this ROM rom, string name)
        {
            // Returns default(T) for an empty name, a missing entry, a type mismatch or a failed
            // conversion, so callers cannot tell these cases from a stored default.
            if (string.IsNullOrEmpty(name))
                return default(T);
            var exist = rom[name];
            if (exist == null)
                return default(T);
            if (exist.Type != null && exist.Type != typeof(T))
                return default(T);
            RomItem<T> data = null;
            if (exist is RomItem<T>)
                data = exist as RomItem<T>;
            else
            {
                data = new RomItem<T>(exist);
                rom[name] = data;
            }
            // ValuePreview holds a pending raw value that is converted on first read. Parse is
            // tried first, and if it throws, the text form goes through CoreHelper.fromString. For
            // example, a preview of "42" with T int and no Parse becomes 42 through fromString,
            // and the preview is cleared, so later calls return 42 straight away.
            if (data.Parse != null && data.ValuePreview != null)
            {
                try
                {
                    data.Value = data.Parse(data.ValuePreview);
                    data.ValuePreview = null;
                }
                catch
                {
                    try
                    {
                        data.Value = (T)CoreHelper.fromString(data.ValuePreview.ToString(), typeof(T), null);
                        data.ValuePreview = null;
                    }
                    catch
                    {
                        // If both conversions fail, ValuePreview is kept, so every later Get tries
                        // again and returns default(T) until a setter clears it.
                        return default(T);
                    }
                }
            }
            else if (data.ValuePreview != null)
            {
                try
                {
                    data.Value = (T)CoreHelper.fromString(data.ValuePreview.ToString(), typeof(T), null);
                    data.ValuePreview = null;
                }
                catch
                {
                    return default(T);
                }
            }
            // With no pending preview, the cached typed value is returned without any conversion.
            return data.Value;
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="rom"></param>
        /// <param name="name"></param>
        public static void Remove(this ROM rom, string name)
        {
            // A missing name returns before any delete, so no database call is made for it.
            if (string.IsNullOrEmpty(name))
                return;
            var exist = rom[name];
            if (exist == null)
                return;
            // The entry leaves ROMItems first, then its row is deleted by name in the same call,
            // whatever the save mode.
            rom.ROMItems.Remove(exist);
            rom.DataCenter.Delete(rom.Table.Name, "name='{0}'", name);
        }
    }
}
