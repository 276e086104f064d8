using SkiaSharp;
using System.Windows;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 实现了改接口的对象可以返回Point
    /// </summary>
    public interface ICanGetViewPosition
    {
        /// <summary>
        /// 是否聚焦
        /// </summary>
        bool Focus { get; set; }
        /// <summary>
        /// 获取坐标
        /// </summary>
        /// <returns></returns>
        Point GetViewPosition();
        /// <summary>
        /// 绘制预览信息
        /// </summary>
        /// <param name="canvas">画布</param>
        void DrawViewPreview(SKCanvas canvas);
    }
}
