using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays through the start's commands and scenes, on a services store of its own.
public class GameTests : IDisposable
{
    /// <summary>
    /// Console output is redirected here in the constructor, and the stub's Debug methods write to
    /// Console, so logged messages and exceptions can be asserted on.
    /// </summary>
    readonly StringWriter _log = new StringWriter();
    /// <summary>
    /// A fresh random path per test, exported as SERVICES_STORE before the scene starts and deleted
    /// in Dispose, keeps each test on a services store of its own.
    /// </summary>
    readonly string _store = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

    public GameTests()
    {
        Environment.SetEnvironmentVariable("SERVICES_STORE", _store);
        Console.SetOut(_log);
        Scenes.Register();
        // Start marks whatever an earlier test left in the world as destroyed and clears it before
        // loading the scene, because the engine state is static.
        Engine.Start("NameScene");
    }

    public void Dispose() => File.Delete(_store);

    static void Run(params string[] commands)
    {
        foreach (string command in commands) Program.Run(command);
    }

    static GameObject Find(string name) => GameObject.Find(name);
    static string ActiveScene => SceneManager.GetActiveScene().name;
    static NetworkManager Network => NetworkManager.Singleton;
    /// <summary>
    /// GameObject.Find matches only active objects, so these helpers throw a NullReferenceException
    /// when the player is absent or inactive rather than returning a value.
    /// </summary>
    static Vector3 PlayerPosition => Find("Player(Clone)").transform.position;
    static string ActionMap => Find("Player(Clone)").GetComponent<PlayerInput>().currentActionMap.name;

