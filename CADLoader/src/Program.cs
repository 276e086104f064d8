/*
 * Command-line tool that opens a DWG drawing and writes JSON to standard output: either the names
 * of all its layers, or the drawable items in the current space on requested layers together with
 * their bounding box. Main loads the drawing into the shared static database, then for GetItems
 * fills the layer filter before calling GetAllItems, because both the top-level filter and the
 * recursive converter read that list. CADEntity2DrawBase explodes compound entities recursively
 * and turns lines, arcs, circles, ellipses, points and text into small serializable shapes with
 * rounded, Y-negated coordinates. Each converted point passes through RefreshArea, which grows the
 * static bounds that Main prints last.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace CADLoader
{
    class Program
    {
        /// <summary>
        /// Loaded drawing shared by Main and GetAllItems; it is set once in Main and disposed at
        /// the end of Main.
        /// </summary>
        public static Database CAD_DB { get; set; } = null;
        /// <summary>
        /// Filled only by the "Layer" command, in layer table order.
        /// </summary>
        public static List<string> Layers { get; set; } = new List<string>();
        /// <summary>
        /// Layer names from the request; an entity, or an exploded part of one, is kept only when
        /// its layer is in this list, so an empty list yields no items.
        /// </summary>
        public static List<string> LayerSelecttions = new List<string>();
        /// <summary>
        /// Bounding box of every point passed to RefreshArea, in Y-negated coordinates, so mTop
        /// holds the smallest Y and mBottom the largest. The extreme starting values make the first
        /// point set all four; with no points they are printed unchanged.
        /// </summary>
        private static double mLeft = double.MaxValue;
        private static double mRight = double.MinValue;
        private static double mTop = double.MaxValue;
        private static double mBottom = double.MinValue;

        /// <summary>
        /// Expects exactly three arguments: drawing path, command name ("Layer" or "GetItems") and
        /// request JSON. A wrong count, a missing file or a failed load ends the program with no
        /// output.
        /// </summary>
        public static void Main(string[] args)
        {
            if(args.Length != 3) { return; }
            var drawingPath = args[0];
            var cmd = args[1];
            var requestJson = args[2];
            if (!System.IO.File.Exists(drawingPath)) { return; }

            // The database is created, read and disposed inside this Services scope, so the Teigha
            // runtime is active for all of that work.
            using (Services srv = new Services())
            {
                try
                {
                    CAD_DB = new Database(false, false);
                    CAD_DB.ReadDwgFile(drawingPath, System.IO.FileShare.Read, false, null);
                }
                catch { return; }
                if (cmd == "Layer")
                {
                    TransactionManager tm = CAD_DB.TransactionManager;
                    using (Transaction transaction = tm.StartTransaction())
                    {
                        // Each layer is opened read-only by its id to read its name; no records
                        // are changed.
                        LayerTable lt = tm.GetObject(CAD_DB.LayerTableId, OpenMode.ForRead) as LayerTable;
                        foreach (ObjectId item in lt)
                        {
                            var ltr = tm.GetObject(item, OpenMode.ForRead) as LayerTableRecord;
                            Layers.Add(ltr.Name);
                        }
                        transaction.Commit();

                        var jArray = new JArray();
                        foreach (var str in Layers)
                        {
                            jArray.Add(str);
                        }
                        JObject jsonObject = new JObject();
                        jsonObject.Add(new JProperty("Layers", jArray));
                        Console.WriteLine(jsonObject.ToString());
                    }
                }
                else if (cmd == "GetItems")
                {
                    // A request like {"Layers":["0","Walls"]} selects items on those two layers.
                    // Any parse or conversion error is swallowed, and then nothing is printed.
                    try
                    {
                        JObject jo = JObject.Parse(requestJson);
                        // Without a "Layers" key no output is written.
                        if (jo["Layers"] != null)
                        {
                            var ja = jo["Layers"] as JArray;
                            foreach (JToken jt in ja)
                            {
                                var o = jt.ToObject<string>();
                                LayerSelecttions.Add(o);
                            }
                            var drawables = GetAllItems();
                            var jarray = new JArray();
                            foreach (var item in drawables)
                            {
                                var jobj = item.Serialize();
                                jarray.Add(jobj);
                            }
                            var jsonObj = new JObject();
                            jsonObj.Add(new JProperty("Items", jarray));
                            // The Y bounds come from negated coordinates, so MinY is the top edge
                            // and MaxY the bottom edge of the flipped drawing.
                            jsonObj.Add(new JProperty("MinX", mLeft));
                            jsonObj.Add(new JProperty("MaxX", mRight));
                            jsonObj.Add(new JProperty("MinY", mTop));
                            jsonObj.Add(new JProperty("MaxY", mBottom));
                            Console.WriteLine(jsonObj.ToString());
                        }
                    }
                    catch
                    {
                    }
                }
                CAD_DB.Dispose();
            }
        }

        /// <summary>
        /// Collects entities of the current space whose layer is selected and converts them while
        /// the transaction is still open, so the opened entities stay usable during conversion and
        /// explosion.
        /// </summary>
        public static List<IDrawable> GetAllItems()
        {
            var res = new List<IDrawable>();
            List<Entity> cadEntityList = new List<Entity>();
            using (var transaction = CAD_DB.TransactionManager.StartTransaction())
            {
                var currentSpace = transaction.GetObject(CAD_DB.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                foreach (var item in currentSpace)
                {
                    var dbEntity = transaction.GetObject(item, OpenMode.ForRead) as Entity;
                    if (LayerSelecttions.Contains(dbEntity.Layer))
                        cadEntityList.Add(dbEntity);
                }
                res.AddRange(CADEntity2IDrawable(cadEntityList, new System.Windows.Point(-100000, -100000)));
                transaction.Commit();
            }
            return res;
        }

        /// <summary>
        /// Converts each entity into its own list and appends the results in input order; an entity
        /// that yields nothing adds nothing.
        /// </summary>
        public static List<IDrawable> CADEntity2IDrawable(List<Entity> cadEntityList, System.Windows.Point Offset)
        {
            var res = new List<IDrawable>();
            for (int i = 0; i < cadEntityList.Count; i++)
            {
                var outResults = new List<IDrawable>();
                CADEntity2DrawBase(cadEntityList[i], outResults);
                if (outResults != null && outResults.Count > 0) res.AddRange(outResults);
            }
            return res;
        }

        /// <summary>
        /// Dispatches on the exact runtime type name, so any type not named here is ignored. Block
        /// references, rotated dimensions and polylines are exploded into parts, and each part on a
        /// selected layer is converted recursively, so nested blocks are flattened. Simple shapes
        /// get coordinates rounded to two decimals with Y negated, e.g. (10.126, 4.5) becomes
        /// (10.13, -4.5).
        /// </summary>
        public static void CADEntity2DrawBase(Entity entity, List<IDrawable> baseList)
        {
            if (entity.GetType().Name == "BlockReference")
            {
                var blockReference = entity as BlockReference;
                var explodedObjects = new DBObjectCollection();
                // An exception while exploding or converting parts is swallowed; parts already
                // added before it stay in baseList.
                try
                {
                    blockReference.Explode(explodedObjects);
                    for (int j = 0; j < explodedObjects.Count; j++)
                    {
                        Entity part = explodedObjects[j] as Entity;
                        if (LayerSelecttions.Contains(part.Layer))
                            CADEntity2DrawBase(part, baseList);
                    }
                }
                catch { }
            }
            else if (entity.GetType().Name == "RotatedDimension")
            {
                var dimension = entity as RotatedDimension;
                var explodedObjects = new DBObjectCollection();
                try
                {
                    dimension.Explode(explodedObjects);
                    for (int j = 0; j < explodedObjects.Count; j++)
                    {
                        Entity part = explodedObjects[j] as Entity;
                        if (LayerSelecttions.Contains(part.Layer))
                            CADEntity2DrawBase(part, baseList);
                    }
                }
                catch { }
            }
            else if (entity.GetType().Name == "Polyline")
            {
                var polyline = entity as Polyline;
                var explodedObjects = new DBObjectCollection();
                try
                {
                    polyline.Explode(explodedObjects);
                    for (int j = 0; j < explodedObjects.Count; j++)
                    {
                        Entity part = explodedObjects[j] as Entity;
                        if (LayerSelecttions.Contains(part.Layer))
                            CADEntity2DrawBase(part, baseList);
                    }
                }
                catch { }
            }
            else if (entity.GetType().Name == "Line")
            {
                var line = entity as Line;
                if (line != null)
                {
                    // Negating Y flips the drawing so Y grows downward.
                    var p1 = new System.Windows.Point(Math.Round(line.StartPoint.X, 2), -1 * Math.Round(line.StartPoint.Y, 2));
                    var p2 = new System.Windows.Point(Math.Round(line.EndPoint.X, 2), -1 * Math.Round(line.EndPoint.Y, 2));
                    // Lines whose ends lie within 2 units on both axes are dropped, e.g. (0,0) to
                    // (1.5,-1); they do not touch the bounds.
                    if (PointIsEqual(p1, p2, 2)) { return; }
                    RefreshArea(p1);
                    RefreshArea(p2);
                    var dline = new DLine()
                    {
                        P1 = p1,
                        P2 = p2
                    };
                    baseList.Add(dline);
                }
            }
            else if (entity.GetType().Name == "DBText")
            {
                var text = entity as DBText;
                if (text != null)
                {
                    // Only the insertion point widens the bounds, not the text extent.
                    var pos = new System.Windows.Point(Math.Round(text.Position.X, 2), -1 * Math.Round(text.Position.Y, 2));
                    RefreshArea(pos);
                    var dtext = new DText()
                    {
                        Text = text.TextString,
                        Height = text.Height,
                        Position = pos
                    };
                    baseList.Add(dtext);
                }
            }
            else if (entity.GetType().Name == "Ellipse")
            {
                // An ellipse is reduced to a circle of its major radius about its centre; rotation
                // and minor radius are dropped.
                var cir = entity as Ellipse;
                if (cir != null)
                {
                    var center = new System.Windows.Point(Math.Round(cir.Center.X, 2), -1 * Math.Round(cir.Center.Y, 2));
                    // The bounds take only the centre, not the radius, so a large circle can
                    // extend past the reported box.
                    RefreshArea(center); 
                    var dcir = new DCircle()
                    {
                        Center = center,
                        Radius = cir.MajorRadius
                    };
                    baseList.Add(dcir);
                }
            }
            else if (entity.GetType().Name == "Circle")
            {
                var cir = entity as Circle;
                if (cir != null)
                {
                    var center = new System.Windows.Point(Math.Round(cir.Center.X, 2), -1 * Math.Round(cir.Center.Y, 2));
                    RefreshArea(center); 
                    var dcir = new DCircle()
                    {
                        Center = center,
                        Radius = cir.Radius
                    };
                    baseList.Add(dcir);
                }
            }
            else if (entity.GetType().Name == "DBPoint")
            {
                var cir = entity as DBPoint;
                if (cir != null)
                {
                    var center = new System.Windows.Point(Math.Round(cir.Position.X, 2), -1 * Math.Round(cir.Position.Y, 2));
                    RefreshArea(center); 
                    // A point entity becomes a circle of fixed radius 5 drawing units at its
                    // position.
                    var dcir = new DCircle()
                    {
                        Center = center,
                        Radius = 5
                    };
                    baseList.Add(dcir);
                }
            }
            else if (entity.GetType().Name == "Arc")
            {
                var arc = entity as Arc;
                if (arc != null)
                {
                    // Only the end points and radius are kept, not the centre or the sweep angles.
                    var p1 = new System.Windows.Point(Math.Round(arc.StartPoint.X, 2), -1 * Math.Round(arc.StartPoint.Y, 2));
                    var p2 = new System.Windows.Point(Math.Round(arc.EndPoint.X, 2), -1 * Math.Round(arc.EndPoint.Y, 2));
                    // Arcs with end points within 2 units on both axes are skipped in the same way
                    // as short lines.
                    if (PointIsEqual(p1, p2, 2)) { return; }
                    RefreshArea(p1);
                    RefreshArea(p2);
                    var darc = new DArc()
                    {
                        P1 = p1,
                        P2 = p2,
                        Radius = arc.Radius
                    };
                    baseList.Add(darc);
                }
            }
        }

        /// <summary>
        /// Differences are rounded to one decimal before comparing, so with epsilon 2 a gap of 2.04
        /// rounds to 2.0 and counts as equal, while 2.06 rounds to 2.1 and does not.
        /// </summary>
        public static bool PointIsEqual(System.Windows.Point a, System.Windows.Point b, double epsilon = 2.0)
        {
            var dx = Math.Round(Math.Abs(a.X - b.X), 1);
            var dy = Math.Round(Math.Abs(a.Y - b.Y), 1);
            return dx <= epsilon && dy <= epsilon;
        }

        /// <summary>
        /// Widens the bounds to include p; each axis is checked on its own, so one point can move
        /// both limits of an axis.
        /// </summary>
        public static void RefreshArea(System.Windows.Point p)
        {
            if (p.X > mRight)
                mRight = p.X;
            if (p.X < mLeft)
                mLeft = p.X;
            if (p.Y > mBottom)
                mBottom = p.Y;
            if (p.Y < mTop)
                mTop = p.Y;
        }

        /// <summary>
        /// Every shape serializes to a JSON object whose "Type" value tells the reader which other
        /// keys follow.
        /// </summary>
        public interface IDrawable
        {
            JObject Serialize();
        }

        public class DLine :IDrawable
        {
            public System.Windows.Point P1 { get; set; }
            public System.Windows.Point P2 { get; set; }
            public JObject Serialize()
            {
                JObject jo = new JObject();
                jo.Add(new JProperty("Type", "Line"));
                // Points are written as strings, not as separate numeric X and Y values.
                jo.Add(new JProperty("P1", P1.ToString()));
                jo.Add(new JProperty("P2", P2.ToString()));
                return jo;
            }
        }

        public class DArc : IDrawable
        {
            public System.Windows.Point P1 { get; set; }
            public System.Windows.Point P2 { get; set; }
            public double Radius { get; set; }
            public JObject Serialize()
            {
                JObject jo = new JObject();
                jo.Add(new JProperty("Type", "Arc"));
                jo.Add(new JProperty("P1", P1.ToString()));
                jo.Add(new JProperty("P2", P2.ToString()));
                // Radius is the unrounded value from the arc entity, unlike the rounded end
                // points.
                jo.Add(new JProperty("Radius", Radius));
                return jo;
            }
        }

        public class DBezier : IDrawable
        {
            public JObject Serialize()
            {
                return new JObject();
            }
        }

        public class DRect : IDrawable
        {
            public JObject Serialize()
            {
                return new JObject();
            }
        }

        public class DText : IDrawable
        {
            public System.Windows.Point Position { get; set; }
            public double Height { get; set; }
            public string Text { get; set; }
            public JObject Serialize()
            {
                JObject jo = new JObject();
                jo.Add(new JProperty("Type", "Text"));
                jo.Add(new JProperty("Position", Position.ToString()));
                // Height is copied unrounded from the text entity.
                jo.Add(new JProperty("Height", Height));
                jo.Add(new JProperty("Text", Text));
                return jo;
            }
        }
        public class DCircle : IDrawable
        {
            public System.Windows.Point Center { get; set; }
            public double Radius { get; set; }
            public JObject Serialize()
            {
                JObject jo = new JObject();
                jo.Add(new JProperty("Type", "Circle"));
                jo.Add(new JProperty("Center", Center.ToString()));
                // Radius is unrounded: the circle radius, the ellipse major radius, or 5 for point
                // entities.
                jo.Add(new JProperty("Radius", Radius));
                return jo;
            }
        }
    }
}
