/*
 * Builds an ordered list of request steps, each holding receive and timeout callbacks, a timeout
 * and a name.
 */
using BradeZo.Model.Interface;
using static BradeZo.Model.Global;
using System;

namespace BradeZo.Model.Commu
{
    public class RequestDesign<T> : IRequestDesign
    {
        public SafeList<DesignUnit<T>> Designes { get; set; } = new SafeList<DesignUnit<T>>();

        /// <summary>
        /// Read live from Designes, so replacing Designes through its setter changes Count.
        /// </summary>
        public int Count { get => Designes.Count; }

        /// <summary>
        /// Each call appends one step. Count and Empty reflect the number of steps added.
        /// </summary>
        public void Add(Func<PacketUnit<T>, T, IRunTimeInfoCollection, bool>? receiveCallback, Action<PacketUnit<T>>? timeoutCallback, double timeout = 10, string name = "")
        {
            // Either callback may be null, and no check is made on the timeout or name.
            Designes.Add(new DesignUnit<T>() { ReceiveCallback = receiveCallback, TimeoutCallBack = timeoutCallback, Name = name, Timeout = timeout });
        }

        public bool Empty()
        {
            return Count == 0;
        }
    }

}
