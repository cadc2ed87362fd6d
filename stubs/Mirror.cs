// Plain stand-in for Mirror (with its FizzySteamworks transport), written for this project so that the
// game's scripts build and run outside Unity. It is not Mirror: it is a host in one process. There is
// no weaver, so a [Command] runs on the server and a [ClientRpc] on the one client as plain method
// calls; StartHost loads the online scene, gives its objects their netIds, then connects the local
// client, whose messages reach the handlers the server registered. Other people's clients run
// elsewhere: a RemoteClient connects to the server through the transport and sends messages.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SceneAttribute : PropertyAttribute
    {
    }

    public enum SyncDirection
    {
        ServerToClient,
        ClientToServer
    }

    public interface NetworkMessage
    {
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        /// <summary>Runtime state, not serialized: a copy of a spawned object is not spawned yet.</summary>
        [field: NonSerialized]
        public uint netId { get; internal set; }
        [field: NonSerialized]
        public bool isLocalPlayer { get; internal set; }
        public bool isServer => netId != 0 && NetworkServer.active;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public SyncDirection syncDirection;

        NetworkIdentity Identity => GetComponentInParent<NetworkIdentity>();

        public uint netId => Identity != null ? Identity.netId : 0;
        public bool isServer => Identity != null && Identity.isServer;
        public bool isLocalPlayer => Identity != null && Identity.isLocalPlayer;
    }

    public class NetworkTransformBase : NetworkBehaviour
    {
    }

    public class NetworkTransformReliable : NetworkTransformBase
    {
    }

    public class NetworkRigidbodyReliable : NetworkTransformReliable
    {
    }

    public abstract class NetworkConnection
    {
        public NetworkIdentity identity { get; internal set; }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
    }

    public static class NetworkServer
    {
        static uint s_NextNetId = 1;
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers =
            new Dictionary<Type, Action<NetworkConnectionToClient, object>>();

        public static bool active { get; internal set; }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);
        }

        internal static void Handle<T>(NetworkConnectionToClient conn, T message)
        {
            if (handlers.TryGetValue(typeof(T), out Action<NetworkConnectionToClient, object> handler))
            {
                handler(conn, message);
            }
            else
            {
                Debug.LogWarning("Unknown message id: " + typeof(T).Name);
            }
        }

        /// <summary>Gives every NetworkIdentity under obj a netId, as the server does on spawn.</summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj.name + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj.name);
                return;
            }
            if (identity.netId == 0)
            {
                identity.netId = s_NextNetId++;
            }
        }

        internal static void SpawnSceneObjects()
        {
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
                if (identity != null && identity.netId == 0)
                {
                    identity.netId = s_NextNetId++;
                }
            }
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            Spawn(player);
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null || identity.netId == 0)
            {
                return false;
            }
            identity.isLocalPlayer = ReferenceEquals(conn, NetworkClient.connection);
            conn.identity = identity;
            return true;
        }

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

        public static void Shutdown()
        {
            active = false;
            handlers.Clear();
        }
    }

    public static class NetworkClient
    {
        /// <summary>The host's own client connection; null while the client is not connected.</summary>
        internal static NetworkConnectionToClient connection;

        public static bool active => connection != null;

        public static void Shutdown() => connection = null;

        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            if (connection == null)
            {
                Debug.LogError("NetworkClient.Send: not connected!");
                return;
            }
            NetworkServer.Handle(connection, message);
        }
    }

    /// <summary>
    /// Another person's client, whose game does not run here (not a Mirror type: the stand-in's way in
    /// for others, as SteamStandIn is Steam's). It connects through the transport to the server in this
    /// process, which accepts it; its messages reach the handlers the server registered.
    /// </summary>
    public sealed class RemoteClient
    {
        readonly NetworkConnectionToClient connection = new NetworkConnectionToClient();

        /// <summary>The connected client, or null when the transport reaches no server at address.</summary>
        public static RemoteClient Connect(string address) =>
            Transport.active != null && Transport.active.Reaches(address) ? new RemoteClient() : null;

        public void Send<T>(T message) where T : struct, NetworkMessage => NetworkServer.Handle(connection, message);
    }

    public abstract class Transport : MonoBehaviour
    {
        internal static Transport active;

        void Awake()
        {
            // A copy arriving with a reloaded scene, whose manager destroys itself, leaves the first one.
            if (active == null)
            {
                active = this;
            }
        }

        /// <summary>Whether a server runs at address, reachable by a client here or elsewhere.</summary>
        internal abstract bool Reaches(string address);

        /// <summary>Connects to the server at address, calling onConnected, or reports why it can't.</summary>
        internal abstract void ClientConnect(string address, Action onConnected);

        internal abstract void ClientDisconnect();
    }

    public class NetworkManager : MonoBehaviour
    {
        public int maxConnections = 100;
        public string networkAddress = "localhost";
        [Scene] public string onlineScene = "";

        public virtual void Awake()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnClientConnect()
        {
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
            if (string.IsNullOrEmpty(onlineScene))
            {
                ConnectHostClient();
                return;
            }
            SceneManager.sceneLoaded += OnHostSceneLoaded;
            SceneManager.LoadScene(onlineScene);
        }

        void OnHostSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= OnHostSceneLoaded;
            if (NetworkServer.active)
            {
                ConnectHostClient();
            }
        }

        void ConnectHostClient()
        {
            NetworkServer.SpawnSceneObjects();
            NetworkClient.connection = new NetworkConnectionToClient();
            OnClientConnect();
        }

        public void StartClient()
        {
            if (Transport.active == null)
            {
                Debug.LogError("No Transport on Network Manager...add a transport and assign it.");
                return;
            }
            Transport.active.ClientConnect(networkAddress, () =>
            {
                NetworkClient.connection = new NetworkConnectionToClient();
                OnClientConnect();
            });
        }

        public void StopHost()
        {
            StopClient();
            SceneManager.sceneLoaded -= OnHostSceneLoaded;
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            NetworkClient.connection = null;
            Transport.active?.ClientDisconnect();
        }
    }
}

namespace Mirror.FizzySteam
{
    /// <summary>The Steam transport: the only server it can reach here is a host running in this
    /// process under the local Steam user's id; any other address fails after the timeout, reported
    /// as the transport reports a cancelled attempt.</summary>
    public class FizzySteamworks : Transport
    {
        public float timeout = 25f;
        bool connecting;

        internal override bool Reaches(string address) => NetworkServer.active && address == Steamworks.SteamUser.GetSteamID().ToString();

        internal override void ClientConnect(string address, Action onConnected)
        {
            if (Reaches(address))
            {
                onConnected();
                return;
            }
            connecting = true;
            CancelInvoke(nameof(ConnectionFailed));
            Invoke(nameof(ConnectionFailed), timeout);
        }

        void ConnectionFailed()
        {
            if (connecting)
            {
                connecting = false;
                Debug.LogError("The connection attempt was cancelled.");
            }
        }

        internal override void ClientDisconnect()
        {
            connecting = false;
            CancelInvoke(nameof(ConnectionFailed));
        }
    }
}
