/*
 * Looks up a protocol class by name in this assembly and instantiates it for a communication
 * channel. Returns null when either step fails.
 */
using BradeZo.Modules;
using BradeZo.Modules.Commu;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BradeZo.Model.Commu.Protocol
{
    public static class ProtocolHelper
    {
        /// <summary>
        /// Matches the simple class name among the public classes in BradeZo.Model.Commu.Protocol,
        /// skipping Feature and ProtocolHelper. Returns null when nothing matches.
        /// </summary>
        public static Type GetProtocolType(string name)
        {
            var types = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Model.Commu.Protocol").ToList();
            foreach (var t in types)
            {
                if (t.Name == "Feature")
                    continue;
                if (t.Name == "ProtocolHelper")
                    continue;
                if (name == t.Name)
                    return t;
            }

            return null;
        }

        public static IProtocol CreateLocalProtocol(this Type type, ICommuMedia commu)
        {
            if (type == null)
                return null;
            IProtocol protocol = null;
            try
            {
                // The type needs a public constructor that takes the channel as its only argument.
                // A type that builds but does not implement IProtocol gives null through the as
                // cast.
                var temp = Activator.CreateInstance(type, commu);
                protocol = temp as IProtocol;
            }
            catch (Exception e)
            {
                // Failures are shown to the user in a message box and reported as null rather than
                // thrown.
                MessageBox.Show("创建协议对象失败" + e.Message);
                return null;
            }

            return protocol;
        }
    }
}
