/*
 * Imports CAD drawings and point-cloud files onto the canvas. For CAD, the chosen .dwg or .dxf
 * file is passed to an external CADLoader executable twice: once to list the file's layers for the
 * CADLayerLoader dialog, and once to return the items on the chosen layers as JSON. Those items
 * are shifted so the drawing's minimum corner sits at the origin, scaled so the drawing's width
 * fills the canvas, and added to the current layer and network as lines, Bezier curves, text and
 * stations. Once every item has been passed to AddItems, each imported arc has its control points
 * bent toward the paths that meet its two ends. The point-cloud handler reads a .pcd file with
 * PCDReader and replaces the PointsCloud array.
 */
using AvalonDock.Layout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Model.API;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace BradeZo.Viewer.View {
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, ISCanvas {
        #region 事件
        /// <summary>
        /// Runs the whole CAD import on the calling thread, blocking while each converter run and
        /// the layer dialog are open. If the file dialog is cancelled, the method returns without
        /// changing anything.
        /// </summary>
        public void OpenCAD_Click() {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = CoreHelper.Map("CAD文件打开路径");
            // The filter has two entries, so the dialog shows either .dwg or .dxf files, not both
            // at once, until the user switches the filter.
            openFileDialog.Filter = "(*.dwg)|*.dwg|(*.dxf)|*.dxf";
            openFileDialog.AddExtension = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePathName = openFileDialog.FileName;

                // The dialog reference is declared outside the first using block so that its
                // Selections can still be read after that process has been disposed.
                CADLayerLoader uc = null;

                // Any failure in either run, in the JSON or from a missing key is reported in a
                // message box. Items added before the failure stay on the canvas.
                try {
                    // The converter runs twice: first in Layer mode to list the layer names, then
                    // in GetItems mode with the chosen layers passed as JSON.
                    using (var p = new Process()) {
                        // UseShellExecute must be false for RedirectStandardOutput to work. The
                        // converter's JSON is read from standard output, not from a file.
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardOutput = true;
                        // The executable is found relative to the application directory. If it is
                        // missing, Start throws, and the catch below reports the error.
                        p.StartInfo.FileName = Associate.GetApplicationDirectory() + @"\CADLoader\CADLoader.exe";
                        // Arguments are passed through ArgumentList, which quotes each entry, so a
                        // file path with spaces stays one argument.
                        p.StartInfo.ArgumentList.Add(filePathName);
                        p.StartInfo.ArgumentList.Add("Layer");
                        // In Layer mode the third argument is a single space. In GetItems mode the
                        // same slot carries the layer JSON.
                        p.StartInfo.ArgumentList.Add(" ");
                        p.StartInfo.CreateNoWindow = true;
                        p.Start();

                        // Standard output is read to the end before WaitForExit so a full pipe
                        // cannot stall the converter while this side waits.
                        string output = p.StandardOutput.ReadToEnd();

                        p.WaitForExit();
                        var layers = new List<string>();
                        // Empty or non-JSON output makes Parse throw, and the message box below
                        // reports it. No dialog is shown in that case.
                        var jsonObj = JObject.Parse(output);
                        // A missing Layers key leaves the dialog with an empty list.
                        if (jsonObj["Layers"] != null) {
                            // If Layers is present but is not an array, the as-cast gives null and
                            // the foreach throws, which also ends in the message box.
                            var layersArray = jsonObj["Layers"] as JArray;
                            foreach (var layer in layersArray) {
                                var v = layer.ToObject<string>();
                                layers.Add(v);
                            }
                        }

                        // The dialog gets its layer list before ShowDialog, which blocks until the
                        // user closes it. Selections is read only after that.
                        uc = new CADLayerLoader();
                        uc.List = layers;
                        uc.ShowDialog();
                    }
                    // A cancelled or empty selection ends the import without the second converter
                    // run.
                    if (uc.Selections?.Count > 0) {
                        // The chosen names are wrapped as {"Layers": [...]}. For example,
                        // selecting A and B sends {"Layers": ["A", "B"]}, the same shape the Layer
                        // run returned.
                        var selectArray = new JArray();
                        foreach (var sel in uc.Selections) {
                            selectArray.Add(sel);
                        }
                        var root = new JObject();
                        root.Add(new JProperty("Layers", selectArray));
                        // ToString produces indented multi-line JSON. Because ArgumentList quotes
                        // it, it still reaches the converter as one argument.
                        string layerJsonStr = root.ToString();
                        string jsonStr = "";
                        using (var p = new Process()) {
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.FileName = Associate.GetApplicationDirectory() + @"\CADLoader\CADLoader.exe";
                            p.StartInfo.ArgumentList.Add(filePathName);
                            p.StartInfo.ArgumentList.Add("GetItems");
                            p.StartInfo.ArgumentList.Add(layerJsonStr);
                            p.StartInfo.CreateNoWindow = true;
                            p.Start();

                            jsonStr = p.StandardOutput.ReadToEnd();

                            p.WaitForExit();
                        }

                        if (jsonStr != null) {
                            var jsonObj = JObject.Parse(jsonStr);
                            // If the Items key is missing, nothing is imported and no error is
                            // shown.
                            if (jsonObj["Items"] != null) {
                                var itemsArray = jsonObj["Items"] as JArray;
                                // Bounds
                                var minX = jsonObj["MinX"].ToObject<double>();
                                // If any of the four bound keys is missing, ToObject is called on
                                // null and throws before any item is added.
                                var maxX = jsonObj["MaxX"].ToObject<double>();
                                var minY = jsonObj["MinY"].ToObject<double>();
                                var maxY = jsonObj["MaxY"].ToObject<double>();
                                // 計算出需要的移動量
                                var move = new Vector(-1 * (minX - 0), -1 * (minY - 0));
                                // 計算出使用的比例
                                var xDist = Math.Abs(maxX - minX);
                                var yDist = Math.Abs(maxY - minY);
                                // One scale, taken from the width alone, is used for both axes, so
                                // the aspect ratio is kept. With MinX 100 and MaxX 600 on a
                                // 1000-wide canvas the scale is 2. A point (350, 120) with MinY 20
                                // moves to (250, 100) before ConvertWithScale applies that 2.
                                var scale = Global.Canvas.ActualWidth / xDist;

                                // 圓弧需要可以相互之間做大小調整，所有新增flag把圓弧分出來
                                var arcs = new List<BezierView>();

                                // Items with no Type, or with a type not handled below, are
                                // skipped.
                                foreach (var obj in itemsArray) {
                                    // The key is the string "Type", taken from nameof on
                                    // ItemTemplate.Type. The type names compared below are
                                    // case-sensitive.
                                    if (obj[nameof(ItemTemplate.Type)] != null) {
                                        var type = obj[nameof(ItemTemplate.Type)].ToObject<string>();

                                        if (type == nameof(Line)) {
                                            var p1 = obj["P1"].ToObject<Point>();
                                            var p2 = obj["P2"].ToObject<Point>();
                                            // The translation is applied before ConvertWithScale
                                            // for every coordinate. This puts the drawing's
                                            // minimum corner at the canvas origin before the scale
                                            // factor is applied.
                                            var line = new Items.Line();
                                            (line.View as LineView).P1 = (p1 + move).ConvertWithScale(scale);
                                            (line.View as LineView).P2 = (p2 + move).ConvertWithScale(scale);
                                            // CalcBound runs after the points are set so the
                                            // bounds match the scaled geometry.
                                            line.View.CalcBound();

                                            // Every imported item goes to whatever layer and
                                            // network are current when the import runs.
                                            Global.Instance.AddItems(line, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                        }
                                        else if (type == "Arc") {
                                            // Arc entries are imported as Bezier items. Their
                                            // control points are set equal to their endpoints, so
                                            // each one starts as a straight segment from P1 to P2
                                            // until the arc pass below bends it.
                                            var p1 = obj["P1"].ToObject<Point>();
                                            var p2 = obj["P2"].ToObject<Point>();
                                            var r = obj["Radius"].ToObject<double>();
                                            var arc = new Bezier();
                                            (arc.View as BezierView).P1 = (p1 + move).ConvertWithScale(scale);
                                            (arc.View as BezierView).P2 = (p2 + move).ConvertWithScale(scale);
                                            (arc.View as BezierView).C1 = (p1 + move).ConvertWithScale(scale);
                                            (arc.View as BezierView).C2 = (p2 + move).ConvertWithScale(scale);
                                            arc.View.CalcBound();
                                            // Only arcs are collected here, so the control-point
                                            // pass after the loop touches arcs and leaves Bezier
                                            // entries from the file as they are.
                                            arcs.Add(arc.View as BezierView);

                                            Global.Instance.AddItems(arc, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                        }
                                        else if (type == nameof(Bezier)) {
                                            var p1 = obj["P1"].ToObject<Point>();
                                            var p2 = obj["P2"].ToObject<Point>();
                                            var c1 = obj["C1"].ToObject<Point>();
                                            var c2 = obj["C2"].ToObject<Point>();
                                            // Bezier entries keep their own control points, which
                                            // are moved and scaled the same way as the endpoints.
                                            var bezier = new Bezier();
                                            (bezier.View as BezierView).P1 = (p1 + move).ConvertWithScale(scale);
                                            (bezier.View as BezierView).P2 = (p2 + move).ConvertWithScale(scale);
                                            (bezier.View as BezierView).C1 = (c1 + move).ConvertWithScale(scale);
                                            (bezier.View as BezierView).C2 = (c2 + move).ConvertWithScale(scale);
                                            bezier.View.CalcBound();

                                            Global.Instance.AddItems(bezier, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                        }
                                        else if (type == "Text") {
                                            var pos = obj["Position"].ToObject<Point>();
                                            var h = obj["Height"].ToObject<double>();
                                            var t = obj["Text"].ToObject<string>();
                                            var text = new Items.Text();
                                            var textView = text.View as TextView;
                                            // Text height is scaled with the same factor as the
                                            // coordinates. For example, a height of 10 at scale 2
                                            // gives FontSize 20, and the position is then raised
                                            // by 10.
                                            textView.FontSize = h * scale;
                                            // Position is the CAD insertion point, on the baseline;
                                            // TextView draws its baseline half a font size below
                                            // its top edge.
                                            textView.Position = (pos + move).ConvertWithScale(scale) + new Vector(0, -textView.FontSize / 2);
                                            textView.Text = t;
                                            // Every imported text gets the same font, whatever
                                            // font the CAD file used.
                                            text.SetFont("Microsoft YaHei");
                                            textView.CalcBound();

                                            Global.Instance.AddItems(text, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                        }
                                        else if (type == "Circle") {
                                            var center = obj["Center"].ToObject<Point>();
                                            var r = obj["Radius"].ToObject<double>();
                                            // A Circle becomes a station centred on it. Position
                                            // is the station's top-left corner, so half of the
                                            // station's own Size is subtracted. For example, a 20
                                            // by 20 station with a scaled centre of (100, 100) is
                                            // placed at (90, 90).
                                            var sta = new Station();
                                            var staView = (sta.View as StationView);
                                            (sta.View as StationView).Position = (center + move).ConvertWithScale(scale) + new Vector(-staView.Size.Width / 2d, -staView.Size.Height / 2);
                                            // As with the other item types, bounds are recomputed
                                            // only after the position has been set.
                                            staView.CalcBound();
                                            Global.Instance.AddItems(sta, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                        }
                                    }
                                }

                                // 把兩個略大於180或小於180的圓弧進行建議的控制點調整，其餘的可以到軟體再做調整，此功能的存在主要在統計出來的圓心常常差這一小截，圓弧並不會連接
                                foreach (var arc in arcs) {
                                    // 找到已存在路徑中距離最近端點
                                    var p1Relation = Global.Instance.Paths.Where(x => (x.GetStartPoint().PointEquals(arc.P1, 5) || x.GetEndPoint().PointEquals(arc.P1, 5)) && x != arc).FirstOrDefault();
                                    // Excluding p1Relation keeps one path from serving as both
                                    // neighbours.
                                    var p2Relation = Global.Instance.Paths.Where(x => (x.GetStartPoint().PointEquals(arc.P2, 5) || x.GetEndPoint().PointEquals(arc.P2, 5)) && x != arc && x != p1Relation).FirstOrDefault();


                                    // An arc that lacks a neighbour at either end keeps the
                                    // straight control points set at import.
                                    if (p1Relation != null && p2Relation != null) {
                                        // 確認共線
                                        IPath p1RelationP = p1Relation;
                                        IPath p2RelationP = p2Relation;

                                        // The four neighbour endpoints are read once, so the
                                        // distance table and the branch chosen from it use the
                                        // same values.
                                        var p1RelationSPoint = p1RelationP.GetStartPoint();
                                        var p1RelationEPoint = p1RelationP.GetEndPoint();
                                        var p2RelationSPoint = p2RelationP.GetStartPoint();
                                        var p2RelationEPoint = p2RelationP.GetEndPoint();

                                        // Of the four end-to-end pairings, the closest pair is
                                        // taken as the ends facing the arc. On a tie the lowest
                                        // index wins, because IndexOf returns the first match.
                                        List<double> dists = new List<double>();
                                        // The index order is fixed: 0 pairs start with start, 1
                                        // pairs start with end, 2 pairs end with start, and 3
                                        // pairs end with end. The branches below depend on this
                                        // order to pick the facing ends.
                                        dists.Add(p1RelationSPoint.Dist(p2RelationSPoint));
                                        dists.Add(p1RelationSPoint.Dist(p2RelationEPoint));
                                        dists.Add(p1RelationEPoint.Dist(p2RelationSPoint));
                                        dists.Add(p1RelationEPoint.Dist(p2RelationEPoint));

                                        var desc = "";
                                        var minDist = dists.Min();
                                        // For example, distances [10, 3, 8, 3] give a minimum of 3
                                        // at index 1. That pairs the first neighbour's start with
                                        // the second neighbour's end.
                                        var minDistIndex = dists.IndexOf(minDist);

                                        Point relationP1Point = new Point();
                                        Point relationP2Point = new Point();
                                        Point p1 = new Point();
                                        Point p2 = new Point();
                                        double? radian1 = null;
                                        double? radian2 = null;
                                        double diffX = 0;
                                        double diffY = 0;
                                        // Each branch takes the facing end of both neighbours and
                                        // the heading that GetPathRadian returns for the path at
                                        // that same end. This keeps each point and its heading
                                        // from the same end.
                                        if (minDistIndex == 0) {
                                            relationP1Point = p1RelationSPoint;
                                            relationP2Point = p2RelationSPoint;
                                            radian1 = GetPathRadian(p1RelationP, RelationTypeEnum.StartPoint);
                                            radian2 = GetPathRadian(p2RelationP, RelationTypeEnum.StartPoint);
                                        }
                                        else if (minDistIndex == 1) {
                                            relationP1Point = p1RelationSPoint;
                                            relationP2Point = p2RelationEPoint;
                                            radian1 = GetPathRadian(p1RelationP, RelationTypeEnum.StartPoint);
                                            radian2 = GetPathRadian(p2RelationP, RelationTypeEnum.EndPoint);
                                        }
                                        else if (minDistIndex == 2) {
                                            relationP1Point = p1RelationEPoint;
                                            relationP2Point = p2RelationSPoint;
                                            radian1 = GetPathRadian(p1RelationP, RelationTypeEnum.EndPoint);
                                            radian2 = GetPathRadian(p2RelationP, RelationTypeEnum.StartPoint);
                                        }
                                        else if (minDistIndex == 3) {
                                            relationP1Point = p1RelationEPoint;
                                            relationP2Point = p2RelationEPoint;
                                            radian1 = GetPathRadian(p1RelationP, RelationTypeEnum.EndPoint);
                                            radian2 = GetPathRadian(p2RelationP, RelationTypeEnum.EndPoint);
                                        }

                                        // If either heading is null the arc is left unchanged.
                                        if (radian1 != null && radian2 != null) {
                                            // Only the absolute differences are kept. They feed
                                            // the chord length, and the sign is not needed there.
                                            diffX = Math.Abs(relationP1Point.X - relationP2Point.X);
                                            diffY = Math.Abs(relationP1Point.Y - relationP2Point.Y);

                                            double mul = 0.594;
                                            // This is the straight distance between the two facing
                                            // ends. For example, ends 60 apart in X and 80 apart
                                            // in Y give 100.
                                            double size = Math.Sqrt(diffX * diffX + diffY * diffY);

                                            // 從p1 → p2
                                            var theta1 = relationP1Point.Radian(relationP2Point);
                                            // The two chord directions point opposite ways, one
                                            // from each facing end toward the other. Each is
                                            // compared with its own neighbour's heading.
                                            var theta2 = relationP2Point.Radian(relationP1Point);

                                            // The angle between each neighbour's reversed heading
                                            // and the chord sets the control length.
                                            double pointOneCos = Math.Abs(GeometryHelper.StdDiff(radian1.Value + Math.PI, theta1));
                                            // The second angle mirrors the first from the other
                                            // end. It uses theta2 and the second neighbour's
                                            // heading, so the two control lengths can differ.
                                            double pointTwoCos = Math.Abs(GeometryHelper.StdDiff(radian2.Value + Math.PI, theta2));

                                            // Length is size × |cos(angle)| × 0.594. For a chord
                                            // of 100 that runs straight along the reversed
                                            // heading, the angle is 0 and the control point sits
                                            // 59.4 away. At a right angle the length drops to 0
                                            // and the point lands on the endpoint. Abs keeps the
                                            // length non-negative, so the point always goes in the
                                            // radian + π direction.
                                            double pointOneOpp = Math.Abs(size * Math.Cos(pointOneCos) * mul);
                                            double pointTwoOpp = Math.Abs(size * Math.Cos(pointTwoCos) * mul);

                                            // Control points are anchored at the neighbours'
                                            // facing ends, not at the arc's own endpoints, which
                                            // can sit up to the match tolerance away. The curve
                                            // therefore leaves along each neighbour's line.
                                            p1 = GeometryHelper.PointOnCircle(relationP1Point, pointOneOpp, radian1.Value + Math.PI);
                                            // Each control point lies at the computed length from
                                            // its facing end, in the direction of the neighbour's
                                            // heading plus π.
                                            p2 = GeometryHelper.PointOnCircle(relationP2Point, pointTwoOpp, radian2.Value + Math.PI);
                                            // Only the control points change. The arc's P1 and P2
                                            // keep their imported positions, so the arc's ends are
                                            // not moved to the neighbours.
                                            arc.C1 = p1;
                                            arc.C2 = p2;
                                            // Bounds must be recomputed after the control points
                                            // move.
                                            arc.CalcBound();
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex) {
                    // Only the exception message is shown. Whatever was added to the canvas before
                    // the error is not rolled back.
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Loads a .pcd point cloud for display. There is no try/catch here, so an exception from
        /// PCDReader.Open goes to the caller.
        /// </summary>
        public void OpenPCD_Click() {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = CoreHelper.Map("PCD文件打开路径");
            openFileDialog.Filter = "(*.pcd)|*.pcd";
            openFileDialog.AddExtension = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePathName = openFileDialog.FileName;
                // ReadFile must be set before Open, which reads from that path.
                var reader = new PCDReader();
                reader.ReadFile = filePathName;
                var file = reader.Open();
                // Replaces any earlier point cloud. Each point becomes a 2D point through ToPoint.
                PointsCloud = file.Points.Select(x => x.Point.ToPoint()).ToArray();
            }
        }
        #endregion
    }
}
