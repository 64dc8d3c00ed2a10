// Stand-in for Unity's scene loading (UnityEngine.SceneManagement), not Unity itself. SceneManager.Scenes
// is the start's scene table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single }

public struct Scene
{
    public string name { get; internal set; }
}

public static class SceneManager
{
    // Not Unity: the scene table; each entry builds that scene's objects.
    public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
    static Scene _activeScene;
    static string _pendingScene;

    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    public static Scene GetActiveScene() => _activeScene;

    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        if (Scenes.ContainsKey(sceneName))
            _pendingScene = sceneName;
        else
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded: it is not in the scene table");
    }

    internal static void Reset()
    {
        sceneLoaded = null;
        _pendingScene = null;
    }

    // At the end of the frame: everything not kept goes, then the scene is built and awakened.
    internal static bool LoadPending()
    {
        if (_pendingScene == null) return false;
        foreach (GameObject root in Engine._world.Where(g => g.transform.parent == null && !g._kept).ToArray())
            Engine.DestroyNow(root);
        Load(_pendingScene);
        return true;
    }

    internal static void Load(string sceneName)
    {
        _pendingScene = null;
        _activeScene = new Scene { name = sceneName };
        Scenes[sceneName]();
        Engine.AwakeAll();
        sceneLoaded?.Invoke(_activeScene, LoadSceneMode.Single);
    }
}
