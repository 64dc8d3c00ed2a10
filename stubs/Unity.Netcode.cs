// Stand-in for Netcode for GameObjects (Unity.Netcode), not that package: no transport, so each
// instance is on its own and an RPC runs its body at once where it is called. The host is client 0,
// a client is client 1.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode;

public class ServerRpcAttribute : Attribute
{
    public bool RequireOwnership { get; set; } = true;
}

public class ClientRpcAttribute : Attribute { }

public struct ServerRpcReceiveParams
{
    // An RPC runs where it is called, so the sender is this instance's own client.
    public ulong SenderClientId => NetworkManager.Singleton.LocalClientId;
}

public struct ServerRpcParams
{
    public ServerRpcReceiveParams Receive;
}

public enum SceneEventProgressStatus { Started, ServerOnlyAction }

/// <summary>
/// This stub is a plain holder with no OnValueChanged event and no check on who writes, while in
/// Netcode only the server may write by default.
/// </summary>
public class NetworkVariable<T>
{
    public NetworkVariable(T value = default) => Value = value;
    public T Value { get; set; }
}

public class NetworkConfig
{
    public GameObject PlayerPrefab;
}

public class NetworkSceneManager
{
    readonly NetworkManager _networkManager;

    internal NetworkSceneManager(NetworkManager networkManager) => _networkManager = networkManager;

    public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
    {
        if (!_networkManager.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
        return SceneEventProgressStatus.Started;
    }
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }

    public NetworkConfig NetworkConfig = new NetworkConfig();
    readonly List<NetworkBehaviour> _spawned = new List<NetworkBehaviour>();
    GameObject _player;

    public bool IsServer { get; private set; }
    public bool IsClient { get; private set; }
    public bool IsHost => IsServer && IsClient;
    public bool IsListening { get; private set; }
    public ulong LocalClientId { get; private set; }
    public NetworkSceneManager SceneManager { get; private set; }

    public event Action<ulong> OnClientDisconnectCallback;

    void Awake()
    {
        Singleton = this;
        DontDestroyOnLoad(gameObject);
        SceneManager = new NetworkSceneManager(this);
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (IsListening) Spawn();
        };
    }

    public bool StartHost() => Listen(true, 0);

    public bool StartClient() => Listen(false, 1);

    bool Listen(bool isServer, ulong clientId)
    {
        IsServer = isServer;
        IsClient = IsListening = true;
        LocalClientId = clientId;
        // Each side makes its own player at once here; in Netcode the server spawns the prefab for
        // every connecting client.
        _player = Instantiate(NetworkConfig.PlayerPrefab);
        DontDestroyOnLoad(_player);
        foreach (NetworkBehaviour behaviour in _player.GetComponents<NetworkBehaviour>()) behaviour.OwnerClientId = clientId;
        Spawn();
        return true;
    }

    void Spawn()
    {
        foreach (NetworkBehaviour behaviour in Engine.World.SelectMany(g => g.GetComponents<NetworkBehaviour>()).Except(_spawned).ToArray())
        {
            _spawned.Add(behaviour);
            Engine.Send(behaviour, nameof(NetworkBehaviour.OnNetworkSpawn));
        }
    }

    public void Shutdown()
    {
        IsServer = IsClient = IsListening = false;
        _spawned.Clear();
        Destroy(_player);
    }

    /// <summary>
    /// Any side may call this here; in Netcode a client calling it gets an exception, since only
    /// the server may disconnect clients.
    /// </summary>
    public void DisconnectClient(ulong clientId)
    {
        OnClientDisconnectCallback?.Invoke(clientId);
        if (clientId == LocalClientId) Shutdown();
    }
}

public abstract class NetworkBehaviour : MonoBehaviour
{
    internal ulong OwnerClientId;

    public NetworkManager NetworkManager => NetworkManager.Singleton;
    public bool IsServer => NetworkManager && NetworkManager.IsServer;
    public bool IsClient => NetworkManager && NetworkManager.IsClient;
    public bool IsHost => NetworkManager && NetworkManager.IsHost;
    public bool IsOwner => NetworkManager && NetworkManager.IsListening && OwnerClientId == NetworkManager.LocalClientId;

    public virtual void OnNetworkSpawn() { }
}
