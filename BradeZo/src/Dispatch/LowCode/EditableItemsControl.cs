using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Contract for an editable widget: an ID within its container, JSON and form serialization, a
    /// parent link and cloning.
    /// </summary>
    public interface EditableItemsControl
    {
        /// <summary>
        /// 此小部件在其容器中进行识别的ID
        /// </summary>
        long ID { get; set; }
        /// <summary>
        /// 属性值通知
        /// </summary>
        /// <param name="propertyName"></param>
        void OnPropertyChanged([CallerMemberName] string propertyName = "");
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        JToken ToJson();
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        string ToFormData();
        /// <summary>
        /// 父级对象
        /// </summary>
        EditableItemsControl Parent { get; set; }
        /// <summary>
        /// 克隆
        /// </summary>
        EditableItemsControl Clone();
    }
}