    /// <summary>
    /// Count 100 is far above the at most eight lobbies any test makes, so every stored lobby is
    /// returned.
    /// </summary>
    static List<Lobby> StoredLobbies() => LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions { Count = 100 }).Result.Results;

    /// <summary>
    /// The default five-letter name is accepted; ShortNameStays shows a three-letter one is not.
    /// </summary>
    static void SignIn(string name = "Alice") => Run("type PlayerNameInputField " + name, "click ContinueButton");

    static void Host()
    {
        SignIn();
        Run("click CreateLobbyButton", "type LobbyNameInputField Nebula", "click EnterLobbyButton");
    }

    static void Play()
    {
        Host();
        Run("scene GameScene");
    }

    static void JoinListedLobby()
    {
        SignIn();
        Run("click LobbyListButton", "click RefreshButton", "click LobbyItem(Clone)");
    }

    // Waits for the task manager to trigger the station; then the player walks in and interacts.
    static void Enter(string area)
    {
        // At most 300 one-second steps are run; the test then fails at the trigger if the station
        // area never became active.
        for (int i = 0; i < 300 && !Find(area); i++) Run("wait 1");
        Run("trigger Player(Clone) " + area, "input Interact");
    }

    // Another player's lobby, made through the services as that player's game would make it.
    static Lobby OtherLobby(string name, int maxPlayers, string joinCode = null)
    {
        UnityServices.InitializeAsync(new InitializationOptions().SetProfile("Other")).Wait();
        AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        // Without an explicit code a real relay allocation is made and its join code stored;
        // passing one, as the bad-code test does, stores it unchecked.
        joinCode ??= RelayService.Instance.GetJoinCodeAsync(RelayService.Instance.CreateAllocationAsync(3).Result.AllocationId).Result;
        return LobbyService.Instance.CreateLobbyAsync(name, maxPlayers, new CreateLobbyOptions
        {
            Player = new Player(AuthenticationService.Instance.PlayerId),
            Data = new Dictionary<string, DataObject> { { "JoinKey", new DataObject(DataObject.VisibilityOptions.Member, joinCode) } }
        }).Result;
    }

    [Fact]
    public void ShortNameStaysAndGoodNameSignsInToTheMenu()
    {
        SignIn("Bob");
        Assert.Equal("NameScene", ActiveScene);
        SignIn("Alice");
        Assert.Equal("MenuScene", ActiveScene);
        Assert.Contains("Signed in " + AuthenticationService.Instance.PlayerId, _log.ToString());
    }

    [Fact]
    public void ShortLobbyNameCreatesNothingAndGoodNameHostsTheLobby()
    {
        SignIn();
        Run("click CreateLobbyButton", "type LobbyNameInputField Neb", "click EnterLobbyButton");
        Assert.Empty(StoredLobbies());
        Run("type LobbyNameInputField Nebula", "click EnterLobbyButton");
        Lobby lobby = Assert.Single(StoredLobbies());
        Assert.Equal("Nebula", lobby.Name);
        RelayService.Instance.JoinAllocationAsync(lobby.Data["JoinKey"].Value).Wait();
        Assert.True(Network.IsHost);
        Assert.Equal("LobbyScene", ActiveScene);
        Assert.NotNull(lobby.LastHeartbeat);
    }

    [Fact]
    public void RefreshListsTheNewestSixLobbiesWithAFreeSlot()
    {
        // Seven open lobbies of four plus one lobby of one that its creator already fills: the
        // expected list is Range(2, 6) reversed, Lobby7 down to Lobby2, each "1/4", so the oldest
        // open lobby and the full one are left out. Each row's text is its children's texts joined
        // by a space.
        for (int i = 1; i <= 7; i++) OtherLobby("Lobby" + i, 4);
        OtherLobby("Full", 1);
        SignIn();
        Run("click LobbyListButton", "click RefreshButton");
        Assert.Equal(Enumerable.Range(2, 6).Reverse().Select(i => $"Lobby{i} 1/4"), Find("LobbyItemContainer").transform.Cast<Transform>()
            .Where(item => item.gameObject.activeSelf).Select(item => string.Join(" ", item.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text))));
    }

    [Fact]
    public void JoiningAddsThePlayerAndStartsTheClientButAFullLobbyIsRefused()
    {
        Lobby open = OtherLobby("Open", 4);
        Lobby full = OtherLobby("Full", 2);
        SignIn();
        Run("click LobbyListButton", "click RefreshButton");
        // A third player fills Full after the list was shown, so the stale row is clicked and the
        // join must fail on the service side.
        LobbyService.Instance.JoinLobbyByIdAsync(full.Id, new JoinLobbyByIdOptions { Player = new Player("Third") }).Wait();
        Run("click LobbyItem(Clone)");
        Assert.Contains("LobbyServiceException: Lobby Full is full", _log.ToString());
        Assert.False(Network.IsClient);
        Run("click RefreshButton", "click LobbyItem(Clone)");
        // The creator plus Alice make two players in Open.
        Assert.Equal(2, StoredLobbies().Single(lobby => lobby.Id == open.Id).Players.Count);
        Assert.True(Network.IsClient && !Network.IsServer);
    }

    [Fact]
    public void ClientEscapeInLobbySceneLeavesTheLobbyForTheMenu()
    {
        OtherLobby("Open", 4);
        JoinListedLobby();
        Run("scene LobbyScene", "key Escape");
        Assert.Equal("MenuScene", ActiveScene);
        Assert.Single(Assert.Single(StoredLobbies()).Players);
        Assert.False(Network.IsListening);
    }

    [Fact]
    public void HostEscapeInLobbySceneShutsDownAndDeletesTheLobby()
    {
        Host();
        Run("key Escape");
        Assert.Equal("MenuScene", ActiveScene);
        Assert.False(Network.IsListening);
        Assert.Empty(StoredLobbies());
    }

    [Fact]
    public void PauseMenuReturnsToTheLobbyOrTheMenu()
    {
        Play();
        Run("key Escape");
        Assert.NotNull(Find("Canvas"));
        Run("click LobbyButton");
        Assert.Equal("LobbyScene", ActiveScene);
        Run("scene GameScene", "key Escape", "click MainMenuButton");
        Assert.Equal("MenuScene", ActiveScene);
        Assert.Empty(StoredLobbies());
    }

    [Fact]
    public void LookHoldsPitchAtFortyFiveAndYawTurnsThePlayer()
    {
        Host();
        Run("input Look 30 100");
        // A pitch input of 100 stops at 45 degrees up, read back as 315 because eulerAngles wraps
        // -45 into 0 to 360; the yaw input of 30 turns the player body instead.
        Assert.Equal(315, Find("Camera").transform.localRotation.eulerAngles.x, 3);
        Assert.Equal(30, Find("Player(Clone)").transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void WalkingCarriesThePlayerAlongItsYawAtItsSpeed()
    {
        Host();
        Run("input Look 90 0", "input Move 0 1");
        Vector3 start = PlayerPosition;
        Run("wait 1");
        // Facing 90 degrees puts forward along +X, and one second of forward input moves five
        // units, a speed of 5 per second; Vector3 == compares within 1e-5.
        Assert.Equal(start + new Vector3(5, 0, 0), PlayerPosition);
    }

    [Fact]
    public void AfterTheCooldownTheTaskManagerTriggersAStation()
    {
        Play();
        string[] areas = { "PilotArea", "TurretArea", "AmmoArea" };
        // Nothing is active after 4 seconds, and one of the three stations is after 7, so the
        // first trigger falls between those times.
        Run("wait 4");
        Assert.All(areas, area => Assert.Null(Find(area)));
        Run("wait 3");
        Assert.Contains(areas, area => Find(area) != null);
    }

    [Fact]
    public void WorkingATaskThroughThePlayer()
    {
        Play();
        Enter("PilotArea");
        var task = Find("PilotStation").GetComponent<PilotStation>();
        Assert.Null(Find("PilotArea"));
        Assert.Equal("Ship", ActionMap);
        Assert.True(Find("Player(Clone)").GetComponent<Animator>().GetBool("TaskTrigger"));
        Run("input Cancel");
        Assert.NotNull(Find("PilotArea"));
        Assert.Null(task.OnClientTaskStarted);
        // The first Interact after re-entering starts the task again and the second ends it,
        // giving control back to the Player map.
        Run("trigger Player(Clone) PilotArea", "input Interact", "input Interact");
        Assert.False(task.IsTaskActive);
        Assert.Equal("Player", ActionMap);
    }

    [Fact]
    public void ThrustSpeedsUpTheShip()
    {
        Play();
        Enter("PilotArea");
        Run("input Move 0 0 1", "wait 1");
        Vector3 velocity = Find("Ship").GetComponent<Rigidbody>().velocity;
        Assert.True(velocity.z > 0 && velocity.x == 0 && velocity.y == 0);
    }

    [Fact]
    public void TurretAimsSwitchesAmmoAndFires()
    {
        Play();
        Enter("TurretArea");
        Assert.Equal(Find("ShootingCamera").transform.position, PlayerPosition);
        Run("input Look 10 20");
        Assert.Equal(10, Find("TurretRotation").transform.localRotation.eulerAngles.z, 3);
        // The vertical input of 20 tilts both barrels by -20 degrees, read back as 340.
        Assert.All(new[] { "LeftBarrel", "RightBarrel" }, barrel => Assert.Equal(340, Find(barrel).transform.localRotation.eulerAngles.x, 3));
        Run("input Shoot 1");
        Assert.NotNull(Find("MultipleShot"));
        Assert.Null(Find("SingleShot"));
        Run("input Shoot 0", "input SwitchAmmo", "input Shoot 1");
        Assert.NotNull(Find("SingleShot"));
        Assert.Null(Find("MultipleShot"));
        Run("input Shoot 0");
        Assert.Null(Find("SingleShot"));
    }

    [Fact]
    public void CarriedAmmoFollowsTheHandUntilCancelled()
    {
        Play();
        Run("input Look 30 0");
        Enter("AmmoArea");
        Transform crate = Find("AmmoCrate").transform;
        Assert.Equal(Find("Hand").transform.position, crate.position);
        // The player faces 30 degrees, and the crate's yaw of 120 lies 90 degrees from that; after
        // Cancel a further 30-degree look leaves it at 120, showing the crate no longer follows.
        Assert.Equal(120, crate.rotation.eulerAngles.y, 3);
        Run("input Cancel", "input Look 30 0");
        Assert.False(crate.GetComponent<AmmoPickupTask>().enabled);
        Assert.Equal(120, crate.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void ParticleHitTakesAPointOffTheEnemyShip()
    {
        Play();
        Run("particle SingleShot EnemyShip");
        Assert.Contains("EnemyShip was hit, health left: 99", _log.ToString());
    }

    [Fact]
    public void SteamPushesATurnedPlayerFiveUnitsBack()
    {
        Play();
        Run("input Look 90 0");
        Vector3 start = PlayerPosition;
        Run("trigger Steam Player(Clone)");
        // Turned to face +X, the player is pushed five units along -X, opposite its facing.
        Assert.Equal(start + new Vector3(-5, 0, 0), PlayerPosition);
    }

    [Fact]
    public void QuittingWhileHostingDeletesTheLobby()
    {
        Host();
        Run("quit");
        Assert.Empty(StoredLobbies());
    }

    [Fact]
    public void ClientLeavesLobbyIgnoresADisconnectRequestNamingAnotherClient()
    {
        OtherLobby("Open", 4);
        JoinListedLobby();
        Run("scene LobbyScene");
        // The private RPC is called through reflection with client id 0, which names another
        // client, not this one; the client must keep listening and stay in the lobby scene.
        typeof(ClientLeavesLobby).GetMethod("DisonnectServerRpc", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Find("LeaveLobby").GetComponent<ClientLeavesLobby>(), new object[] { 0UL, new ServerRpcParams() });
        Assert.True(Network.IsListening);
        Assert.Equal("LobbyScene", ActiveScene);
    }

    [Fact]
    public void JoiningWithABadRelayCodeIsLoggedAndStartsNoClient()
    {
        // The lobby carries a join code that the relay never issued, so joining must fail before
        // any client starts.
        OtherLobby("Broken", 4, "NOCODE");
        JoinListedLobby();
        Assert.Contains("Join code NOCODE not found", _log.ToString());
        Assert.False(Network.IsClient);
    }
}
