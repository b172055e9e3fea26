// A stand-in for the Unity engine: scene loading.
namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public enum LoadSceneMode { Single }

public static class SceneManager
{
    public static Action<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName)
    {
        // Sends no OnDisable or OnDestroy, unlike Unity's unload.
        Engine.Objects.RemoveAll(o => !o.transform.root.gameObject.m_Kept);
        int count = Engine.Objects.Count;
        Engine.Scenes[sceneName]();
        Engine.Wake(Engine.Objects.Skip(count).ToList());
        sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
