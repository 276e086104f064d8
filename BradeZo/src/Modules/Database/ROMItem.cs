/*
 * A typed ROM entry that parses text into T, maps the result through Save when Save is set, and
 * keeps what it gets in ValueCache for ROM to store.
 */
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database;

/// <summary>
/// ROM的项目
/// </summary>
/// <typeparam name="T"></typeparam>
public class RomItem<T> : ROMItemBase
{
    //T的值会格式化后再储存于ValueCache
    public T Value { get; set; }
    //格式化函数，注：ROM内以ValueCache作为储存缓冲
    public Func<object, T> Parse { get; set; }
    //存储函数，注：ROM内以ValueCache作为储存缓冲
    public Func<T, object> Save { get; set; }

    /// <summary>
    /// Copies the name, GUID, save type and preview from an untyped item; ValueCache, FromGP and
    /// the write flags are not copied.
    /// </summary>
    public RomItem(ROMItemBase @base)
    {
        Type = typeof(T);
        Name = @base.Name;
        GUID = @base.GUID;
        SaveType = @base.SaveType;
        ValuePreview = @base.ValuePreview;
    }

    public RomItem()
    {
        Type = typeof(T);
    }


    public override object SetValueFromString(string str)
    {
        // Returns null and changes nothing when UI edits are forbidden or parsing fails. It leaves
        // NeedWrite unchanged, and ROM's write loop stores only flagged items.
        if (ForbiddenUIModify)
            return null;
        object ret = null;
        try
        {
            Value = (T)CoreHelper.fromString(str, Type, null);
            if (Save != null)
                ret = Save(Value);
            else
                ret = Value;

            ValueCache = ret;
            OnPropertyChanged("ValueString");
        }
        catch
        {

        }

        return ret;
    }
}
