// Stand-in for Xbox Live's network sessions (Microsoft.Xna.Framework.Net), which MonoGame does not have:
// a local, in-process session of the signed-in gamers, where what a gamer sends reaches every local gamer
// of the session as bytes. There is no voice chat: IsTalking is false unless a test sets it.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
    }

    public enum NetworkSessionType
    {
        Local
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The bytes written since the last send, which empties the writer.
        /// </summary>
        internal byte[] Take()
        {
            var stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        internal void Fill(byte[] data)
        {
            var stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        public NetworkGamer(string gamertag, byte id)
            : base(gamertag)
        {
            Id = id;
        }

        public byte Id { get; private set; }

        public bool IsTalking { get; set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly NetworkSession _session;
        readonly Queue<KeyValuePair<NetworkGamer, byte[]>> _inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer gamer, byte id)
            : base(gamer.Gamertag, id)
        {
            _session = session;
        }

        public bool IsDataAvailable
        {
            get { lock (_inbox) return _inbox.Count > 0; }
        }

        /// <summary>
        /// Sends the writer's bytes to every local gamer of the session, this one included.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.Take();
            foreach (LocalNetworkGamer gamer in _session.LocalGamers)
            {
                lock (gamer._inbox)
                {
                    gamer._inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, bytes));
                }
            }
        }

        /// <summary>
        /// Puts the oldest packet into the reader and returns its length.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet;
            lock (_inbox)
            {
                packet = _inbox.Dequeue();
            }
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }
    }

    public class NetworkSession
    {
        public List<LocalNetworkGamer> LocalGamers { get; } = new List<LocalNetworkGamer>();

        public List<NetworkGamer> AllGamers
        {
            get { return LocalGamers.ConvertAll(g => (NetworkGamer)g); }
        }

        /// <summary>
        /// A session of the gamers signed in on this machine, up to maxLocalGamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            var session = new NetworkSession();
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                if (session.LocalGamers.Count < Math.Min(maxLocalGamers, maxGamers))
                {
                    session.LocalGamers.Add(new LocalNetworkGamer(session, gamer, (byte)session.LocalGamers.Count));
                }
            }
            return session;
        }
    }
}
