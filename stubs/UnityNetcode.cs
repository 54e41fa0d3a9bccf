// Stand-in for Unity Netcode (Unity.Netcode), not Netcode itself: one machine that is host, where a spawn
// only marks the object spawned and an RPC called on the host simply runs there.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsServer => IsHost;
        public bool IsListening => IsHost;

        public bool StartHost()
        {
            Singleton = this;
            return IsHost = true;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;
    }

    public enum SendTo { ClientsAndHost, Server }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }
    }
}
