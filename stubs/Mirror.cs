// Stand-in for the Mirror networking library in host mode, in one process: this process is the server and the
// host's own client; any other connection is a remote client with nothing behind it. There is no weaver, so a
// Command or ClientRpc call runs at once here, as host mode does with the host's own calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    public class NetworkConnectionToClient
    {
        /// <summary>The connection's player.</summary>
        public NetworkIdentity identity { get; internal set; }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        /// <summary>The owner.</summary>
        public NetworkConnectionToClient connectionToClient { get; private set; }

        public void AssignClientAuthority(NetworkConnectionToClient conn) => connectionToClient = conn;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity => GetComponentInParent<NetworkIdentity>();

        public bool isServer => NetworkServer.active;
        public bool isOwned => identity?.connectionToClient is { } owner && owner == NetworkServer.localConnection;
        public bool isLocalPlayer => identity is { } id && NetworkServer.localConnection?.identity == id;

        public virtual void OnStartClient() { }
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static NetworkConnectionToClient localConnection { get; private set; }
        internal static double startTime;

        // The last value of each SyncVar of each spawned object, as the host's client has seen it.
        private static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> seen = new();

        /// <summary>Starts the host: the server and its own client, with the local connection.</summary>
        public static void StartHost()
        {
            active = true;
            localConnection = new NetworkConnectionToClient();
            startTime = Time.time;
        }

        internal static void Reset()
        {
            active = false;
            localConnection = null;
            seen.Clear();
            NetworkManager.startPositions.Clear();
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (ownerConnection != null)
                obj.GetComponent<NetworkIdentity>().AssignClientAuthority(ownerConnection);
            foreach (var behaviour in obj.GetComponentsInChildren<NetworkBehaviour>())
            {
                behaviour.OnStartClient();
                foreach (var field in SyncVars(behaviour))
                    seen[(behaviour, field)] = field.GetValue(behaviour);
            }
        }

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (conn.identity != null)
                return false;
            conn.identity = player.GetComponent<NetworkIdentity>();
            Spawn(player, conn);
            return true;
        }

        // After each frame the host's client takes the server's update: each object's changed SyncVars arrive in the
        // order they are declared, and a hooked one calls its hook with (old, new) before the later ones arrive.
        internal static void Sync()
        {
            foreach (var behaviour in seen.Keys.Select(key => key.Item1).Distinct().ToList())
            {
                var fields = SyncVars(behaviour).ToList();
                if (!behaviour)
                {
                    fields.ForEach(field => seen.Remove((behaviour, field)));
                    continue;
                }
                var values = fields.ToDictionary(field => field, field => field.GetValue(behaviour));
                var changed = fields.Where(field => !Equals(values[field], seen[(behaviour, field)])).ToList();
                changed.ForEach(field => field.SetValue(behaviour, seen[(behaviour, field)]));
                foreach (var field in changed)
                {
                    var old = seen[(behaviour, field)];
                    // A value that an earlier hook set on the server stands.
                    var value = Equals(field.GetValue(behaviour), old) ? values[field] : field.GetValue(behaviour);
                    field.SetValue(behaviour, seen[(behaviour, field)] = value);
                    if (field.GetCustomAttribute<SyncVarAttribute>().hook is string hook)
                        behaviour.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            .Invoke(behaviour, new[] { old, value });
                }
            }
        }

        private static IEnumerable<FieldInfo> SyncVars(NetworkBehaviour behaviour) =>
            behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<SyncVarAttribute>() != null);
    }

    public static class NetworkTime
    {
        /// <summary>Seconds since the host started.</summary>
        public static double localTime => Time.time - NetworkServer.startTime;
    }

    public class NetworkManager
    {
        public static List<Transform> startPositions = new();
    }

    public interface Capture
    {
        double timestamp { get; set; }
        void DrawGizmo();
    }

    public class LagCompensationSettings
    {
        public float captureInterval = 0.1f;
    }

    public static class LagCompensation
    {
        public static void Insert<T>(Queue<KeyValuePair<double, T>> history, int historyLimit, double timestamp, T capture) where T : Capture
        {
            history.Enqueue(new KeyValuePair<double, T>(timestamp, capture));
            while (history.Count > historyLimit)
                history.Dequeue();
        }
    }
}
