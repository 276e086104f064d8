/*
 * Describes a typed input or output slot of a DEvent; the base class holds name, direction and
 * runtime type, the generic subclass adds a typed value, and CreateIO attaches a new slot.
 */
using System;

namespace BradeZo.Model.Event
{
    public class DEventIOBase : IDEventIO
    {
        public string Name { get; set; }
        public DEventIOType IOType { get; set; }
        public Type Type { get; set; }
    }
    public class DEventIO<T> : DEventIOBase
    {
        public T Value { get; set; }
    }
    public static class DEventIOHelper
    {

        public static DEvent CreateIO<T>(this DEvent item, string name, DEventIOType ioType)
        {
            DEventIO<T> io;
            io = new DEventIO<T>()
            {
                Name = name,
                Type = typeof(T),
                IOType = ioType
            };
            item.IOs.Add(io);
            return item;
        }

    }
}
