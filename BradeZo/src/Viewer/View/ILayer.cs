/*
 * A drawing layer in a network. It has a name, an index and a depth, stroke and fill colours with
 * alpha and stroke width, and flags for visibility, locking and selection. Its list of drawings
 * changes through AddChild, RemoveChild and Clear.
 */
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 图层
    /// </summary>
    public interface ILayer : INotifyPropertyChanged
    {
        #region Base
        string Name { get; set; }
        int Index { get; set; }
        INetwork Network { get; set; }
        Color Color { get; set; }
        Color FillColor { get; set; }
        double Alpha { get; set; }
        float StrokeWidth { get; set; }
        int Depth { get; set; }
        bool Visible { get; set; }
        bool IsLock { get; set; }
        bool IsAllowSelect { get; set; }
        #endregion

        IList<ISDrawing> Children { get; set; }
        void AddChild(ISDrawing drawing);
        void RemoveChild(ISDrawing drawing);
        void Clear();
    }
}
