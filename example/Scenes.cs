/*
 * Register makes the player and network manager prefabs, then fills SceneManager.Scenes with one
 * builder per scene name, so it must run before the first scene loads. Each builder makes that
 * scene's objects when the scene is loaded. Child, At and Hidden return the object they change, so
 * calls nest into one expression. Set writes the private fields these components read, linking
 * stations, templates and buttons to the objects made beside them.
 */
using System;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the engine's asset files would hold: the prefabs and each scene's objects, with the fields
/// that the inspector sets and the listeners that a scene wires. Objects stand in for the art.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Program's trigger command requires a Collider on both objects, so the player prefab
        // carries one.
        var player = new GameObject("Player", typeof(PlayerController), typeof(PlayerCloneController), typeof(PlayerInput), typeof(Animator), typeof(Rigidbody), typeof(Collider));
        player.GetComponent<PlayerInput>().defaultActionMap = "Player";
        Child(player, "Camera", typeof(CameraController)).GetComponent<CameraController>().playerController = player.GetComponent<PlayerController>();
        // The hand sits at local (0.4, 1, 0.5) and becomes the bone that PlayerController gives to
        // an ammo pickup task.
        Set(player.GetComponent<PlayerController>(), "_handBone", At(Child(player, "Hand"), 0.4f, 1, 0.5f));
        Resources.Add("Player", player);

        var networkManager = new GameObject("NetworkManager", typeof(NetworkManager));
        // NetworkManager instantiates this prefab as the local player when hosting or joining.
        networkManager.GetComponent<NetworkManager>().NetworkConfig.PlayerPrefab = player;
        Resources.Add("NetworkManager", networkManager);

        SceneManager.Scenes["NameScene"] = NameScene;
        SceneManager.Scenes["MenuScene"] = MenuScene;
        // LobbyScene holds only the object whose two components handle the host or a client
        // leaving.
        SceneManager.Scenes["LobbyScene"] = () => new GameObject("LeaveLobby", typeof(HostLeavesLobby), typeof(ClientLeavesLobby));
        SceneManager.Scenes["GameScene"] = GameScene;
    }

    static void NameScene()
    {
        new GameObject("Managers", typeof(LobbyManager), typeof(RelayManager), typeof(SceneLoader));
        var enterName = new GameObject("EnterName", typeof(EnterNameUI));
        Child(enterName, "PlayerNameInputField", typeof(TMP_InputField));
        Child(enterName, "ContinueButton", typeof(Button));
    }

    static void MenuScene()
    {
        var window = new GameObject("CreateLobbyWindow", typeof(InputWindow), typeof(CreateLobbyUI));
        Child(window, "LobbyNameInputField", typeof(TMP_InputField));
        Child(window, "EnterLobbyButton", typeof(Button));
        // The create button opens the lobby window through InputWindow.ShowInputWindow.
        new GameObject("CreateLobbyButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(window.GetComponent<InputWindow>().ShowInputWindow);

        var lobbyList = new GameObject("LobbyList", typeof(LobbyListUI));
        GameObject container = Child(lobbyList, "LobbyItemContainer");
        // The item starts inactive and becomes the template LobbyListUI receives below, along with
        // its name and player count labels.
        GameObject item = Hidden(Child(container, "LobbyItem", typeof(Button), typeof(LobbyItem)));
        Set(item.GetComponent<LobbyItem>(), "_lobbyNameText", Child(item, "LobbyNameText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(item.GetComponent<LobbyItem>(), "_playerCountText", Child(item, "PlayerCountText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        var lobbyListUI = lobbyList.GetComponent<LobbyListUI>();
        Set(lobbyListUI, "_lobbyItemTemplate", item.transform);
        Set(lobbyListUI, "_lobbyItemContainer", container.transform);
        Set(lobbyListUI, "_refreshButton", Child(lobbyList, "RefreshButton", typeof(Button)).GetComponent<Button>());
        new GameObject("LobbyListButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => lobbyList.SetActive(true));
    }

    static void GameScene()
    {
        var ship = new GameObject("Ship", typeof(Rigidbody));
        new GameObject("EnemyShip", typeof(ShipHealth));

        // The pilot station stands at (0, 0, 5); the turret and ammo crate follow at (5, 0, 0) and
        // (-5, 0, 0).
        GameObject pilot = Station("PilotStation", "PilotArea", 0, 5, typeof(PilotStation));
        var devSim = new GameObject("DevSim", typeof(DevSim)).GetComponent<DevSim>();
        Set(devSim, "_shipBody", ship.GetComponent<Rigidbody>());
        Set(devSim, "_pilotStation", pilot.GetComponent<PilotStation>());

        GameObject turret = Station("Turret", "TurretArea", 5, 0, typeof(TurretTask));
        var turretTask = turret.GetComponent<TurretTask>();
        GameObject rotation = Child(turret, "TurretRotation");
        Set(turretTask, "_turretRotation", rotation);
        // Both barrels hang under the rotation object, one unit up and half a unit to each side.
        Set(turretTask, "_leftBarrel", At(Child(rotation, "LeftBarrel"), -0.5f, 1, 0));
        Set(turretTask, "_rightBarrel", At(Child(rotation, "RightBarrel"), 0.5f, 1, 0));
        Set(turretTask, "_particlesSingleShot", Hidden(Child(turret, "SingleShot", typeof(Particles))));
        Set(turretTask, "_particlesMultipleShot", Hidden(Child(turret, "MultipleShot", typeof(Particles))));
        Set(turretTask, "_shootingCamera", At(Child(turret, "ShootingCamera"), 0, 1.5f, -1));

        GameObject ammoCrate = Station("AmmoCrate", "AmmoArea", -5, 0, typeof(AmmoPickupTask), typeof(Rigidbody));
        // Only the ammo crate's task starts disabled.
        ammoCrate.GetComponent<AmmoPickupTask>().enabled = false;

        new GameObject("TaskManager", typeof(GameplayTaskManager));
        At(new GameObject("Steam", typeof(Steam), typeof(Collider)), 0, 0, -5);

        var pauseGame = new GameObject("PauseMenu", typeof(PauseGame)).GetComponent<PauseGame>();
        // The pause canvas starts hidden, and its buttons, as its children, are hidden with it.
        GameObject canvas = Hidden(Child(pauseGame.gameObject, "Canvas", typeof(Canvas)));
        Set(pauseGame, "_canvas", canvas.GetComponent<Canvas>());
        Set(pauseGame, "_mainMenuButton", Child(canvas, "MainMenuButton", typeof(Button)).GetComponent<Button>());
        Set(pauseGame, "_lobbyButton", Child(canvas, "LobbyButton", typeof(Button)).GetComponent<Button>());
    }

    // A task station, tagged for the task manager, with its activation area as a child.
    static GameObject Station(string name, string areaName, float x, float z, params Type[] components)
    {
        // Station("Turret", "TurretArea", 5, 0, ...) puts the station at (5, 0, 0) with its area
        // at the same place. The components must include a TaskBase type, or GetComponent gives
        // null and Set fails.
        GameObject station = At(new GameObject(name, components) { tag = "Task" }, x, 0, z);
        Set(station.GetComponent<TaskBase>(), "_activationArea", Child(station, areaName, typeof(Collider)));
        return station;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name, components);
        // Passing false keeps the child's local values, so it starts at the parent's origin until
        // At moves it.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static GameObject At(GameObject gameObject, float x, float y, float z)
    {
        gameObject.transform.localPosition = new Vector3(x, y, z);
        return gameObject;
    }

    static GameObject Hidden(GameObject gameObject)
    {
        gameObject.SetActive(false);
        return gameObject;
    }

    // Sets a private [SerializeField] field, as the inspector does.
    static void Set(Component component, string field, object value)
    {
        FieldInfo info = null;
        // GetField on a derived type does not return a base class's private fields, so the loop
        // climbs BaseType until one declares the field, as TaskBase does for _activationArea. A
        // name no type declares ends in a NullReferenceException once BaseType is null.
        for (Type type = component.GetType(); info == null; type = type.BaseType) info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
        info.SetValue(component, value);
    }
}
