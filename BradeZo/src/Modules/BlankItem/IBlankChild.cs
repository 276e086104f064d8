/*
 * A child shape inside a blank canvas. It knows its parent view and model, has an ID and name, and
 * can be moved, resized, rotated by a radian angle and drawn onto an SKCanvas. Binding and
 * Unbinding attach it to a parent model or detach it. IBlankType names a kind of child and creates
 * one at a centre point.
 */
using BradeZo.Items;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System;
using System.Windows;

namespace BradeZo.Modules.BlankItem
{
    public interface IBlankChild : ISerialize,IDisposable
    {
        BlankView ParentView { get; set; }
        Blank ParentModel { get; set; }
        Guid ID { get; set; }
        Rect GetSize();
        void Move(Point pos);
        void Resize(Size size);
        void Rotate(double radian);
        void Draw(BlankView view, SKCanvas canvas);
        void CalcBound();
        string Name { get; set; }
        void Binding(Blank parentModel);
        void Unbinding();
    }
    public interface IBlankType
    {
        string Name { get; set; }
        IBlankChild Factory(Point center);
    }
}
