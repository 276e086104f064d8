/*
 * A rail placed on a blank view. It is built from a rail type and has tracks, a position and an
 * idle or cutting status. Paths pairs each track with a path, and TransPaths pairs cutting
 * positions with paths. Cutting switches the rail to a cutting and reports through a callback.
 */
using static BradeZo.Model.Global;
using BradeZo.Modules.BlankItem;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System;
using System.Windows;

namespace BradeZo.Modules.Solar
{
    public interface IRail : IBlankChild, ISerialize, IDisposable
    {
        #region 枚举
        public enum StatusEnum
        {
            Idle = 0,
            Cutting = 1,
        }
        #endregion

        #region 成员
        IRailType Type { get; set; }
        Guid ID { get; set; }
        Point Position { get; set; }
        StatusEnum Status { get; set; }
        SafeList<ITrack> Tracks { get; set; }
        SafeList<(ITrack track, IPath path)> Paths { get; set; }
        SafeList<(RailCuttingPosition point, IPath path)> TransPaths { get; set; }
        RailCutting CurrentCutting { get; set; }
        #endregion

        #region 方法
        /// <summary>
        /// There are two overloads, one taking the cutting's name and one taking a RailCutting. The
        /// callback receives the rail and a string.
        /// </summary>
        bool Cutting(string cuttingName, Action<IRail, string> func);
        bool Cutting(RailCutting cutting, Action<IRail, string> func);
        void GeneratePaths();
        void CalcBound();
        void CuttingChanged(string cuttingName);
        void Delete();
        #endregion
    }
}
