// Stand-in for the CAD SDK's drawing database (Teigha.DatabaseServices): a CAD system is not rebuilt
// here. Database.ReadDwgFile reads an ASCII DXF file (see DxfReader.cs) into a layer table and the
// model space; transactions only hand out the objects they are asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target) { Target = target; }
        internal DBObject Target { get; }
    }

    public class DBObject
    {
        internal ObjectId Id { get { return new ObjectId(this); } }
    }

    public class DBObjectCollection
    {
        private readonly List<DBObject> items = new List<DBObject>();
        public int Count { get { return items.Count; } }
        public DBObject this[int index] { get { return items[index]; } }
        internal void Add(DBObject item) { items.Add(item); }
    }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; internal set; }
    }

    /// <summary>The layers in the order the drawing's table lists them.</summary>
    public class LayerTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<LayerTableRecord> Records = new List<LayerTableRecord>();
        public IEnumerator<ObjectId> GetEnumerator() { foreach (var r in Records) yield return r.Id; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A block definition, or the model space: its entities in drawing order.</summary>
    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<Entity> Entities = new List<Entity>();
        internal Geometry.Point3d Origin;
        public IEnumerator<ObjectId> GetEnumerator() { foreach (var e in Entities) yield return e.Id; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Target; }
        public void Commit() { }
        public void Dispose() { }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Target; }
    }

    public class Database : IDisposable
    {
        private readonly LayerTable layers = new LayerTable();
        private readonly BlockTableRecord modelSpace = new BlockTableRecord();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId LayerTableId { get { return layers.Id; } }
        public ObjectId CurrentSpaceId { get { return modelSpace.Id; } }

        /// <summary>Reads an ASCII DXF file; any other file throws.</summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, fileSharing))
            using (var reader = new StreamReader(stream))
            {
                DxfReader.Read(reader, layers, modelSpace);
            }
        }

        public void Dispose() { }
    }
}
