/*
 * Defines a buffer area with a Guid identity and an integer capacity, plus a rail variant that
 * adds no members of its own.
 */
using System;
using System.IO.Ports;

namespace BradeZo.Modules.Solar
{
    public class BufferArea: IBufferArea
    {
        public Guid ID { get; set; }
        public int Capacity { get; set; }
    }

    public class RailBufferArea:BufferArea 
    {
        
    }
}
