// Part of the stand-in for the CAD SDK (Teigha.DatabaseServices): reads an ASCII DXF file, the layer
// table and the entities CADLoader handles, into the database's layer table and model space.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    internal static class DxfReader
    {
        private class Group
        {
            public int Code;
            public string Value;
        }

        /// <summary>One object of the file: its type (group 0) and the groups that follow it.</summary>
        private class Record
        {
            public string Type;
            public readonly List<Group> Groups = new List<Group>();

            public string Text(int code, string fallback = null)
            {
                foreach (var g in Groups) if (g.Code == code) return g.Value;
                return fallback;
            }
            public double Number(int code, double fallback = 0)
            {
                var s = Text(code);
                return s == null ? fallback : Parse(s);
            }
            public Point3d Point(int code) { return new Point3d(Number(code), Number(code + 10)); }
        }

        private static double Parse(string s) { return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

        public static void Read(TextReader reader, LayerTable layers, BlockTableRecord modelSpace)
        {
            var records = ReadRecords(reader);
            if (records.Count == 0 || records[0].Type != "SECTION") throw new FormatException("not an ASCII DXF file");
            var blocks = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);
            string section = null, table = null;
            BlockTableRecord block = null;
            foreach (var r in records)
            {
                switch (r.Type)
                {
                    case "SECTION": section = r.Text(2); continue;
                    case "ENDSEC": section = null; continue;
                    case "TABLE": table = r.Text(2); continue;
                    case "ENDTAB": table = null; continue;
                    case "BLOCK": block = new BlockTableRecord { Origin = r.Point(10) }; blocks[r.Text(2, "")] = block; continue;
                    case "ENDBLK": block = null; continue;
                    case "EOF": return;
                }
                if (section == "TABLES" && table == "LAYER" && r.Type == "LAYER")
                    layers.Records.Add(new LayerTableRecord { Name = r.Text(2, "") });
                else if (section == "ENTITIES" || (section == "BLOCKS" && block != null))
                {
                    var entity = ToEntity(r, blocks);
                    if (entity != null) (section == "ENTITIES" ? modelSpace : block).Entities.Add(entity);
                }
            }
        }

        /// <summary>Pairs of lines: a group code, then its value.</summary>
        private static List<Record> ReadRecords(TextReader reader)
        {
            var records = new List<Record>();
            Record current = null;
            string codeLine;
            while ((codeLine = reader.ReadLine()) != null)
            {
                if (codeLine.Trim().Length == 0 && reader.Peek() < 0) break;
                var value = reader.ReadLine();
                int code;
                if (value == null || !int.TryParse(codeLine.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code) || (current == null && code != 0))
                    throw new FormatException("not an ASCII DXF file");
                if (code == 0)
                {
                    current = new Record { Type = value.Trim() };
                    records.Add(current);
                }
                else current.Groups.Add(new Group { Code = code, Value = value });
            }
            return records;
        }

        private static Entity ToEntity(Record r, Dictionary<string, BlockTableRecord> blocks)
        {
            Entity e;
            string block = r.Text(2, "");
            switch (r.Type)
            {
                case "LINE": e = new Line { StartPoint = r.Point(10), EndPoint = r.Point(11) }; break;
                case "ARC":
                    e = new Arc { Center = r.Point(10), Radius = r.Number(40), StartAngle = r.Number(50) * Math.PI / 180, EndAngle = r.Number(51) * Math.PI / 180 };
                    break;
                case "CIRCLE": e = new Circle { Center = r.Point(10), Radius = r.Number(40) }; break;
                case "ELLIPSE": e = new Ellipse { Center = r.Point(10), MajorAxis = r.Point(11) }; break;
                case "POINT": e = new DBPoint { Position = r.Point(10) }; break;
                case "TEXT": e = new DBText { Position = r.Point(10), Height = r.Number(40), TextString = r.Text(1, "") }; break;
                case "LWPOLYLINE": e = ToPolyline(r); break;
                case "INSERT":
                    e = new BlockReference { Block = () => blocks[block], Placement = Transform2d.Insert(r.Point(10), r.Number(41, 1), r.Number(42, 1), r.Number(50)) };
                    break;
                case "DIMENSION": e = new RotatedDimension { Block = () => blocks[block] }; break;
                default: return null;
            }
            e.Layer = r.Text(8, "0");
            return e;
        }

        /// <summary>Each group 10 starts a vertex; the 20 and 42 after it give its Y and bulge.</summary>
        private static Polyline ToPolyline(Record r)
        {
            var p = new Polyline { Closed = ((int)r.Number(70) & 1) == 1 };
            foreach (var g in r.Groups)
            {
                int last = p.Vertices.Count - 1;
                if (g.Code == 10)
                {
                    p.Vertices.Add(new Point3d(Parse(g.Value), 0));
                    p.Bulges.Add(0);
                }
                else if (g.Code == 20 && last >= 0) p.Vertices[last] = new Point3d(p.Vertices[last].X, Parse(g.Value));
                else if (g.Code == 42 && last >= 0) p.Bulges[last] = Parse(g.Value);
            }
            return p;
        }
    }
}
