// Stand-in for Mirror (networking for Unity): a small working replacement for host mode, the only mode that the
// project starts. On the host a [Command] runs at once and a [ClientRpc] on the host's own instance: plain calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute { }

    public class CommandAttribute : Attribute { }

    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        // Verdadero solo en el objeto del jugador local, y ningún script de este proyecto lo es
        public bool isLocalPlayer { get; internal set; }
        public bool isOwned { get; internal set; }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static readonly List<GameObject> spawned = new();

        public static void Spawn(GameObject obj)
        {
            if (active)
                spawned.Add(obj);
            else
                Debug.LogWarning($"NetworkServer is not active: cannot spawn {obj.name}");
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public void StartHost() => NetworkServer.active = true;

        public void StopHost()
        {
            NetworkServer.active = false;
            NetworkServer.spawned.Clear();
        }
    }
}
