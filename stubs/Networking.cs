// Stand-in for Unity's old networking layer (UNet). Not UNet: connections only, nothing is replicated.
// A server listens on TCP; a client connects; the server spawns a non-local player for each other process
// that connects. Commands run where they are called; SyncVars are plain fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public struct NetworkInstanceId
    {
        public uint Value { get; }
        public NetworkInstanceId(uint value) => Value = value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        internal NetworkInstanceId netId;
        internal bool isLocalPlayer, hasAuthority;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => identity?.netId ?? default;
        /// <summary>
        /// This stub reports true for every behaviour while a server runs in this process, spawned
        /// or not; in UNet isServer belongs to each object.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => identity?.isLocalPlayer ?? false;
        public bool hasAuthority => identity?.hasAuthority ?? false;
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        internal static List<NetworkIdentity> spawned = new List<NetworkIdentity>();
        static uint nextId;

        public static void Spawn(GameObject obj) => Register(obj, active);

        public static void SpawnWithClientAuthority(GameObject obj, GameObject player) =>
            Register(obj, player.GetComponent<NetworkIdentity>().isLocalPlayer);

        internal static NetworkIdentity Register(GameObject obj, bool authority)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(++nextId);
            identity.hasAuthority = authority;
            spawned.Add(identity);
            return identity;
        }

        public static void Destroy(GameObject obj)
        {
            spawned.RemoveAll(i => i.gameObject == obj);
            Object.Destroy(obj);
        }
    }

    public static class ClientScene
    {
        /// <summary>
        /// This stub searches NetworkServer's spawned list, which here holds the objects of both
        /// server and client roles; UNet's client looks in its own table of objects.
        /// </summary>
        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            NetworkServer.spawned.FirstOrDefault(i => i && i.netId == netId)?.gameObject;
    }

    public class NetworkConnection { }

    public class NetworkClient
    {
        internal TcpClient tcp;
        internal Task connecting;
        public bool isConnected { get; internal set; }

        public void Disconnect()
        {
            tcp?.Close();
            isConnected = false;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        internal static NetworkManager singleton;
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        TcpListener listener;
        NetworkClient client;
        List<(TcpClient, GameObject)> remotes = new List<(TcpClient, GameObject)>();

        // Listens on networkPort and starts a fresh copy of each scene object that has a network identity.
        public bool StartServer()
        {
            singleton = this;
            TcpListener starting = TcpListener.Create(networkPort);
            starting.Start();
            listener = starting;
            NetworkServer.active = true;
            foreach (GameObject sceneObject in PlayerLoop.roots.Where(g => !g.activeSelf && g.GetComponent<NetworkIdentity>() != null).ToArray())
            {
                GameObject copy = Instantiate(sceneObject);
                copy.SetActive(true);
                NetworkServer.Spawn(copy);
            }
            // This stub always returns true, and a port already in use throws from Start; UNet's
            // StartServer returns false when it cannot listen.
            return true;
        }

        public NetworkClient StartHost()
        {
            StartServer();
            client = new NetworkClient { isConnected = true };
            OnClientConnect(new NetworkConnection());
            return client;
        }

        public NetworkClient StartClient()
        {
            singleton = this;
            TcpClient tcp = new TcpClient();
            client = new NetworkClient { tcp = tcp, connecting = tcp.ConnectAsync(networkAddress, networkPort) };
            return client;
        }

        /// <summary>
        /// In this stub all three stops run the same Shutdown, so StopClient also ends a server and
        /// StopServer also drops this process's client; in UNet each stops only its own side.
        /// </summary>
        public void StopHost() => Shutdown();
        public void StopServer() => Shutdown();
        public void StopClient() => Shutdown();

        internal void Shutdown()
        {
            listener?.Stop();
            listener = null;
            foreach ((TcpClient tcp, GameObject _) in remotes) tcp.Close();
            remotes.Clear();
            client?.Disconnect();
            client = null;
            NetworkServer.active = false;
            foreach (NetworkIdentity identity in NetworkServer.spawned.ToArray()) NetworkServer.Destroy(identity.gameObject);
        }

        // Spawns this process's own player.
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.Register(player, true).isLocalPlayer = true;
        }

        // Stops this process's client, as UNet's default does.
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

        static bool Closed(TcpClient tcp) => tcp.Client.Poll(0, SelectMode.SelectRead) && tcp.Client.Available == 0;

        // Called by the player loop each frame; never blocks.
        internal void Poll()
        {
            while (listener != null && listener.Pending())
            {
                GameObject player = Instantiate(playerPrefab);
                player.GetComponent<Rigidbody>().isKinematic = true;
                NetworkServer.Spawn(player);
                remotes.Add((listener.AcceptTcpClient(), player));
            }
            foreach ((TcpClient tcp, GameObject player) in remotes.Where(r => Closed(r.Item1)).ToArray())
            {
                tcp.Close();
                NetworkServer.Destroy(player);
                remotes.Remove((tcp, player));
            }
            if (client?.tcp == null) return;
            if (!client.isConnected && client.connecting.IsCompletedSuccessfully && client.tcp.Connected)
            {
                client.isConnected = true;
                OnClientConnect(new NetworkConnection());
            }
            else if (client.isConnected && Closed(client.tcp))
            {
                client.Disconnect();
                client = null;
                OnClientDisconnect(new NetworkConnection());
            }
        }
    }

    public class NetworkWriter
    {
        internal MemoryStream stream = new MemoryStream();
        BinaryWriter writer;
        public NetworkWriter() => writer = new BinaryWriter(stream);

        public void Write(bool value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        // Seven bits a byte, the high bit set while more follow.
        public void WritePackedUInt32(uint value)
        {
            for (; value >= 0x80; value >>= 7) writer.Write((byte)(value | 0x80));
            writer.Write((byte)value);
        }
    }

    public class NetworkReader
    {
        BinaryReader reader;
        internal NetworkReader(NetworkWriter writer) => reader = new BinaryReader(new MemoryStream(writer.stream.ToArray()));

        public bool ReadBoolean() => reader.ReadBoolean();
        public float ReadSingle() => reader.ReadSingle();
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
        }
    }

    // Each added item is written and read back, as a client would receive it; Callback follows each change.
    public abstract class SyncListStruct<T> : IEnumerable<T> where T : struct
    {
        public enum Operation { OP_ADD, OP_REMOVEAT }
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public SyncListChanged Callback;
        List<T> items = new List<T>();

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        public T this[int index] => items[index];
        public int IndexOf(T item) => items.IndexOf(item);

        public void Add(T item)
        {
            NetworkWriter writer = new NetworkWriter();
            SerializeItem(writer, item);
            items.Add(DeserializeItem(new NetworkReader(writer)));
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
