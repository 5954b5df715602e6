/*
 * Keeps one read delegate and one write delegate per type. Responses decode each value by its
 * expected type, and senders encode by the value's runtime type. The static constructor covers
 * bool, int, float and string; Register adds a type or replaces its pair.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;

namespace Norrorel.NetMessage
{
    /// <summary>
    /// Reads and writes a value with the reader and writer kept for its type.
    /// </summary>
    public static class NetSerializers
    {
        private static Dictionary<Type, OnReadMsg> readers = new Dictionary<Type, OnReadMsg>();
        private static Dictionary<Type, OnWriteMsg> writers = new Dictionary<Type, OnWriteMsg>();

        static NetSerializers()
        {
            Register(typeof(bool), msg => msg.ReadBoolean(), (obj, msg) => msg.Write((bool)obj));
            Register(typeof(int), msg => msg.ReadInt32(), (obj, msg) => msg.Write((int)obj));
            Register(typeof(float), msg => msg.ReadFloat(), (obj, msg) => msg.Write((float)obj));
            Register(typeof(string), msg => msg.ReadString(), (obj, msg) => msg.Write((string)obj));
        }

        public static void Register(Type type, OnReadMsg reader, OnWriteMsg writer)
        {
            readers[type] = reader;
            writers[type] = writer;
        }

        public static object Deserialize(NetIncomingMessage msg, Type type)
        {
            // A type that was never registered throws KeyNotFoundException from the dictionary.
            return readers[type](msg);
        }

        public static void Serialize(object obj, NetOutgoingMessage msg)
        {
            // Keyed on the exact runtime type, so a boxed int finds the int writer but a subclass
            // does not match its base's entry.
            writers[obj.GetType()](obj, msg);
        }
    }
}
