/*
 * Holds one ROM entry's name, ID, storage kind, value type and values, plus the NeedWrite flag
 * that ROM's write loop checks. PropertyChanged lets a view refresh ValueString when the value
 * changes.
 */
using System.ComponentModel;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database;

/// <summary>
/// ROM的项目基础属性类
/// </summary>
public class ROMItemBase : IROMItem, INotifyPropertyChanged, IDisposable
{

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling member's name when no name is passed.
    /// </summary>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public void Dispose()
    {

    }

    //名称
    public string Name { get; set; }
    //GUID全局唯一
    public Guid? GUID { get; set; }
    //存储类型
    public SaveTypeEnum SaveType { get; set; }
    //值预览
    public object ValuePreview { get; set; }
    //值的类型
    public Type Type { get; set; }
    //真实的值
    public object ValueCache { get; set; }
    //类型名称
    public string TypeName => Type?.AssemblyQualifiedName;
    //需要写
    public bool NeedWrite { get; set; } = false;
    //新写入的
    public bool NewWrite { get; set; } = false;

    //禁止UI调整
    public bool ForbiddenUIModify { get; set; } = false;
    //来自于全局属性
    public bool FromGP { get; set; } = false;

    //值的字符串，这个是从Cache里转换到字符串
    public string ValueString
    {
        get
        {
            // For bool entries the getter rewrites a stored 1 or 0 into true or false, so reading
            // ValueString changes ValuePreview and ValueCache: a ValuePreview of 1 becomes true.
            // Other integers are left as they are.
            if (Type == typeof(bool))
            {
                if (ValuePreview != null && CoreHelper.IsInteger(ValuePreview))
                {
                    if (Convert.ToInt32(ValuePreview) == 1)
                        ValuePreview = true;
                    else if (Convert.ToInt32(ValuePreview) == 0)
                        ValuePreview = false;
                }
                if (ValueCache != null && CoreHelper.IsInteger(ValueCache))
                {
                    if (Convert.ToInt32(ValueCache) == 1)
                        ValueCache = true;
                    else if (Convert.ToInt32(ValueCache) == 0)
                        ValueCache = false;
                }
            }
            // ValuePreview is shown whenever it is set; ValueCache is shown only while the preview
            // is null.
            if (ValuePreview != null)
                return CoreHelper.convertToString(ValuePreview);
            else
                return CoreHelper.convertToString(ValueCache);
        }
    }

    /// <summary>
    /// Untyped items ignore the input and return null; RomItem&lt;T&gt; overrides this.
    /// </summary>
    public virtual object SetValueFromString(string str) { return null; }

}
