/*
 * Tracks where one AGV is: on a mark point, on a path, derailed or unknown. It also keeps the
 * AgvOns occupancy lists of paths and stations in step. SetLocation records the new place and adds
 * BelongAgv to the new path, or to the station and every path linked to it. It then removes the
 * AGV from the old path or the old station's paths unless they still apply. Refresh works only
 * while the type is Unknown: it searches stations, then paths, in the AGV's network for one near
 * the AGV and calls SetLocation. GetAgvOn refreshes on demand and returns the occupied path or
 * mark point.
 */
using Newtonsoft.Json;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace BradeZo.Model.Interface
{
    public class LocationInfo
    {
        public enum LocationTypeEnum
        {
            Derail,
            OnMarkPoint,
            OnPath,
            Unknown
        }
        /// <summary>
        /// Starting as Unknown makes the first GetAgvOn call run a Refresh search.
        /// </summary>
        public LocationTypeEnum LocationType { get; set; } = LocationTypeEnum.Unknown;
        [JsonIgnore]
        public IMarkPoint OnMarkPoint { get; set; }
        [JsonIgnore]
        public IPath OnPath { get; set; }
        [JsonIgnore]
        public IAgv BelongAgv { get; set; }

        /// <summary>
        /// Returns an empty string rather than null when nothing is occupied.
        /// </summary>
        public string OnMarkStr => OnMarkPoint == null ? "" : OnMarkPoint.MarkPointValueMirror;
        public string OnPathStr => OnPath == null ? "" : OnPath.ID.ToString();

        public void SetLocation(LocationTypeEnum type, IMarkPoint markpoint = null, IPath path = null)
        {

            LocationType = type;

            var isSamePath = OnPath != null && OnPath == path;
            var isSamePos = OnMarkPoint != null && OnMarkPoint == markpoint;

            // Keeps the previous references so the cleanup after the branches can compare old and
            // new occupancy.
            var oldOnPath = OnPath;
            var oldOnPoint = OnMarkPoint;


            // OnPath needs a non-null path and OnMarkPoint needs a non-null mark point; otherwise
            // the else branch clears both references.
            if (LocationType == LocationTypeEnum.OnPath && path != null)
            {
                OnPath = path;
                OnMarkPoint = null;

                // The IndexOf check keeps the AGV from being added twice to the same list.
                if (OnPath?.AgvOns?.IndexOf(BelongAgv) == -1)
                    OnPath?.AgvOns?.Add(BelongAgv);

            }
            else if (LocationType == LocationTypeEnum.OnMarkPoint && markpoint != null)
            {
                OnPath = null;
                OnMarkPoint = markpoint;

                // Standing on a station counts as being on every path listed in that station's
                // PathInfos.
                OnMarkPoint?.RelationSta?.PathInfos?.Foreach(pInfo =>
                {
                    if (pInfo.Path?.AgvOns?.IndexOf(BelongAgv) == -1)
                        pInfo.Path?.AgvOns?.Add(BelongAgv);
                });

                if (OnMarkPoint?.RelationSta?.AgvOns?.IndexOf(BelongAgv) == -1)
                {
                   
                    OnMarkPoint?.RelationSta?.AgvOns?.Add(BelongAgv);
                }
            }
            else
            {
                OnPath = null;
                OnMarkPoint = null;


                // Returns at once unless the type is Unknown, so Derail, or OnPath with no path,
                // just leaves both references null. With Unknown it may search and re-enter
                // SetLocation with a found station or path.
                Refresh();
            }

            if (oldOnPath != null)
            { 
                // The old path keeps the AGV when the new station still links it. For example,
                // moving from path P onto a station whose PathInfos include P leaves the AGV in
                // P.AgvOns.
                if(oldOnPath != OnPath && !(OnMarkPoint?.RelationSta?.PathInfos?.Any(p => p.Path == oldOnPath) ?? false))
                    oldOnPath?.AgvOns?.Remove(BelongAgv);
            }
            if (oldOnPoint != null)
            {
                if (oldOnPoint != OnMarkPoint)
                {
                    oldOnPoint?.RelationSta?.PathInfos?.Foreach(pInfo =>
                    {
                        // When leaving a station for one of its own paths, that path keeps its
                        // entry.
                        if (pInfo.Path != OnPath)
                            pInfo.Path?.AgvOns?.Remove(BelongAgv);
                    });


                    oldOnPoint?.RelationSta?.AgvOns?.Remove(BelongAgv);       

                }
            }
        }

        /// <summary>
        /// Tolerance passed to PointEquals and PathMouseNearly when matching the AGV's point
        /// against stations and paths.
        /// </summary>
        public double Delta { get; set; } = 5;

        public void Refresh()
        {
            if (BelongAgv == null)
                return;
            if (LocationType != LocationTypeEnum.Unknown)
                return;

            IMarkPoint selectedOnMarkPoint = null;
            // Stations are checked before paths, so a match with a station takes precedence over a
            // path under the AGV.
            foreach (var sta in Global.Instance.Stations)
            {
                if (sta.Network != BelongAgv.Network)
                    continue;
                // The bounds test is a coarse filter; the Delta comparison below decides the
                // match.
                if (sta.View.Bound.IntersectsWith(BelongAgv.View.Bound)||sta.View.Bound.Contains(BelongAgv.View.KeyPoint))
                {
                    if (sta.View.KeyPoint.PointEquals(BelongAgv.View.KeyPoint, Delta))
                    {
                        selectedOnMarkPoint = sta.MarkPoint;
                        break;
                    }

                    // Also accepts a station near the point the AGV's view is animating toward.
                    if (BelongAgv.View.TargetAnimatePostion != null && sta.View.KeyPoint.PointEquals(BelongAgv.View.TargetAnimatePostion.Value, Delta))
                    {
                        selectedOnMarkPoint = sta.MarkPoint;
                        break;
                    }
                }
            }
            if(selectedOnMarkPoint != null)
            {
                this.SetLocation(LocationTypeEnum.OnMarkPoint, selectedOnMarkPoint, null);
                return;
            }


            IPath selectedOnPath = null;

            foreach (var path in Global.Instance.Paths)
            {
                if (path.Model.Network != BelongAgv.Network)
                    continue;
                if (path.Bound.IntersectsWith(BelongAgv.View.Bound))
                {
                    if (path.PathMouseNearly(BelongAgv.View.KeyPoint,out _,out _, Delta))
                    {
                        selectedOnPath = path;
                        break;
                    }

                    if (BelongAgv.View.TargetAnimatePostion != null && path.PathMouseNearly(BelongAgv.View.TargetAnimatePostion.Value, out _, out _, Delta))
                    {
                        selectedOnPath = path;
                        break;
                    }
                }
            }
            if(selectedOnPath != null)
            {
                this.SetLocation(LocationTypeEnum.OnPath, null, selectedOnPath);
                return;
            }




            // Reached only when nothing matched: the AGV is removed from the previous path,
            // station and station paths, and stays Unknown so the next GetAgvOn searches again.
            if (OnPath != null)
                OnPath.AgvOns?.Remove(BelongAgv);
            if (OnMarkPoint != null)
            {
                OnMarkPoint?.RelationSta?.PathInfos?.Foreach(pInfo =>
                {
                    pInfo.Path.AgvOns?.Remove(BelongAgv);
                });
                OnMarkPoint?.RelationSta?.AgvOns?.Remove(BelongAgv);
            }
            LocationType = LocationTypeEnum.Unknown;
            OnPath = null;
            OnMarkPoint = null;
        }

        /// <summary>
        /// Returns null for Derail and for Unknown when Refresh finds nothing.
        /// </summary>
        public IAgvOn GetAgvOn()
        {
            if(LocationType == LocationTypeEnum.Unknown)
                Refresh();
            if (LocationType == LocationTypeEnum.OnPath)
                return OnPath;
            else if (LocationType == LocationTypeEnum.OnMarkPoint)
                return OnMarkPoint;
            return null;

        }
    }
}
