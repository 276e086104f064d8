/*
 * A track within a rail. It belongs to an IRail, has a track type and cutting positions, and looks
 * up a cutting position by name. It can clone itself, produce path points for a cutting, and draw
 * itself onto a SkiaSharp canvas in a BlankView.
 */
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 轨道
    /// </summary>
    public interface ITrack : ISerialize, IDisposable
    {
        IRail Parent { get; set; }
        ITrackType Type { get; set; }
        SafeList<RailCuttingPosition> Cuttings { get; set; }
        SafeList<(RailCuttingPosition, IPath)> CuttingPaths { get; set; }
        RailCuttingPosition GetCuttingPosition(string name);
        ITrack Clone();
        /// <summary>
        /// Each coordinate is returned paired with a RailCuttingPosition.
        /// </summary>
        List<(Point, RailCuttingPosition)> GeneratePath(RailCuttingPosition cutting); //生成路径坐标
        void Draw(BlankView view, SKCanvas canvas, RailCutting cutting);
    }
}
