/*
 * Registers the point cloud item's entries for the property panel and for saving to file. Both
 * methods first call the SDrawing versions so the base entries come before this item's own, and
 * both return the collection's map. Panel edits to the height range or to the mirror flags call
 * CalcBound and then repaint, and the button entry sets PointsCloudFileName before calling
 * LoadFile. On save the points become a JSON array of 2D point strings, and on load that array is
 * turned back into Point3D values with Z set to 0.
 */
using BradeZo.Model;
using static BradeZo.Model.API;
using BradeZo.Modules.Algorithm;
using BradeZo.Dispatch.PPT;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using BradeZo.Items;
using BradeZo.Modules.Database;
using System.Linq.Expressions;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Wpf;
using QRCoder.Xaml;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PointCloudView : SDrawing, IPathUser
    {
        #region AddPropertyDetail

        /// <summary>
        /// Base entries are added first, then this element's own; the collection's map is returned
        /// for PropertyDetail.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);

            // This entry sets no ValueChanged handler, so a new Position is not passed through
            // Move here.
            var propNow = PPTHelper.PropertyAdd<PointCloudView, Point>(collection, t => t.Position, CoreHelper.Map("位置"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            propNow = PPTHelper.PropertyAdd<PointCloudView, Size>(collection, t => t.Size,CoreHelper.Map("尺寸"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // OriginPoint is in the cloud's own coordinates, not canvas ones. No handler is
            // attached, so the marker moves only when CalcBound next runs.
            propNow = PPTHelper.PropertyAdd<PointCloudView, Point>(collection, t => t.OriginPoint, CoreHelper.Map("点云原点"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // A button entry with no bound property; its click opens a file dialog.
            var propNow3 = PPTHelper.PropertyAdd(collection, CoreHelper.Map("打开点云文件"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow3.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            propNow3.ButtonFunc = (obj, val) =>
            {
                var l = obj as PointCloudView;
                System.Windows.Forms.OpenFileDialog jsonSave = new System.Windows.Forms.OpenFileDialog();
                jsonSave.Title = CoreHelper.Map("PCD文件打开路径");
                // All three extensions are read by the same PCD reader in LoadFile.
                jsonSave.Filter = "(*.pcd)|*.pcd|(*.xmap)|*.xmap|(*.txt)|*.txt";
                jsonSave.AddExtension = true;
                // Cancelling the dialog leaves the file name and the points as they were.
                if (jsonSave.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var pathName = jsonSave.FileName;
                    
                    // Must be set before LoadFile, which reads the file named by this property.
                    l.PointsCloudFileName = pathName;
                    // With SaveOriginPoints on, LoadFile returns at once, so only the stored name
                    // changes.
                    l.LoadFile();
                }
            };


            // With MaxZ this sets the inclusive Z band that CalcBound keeps; if MinZ is above
            // MaxZ, no point passes.
            propNow = PPTHelper.PropertyAdd<PointCloudView, double>(collection, t => t.MinZ,CoreHelper.Map("最小Z取值"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // CalcBound reapplies the height filter; both invalidations are needed to repaint this
            // item and the canvas.
            propNow.ValueChanged = (d, obj, oldval, val) =>
            {
                var pg = obj as PointCloudView;
                pg.CalcBound();
                pg.SafeInvalidate();
                Global.Instance.Invalidate();
            };

            propNow = PPTHelper.PropertyAdd<PointCloudView, Color>(collection, t => t.PointCloudColor, CoreHelper.Map("颜色拾取"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            propNow.ValueChanged = (d, obj, oldval, val) =>
            {
                var pg = obj as PointCloudView;
                // val is cast directly, so the panel must supply a Color for this entry.
                var c = (Color)val;
                // Needed because PointCloudSKColor derives from PointCloudColor only while still
                // Empty.
                pg.PointCloudSKColor = c.ToSKColor();
            };

            propNow = PPTHelper.PropertyAdd<PointCloudView, double>(collection, t => t.MaxZ,CoreHelper.Map("最大Z取值"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            propNow.ValueChanged = (d, obj, oldval, val) =>
            {
                var pg = obj as PointCloudView;
                pg.CalcBound();
                pg.SafeInvalidate();
                Global.Instance.Invalidate();
            };

            // CalcBound mirrors the points and the origin marker about the item's centre along X,
            // and negates the angle when only one axis is mirrored.
            propNow = PPTHelper.PropertyAdd<PointCloudView, bool>(collection, t => t.XInvert,CoreHelper.Map("水平反转"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            propNow.ValueChanged = (d, obj, oldval, val) =>
            {
                var pg = obj as PointCloudView;
                pg.CalcBound();
                pg.SafeInvalidate();
                Global.Instance.Invalidate();
            };

            // Same as XInvert but along Y; setting both flags gives a half turn without negating
            // the angle.
            propNow = PPTHelper.PropertyAdd<PointCloudView, bool>(collection, t => t.YInvert,CoreHelper.Map("垂直反转"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            propNow.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            propNow.ValueChanged = (d, obj, oldval, val) =>
            {
                var pg = obj as PointCloudView;
                pg.CalcBound();
                pg.SafeInvalidate();
                Global.Instance.Invalidate();
            };

            // The static PropertyDetail property of PointCloudView is initialised from this map,
            // which holds the base entries and these.
            return collection.Map;
        }
        #endregion AddPropertyDetail

        #region AddSavePropertyDetail
        /// <summary>
        /// 添加/保存到PropertySaveDetail中
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // Base fields are registered before this item's own.
            SDrawing.addSavePropertyDetail(collection);
            // Saved fields are restored under these names.
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, string>(collection, t => t.PointsCloudFileName, "PointsCloudFileName", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, Point>(collection, t => t.OriginPoint, "OriginPoint", SavePropertyDetail.SerializeModeEnum.FileSystem);
            
            // MinZ and MaxZ are saved, so the height filter that CalcBound applies is restored
            // with the item.
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, double>(collection, t => t.MinZ, "MinZ", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, double>(collection, t => t.MaxZ, "MaxZ", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, Color>(collection, t => t.PointCloudColor, "PointCloudColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, bool>(collection, t => t.XInvert, "XInvert", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, bool>(collection, t => t.YInvert, "YInvert", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Saved so that, on reopening, LoadFile skips the file and keeps the restored points.
            SavePropertyDetailHelper.PropertyAdd<PointCloudView, bool>(collection, t => t.SaveOriginPoints, "SaveOriginPoints", SavePropertyDetail.SerializeModeEnum.FileSystem);

            // OriginPoints travel as a string, converted by the two handlers below.
            var save=SavePropertyDetailHelper.PropertyAdd<PointCloudView, Point3D[]>(collection, t => t.OriginPoints, "OriginPoints", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // The value is stored as a string rather than as Point3D[], so the converter pair
            // below must stay symmetric.
            save.ValueConverterType = typeof(String);
            // Used when reading: it turns the stored string back into the OriginPoints array.
            save.ValueConverter += (obj, val) =>
            {
                var pg = obj as PointCloudView;
                try
                {
                    // Each element is read as a 2D point and Z is set to 0, so with MinZ above 0
                    // or MaxZ below 0 every restored point is filtered out.
                    JArray array = JArray.Parse(val.ToString());
                    var p3s=new List<Point3D>();
                    foreach (var v in array)
                    {
                        var s = ((JToken)v).ToString();
                        // Each array element must be in the point string form that
                        // CoreHelper.convertToString writes below.
                        var obs = DDatabaseHelper.ToObject<Point>(s);
                        var p3 = new Point3D(obs.X,obs.Y,0);
                        p3s.Add(p3);
                    }
                    // Example: a stored array of three point strings gives three Point3D values,
                    // each with Z 0.
                    return p3s.ToArray();
                }
                catch
                {
                    
                }

                // Any parse failure gives an empty array, which lets CalcBound fall back to
                // reading the file.
                return new Point3D[] { };
            };

            // Used when writing: it turns OriginPoints into the stored string.
            save.ValueInvertConverter += (obj, val) =>
            {
                var pg = obj as PointCloudView;
                // Without SaveOriginPoints no point data is written, and the points are reloaded
                // from the file instead.
                if (pg.SaveOriginPoints)
                {
                    var s = "";

                    // Only X and Y are written; heights are not stored.
                    var pts = pg.OriginPoints.Select(x =>  CoreHelper.convertToString(new Point(x.X, x.Y) ) ).ToList();

                    JArray array = new JArray(pts);
                    // JArray.ToString writes indented JSON, and JArray.Parse reads it back in the
                    // load converter.
                    s = (array).ToString();
                    return s;
                }

                // On reload this empty string fails JArray.Parse, and so it becomes the empty
                // array.
                return "";
            };





            // The static PropertySaveDetail property is initialised from this map.
            return collection.Map;
        }
        #endregion AddSavePropertyDetail
    }
}
