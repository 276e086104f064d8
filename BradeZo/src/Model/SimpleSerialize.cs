/*
 * Declares ISimpleSerialize, an ID plus a SimpleSerialize method that returns a JObject. Nested
 * Commu namespaces then add PacketTypeEnum and the low-level receive and client connect and
 * disconnect event delegates.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Viewer.View;
using System;
using System.Numerics;
using System.Windows;

namespace BradeZo.Model
{
    public interface ISimpleSerialize
    {
        Guid ID { get; set; }
        JObject SimpleSerialize();
    }

    namespace Commu
    {
        public enum PacketTypeEnum
        {
            /// <summary>
            /// Anyone is 0 and every other member is a distinct power of two, so values combine
            /// with bitwise OR; TransmitOrCallAPI | ReceiveOrVisit is 3. Without a Flags attribute,
            /// ToString prints such a combined value as "3".
            /// </summary>
            Anyone = 0,
            TransmitOrCallAPI = 1,
            ReceiveOrVisit = 2,
            CallAPIResponse = 4,
            VisitAPIResponse = 8,
            Unknown = 16,
        }
    }

    namespace Commu
    {
        namespace Low
        {
            public delegate void RecvDataEventHandler(object sender, RecvDataEventArgs e);
            public delegate void ClientConnecttedEventHandler(object sender, ClientConnecttedEventArgs e);
            public delegate void ClientDisconnecttedEventHandler(object sender, ClientDisconnecttedEventArgs e);
        }
    }
}
