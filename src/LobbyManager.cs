/*
 * Persistent singleton over Unity's authentication, lobby and relay services. Authenticate must
 * succeed first, as lobby calls use the signed-in player ID. CreateLobby stores a relay join code
 * in lobby data and starts a host heartbeat; JoinLobby reads that code to join the relay.
 * _joinedLobby tracks the current lobby for delete, leave and quit cleanup, and RefreshLobbyList
 * reports query results through OnLobbyListChanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Unity.Services.Authentication;
using Unity.Services.Core;
using System;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager Instance { get; private set; }

    public event EventHandler<LobbyListData> OnLobbyListChanged;

    public struct LobbyListData 
    {
        public List<Lobby> LobbyList;
    }

    private void Awake()
    {
        // Singleton: a second copy removes its whole GameObject, so only the first is kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        DontDestroyOnLoad(this);
    }

    public const int MAX_PLAYERS = 4;

    /// <summary>
    /// One enumerator is created in Start and reused, so StopCoroutine in DeleteLobby stops the
    /// same instance CreateLobby started.
    /// </summary>
    private IEnumerator _lobbyHeartBeatCoroutine;
    private Lobby _joinedLobby;

    const string JOIN_KEY = "JoinKey";
    const string PLAYER_NAME = "PlayerName";

    private string _playerName;

    void Start()
    {
        _lobbyHeartBeatCoroutine = HeartBeatLobbyCoroutine(15.0F);
    }

    public async void Authenticate(string playerName)
    {
        _playerName = playerName;
        try
        {
            InitializationOptions options = new InitializationOptions();
            // Using the player name as the services profile gives each name its own anonymous
            // identity on the same device.
            options.SetProfile(playerName);

            await UnityServices.InitializeAsync(options);

            AuthenticationService.Instance.SignedIn += () =>
            {
                Debug.Log($"Signed in {AuthenticationService.Instance.PlayerId}");
            };

            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
        catch(Exception e)
        {
            Debug.Log(e);
        }
    }


    public async void CreateLobby(string lobbyName)
    {
        string joinCode = await RelayManager.Instance.CreateRelay();

        // The relay join code is stored with Member visibility, so only players who have joined
        // the lobby can read it.
        CreateLobbyOptions options = new CreateLobbyOptions
        {
            Player = PlayerData(),
            IsPrivate = false,
            Data = new Dictionary<string, DataObject> {
                { JOIN_KEY , new DataObject(DataObject.VisibilityOptions.Member, value:joinCode) }
            } 
        };
        var lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, MAX_PLAYERS, options);
        Debug.Log($"Created Lobby {lobby.Name} by player: {lobby.Players[0].Data[PLAYER_NAME].Value}");
        _joinedLobby = lobby;
        StartCoroutine(_lobbyHeartBeatCoroutine);
        RefreshLobbyList();
    }

    public async void JoinLobby(Lobby lobby)
    {
        Player player = PlayerData();

        var joinedLobby = await LobbyService.Instance.JoinLobbyByIdAsync(lobby.Id, new JoinLobbyByIdOptions { Player = player });
        _joinedLobby = joinedLobby;

        // The join code can be read here because the lobby returned after joining includes
        // member-visible data.
        RelayManager.Instance.JoinRelay(_joinedLobby.Data[JOIN_KEY].Value);

    }

    public async void RefreshLobbyList()
    {
        try
        {
            // Asks for at most 6 lobbies that still have a free slot (AvailableSlots > 0), newest
            // first since the Created order is not ascending.
            var lobbies = await Lobbies.Instance.QueryLobbiesAsync(new QueryLobbiesOptions
            {
                Count = 6,
                Filters = new List<QueryFilter>
                {
                    new QueryFilter(QueryFilter.FieldOptions.AvailableSlots, "0", QueryFilter.OpOptions.GT)
                },
                Order = new List<QueryOrder>
                {
                    new QueryOrder(false, QueryOrder.FieldOptions.Created)
                }
            });

            // Listeners hear only about successful queries; on a service error nothing is raised.
            OnLobbyListChanged?.Invoke(this, new LobbyListData
            {
                LobbyList = lobbies.Results
            });
        }
        catch(LobbyServiceException exp)
        {
            Debug.Log(exp);
        }
    }

    public async void DeleteLobby()
    {
        if (_joinedLobby is null) return;
        try
        {
            // The heartbeat is stopped first; if the delete then throws, _joinedLobby stays set.
            StopCoroutine(_lobbyHeartBeatCoroutine);
            await LobbyService.Instance.DeleteLobbyAsync(_joinedLobby.Id);
            _joinedLobby = null;

            RefreshLobbyList();
        }
        catch(LobbyServiceException exp)
        {
            Debug.Log(exp);
        }
    }
    public async void LeaveLobby()
    {
        if (_joinedLobby is null) return;
        try
        {
            await LobbyService.Instance.RemovePlayerAsync(_joinedLobby.Id, AuthenticationService.Instance.PlayerId);
            _joinedLobby = null;
        }
        catch (LobbyServiceException exp)
        {
            Debug.Log(exp);
        }
    }

    private IEnumerator HeartBeatLobbyCoroutine(float waitTimeInSeconds)
    {
        // This check runs on the first step after StartCoroutine, so the lobby must already be
        // assigned, as CreateLobby does.
        if (_joinedLobby is null) yield break;
        if (IsLobbyHost())
        {
            // Real-time wait: pings go out every 15 seconds (the value passed in Start) regardless
            // of timeScale, until the coroutine is stopped.
            var delay = new WaitForSecondsRealtime(waitTimeInSeconds);

            while (true)
            {
                LobbyService.Instance.SendHeartbeatPingAsync(_joinedLobby.Id);
                yield return delay;
            }
        }
    }

    private bool IsLobbyHost()
    {
        // Host means the lobby's HostId equals the signed-in player ID; false when not in a lobby.
        return (_joinedLobby is not null) && (_joinedLobby.HostId == AuthenticationService.Instance.PlayerId);
    }

    private Player PlayerData()
    {
        // The name is attached with Member visibility, which is what CreateLobby's log reads back
        // from Players[0].
        return new Player(AuthenticationService.Instance.PlayerId, data: new Dictionary<string, PlayerDataObject>
            {
                {
                    PLAYER_NAME, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, _playerName)
                }
            });
    }


    private void OnApplicationQuit()
    {
        // The delete request is sent but not awaited.
        if(_joinedLobby is not null)
            LobbyService.Instance.DeleteLobbyAsync(_joinedLobby.Id);
    }

}
