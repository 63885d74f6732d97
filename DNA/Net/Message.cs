using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;

namespace DNA.Net
{
    /// <summary>
    /// A network message: its type's id, then what SendData writes. Each type has one reused instance for
    /// sending and one for receiving.
    /// </summary>
    public abstract class Message
    {
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, Message> sendInstances = new Dictionary<Type, Message>();
        static readonly Dictionary<Type, Message> receiveInstances = new Dictionary<Type, Message>();

        /// <summary>
        /// Gives each message type its id, in the order of the types' full names, so every machine agrees.
        /// </summary>
        internal static void Register(IEnumerable<Type> messageTypes)
        {
            types.Clear();
            types.AddRange(messageTypes.OrderBy(t => t.FullName, StringComparer.Ordinal));
        }

        static Message Instance(Dictionary<Type, Message> instances, Type type)
        {
            lock (instances)
            {
                Message message;
                if (!instances.TryGetValue(type, out message))
                {
                    message = (Message)Activator.CreateInstance(type, true);
                    instances[type] = message;
                }
                return message;
            }
        }

        protected static T GetSendInstance<T>() where T : Message
        {
            return (T)Instance(sendInstances, typeof(T));
        }

        protected abstract SendDataOptions SendDataOptions { get; }

        protected abstract void SendData(PacketWriter writer);

        protected abstract void RecieveData(PacketReader reader);

        protected void DoSend(LocalNetworkGamer from)
        {
            var writer = new PacketWriter();
            writer.Write((byte)types.IndexOf(GetType()));
            SendData(writer);
            from.SendData(writer, SendDataOptions);
        }

        /// <summary>
        /// Reads a message's id and the rest of it into that type's receiving instance.
        /// </summary>
        public static Message GetMessage(PacketReader reader)
        {
            Message message = Instance(receiveInstances, types[reader.ReadByte()]);
            message.RecieveData(reader);
            return message;
        }
    }
}

namespace DNA.Reflection
{
    public static class CommonAssembly
    {
        /// <summary>
        /// Registers the Message types of the loaded assemblies that use DNA.
        /// </summary>
        public static void Initalize()
        {
            var dna = typeof(DNA.Net.Message).Assembly;
            DNA.Net.Message.Register(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == dna || a.GetReferencedAssemblies().Any(r => r.Name == dna.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(DNA.Net.Message)) && !t.IsAbstract));
        }
    }
}
