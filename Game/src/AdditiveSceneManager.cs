using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the user's scenes on top of the loaded ones and makes the newest the active scene.
/// </summary>
public class AdditiveSceneManager : MonoBehaviour
{
    public static AdditiveSceneManager Instance { get; private set; }

    private string _currentUserScene;

    void Awake()
    {
        Instance = this;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (Instance == this) Instance = null;
    }

    public void LoadAdditive(string sceneName)
    {
        _currentUserScene = sceneName;
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// The last scene loaded through this manager.
    /// </summary>
    public string GetCurrentUserSceneName() => _currentUserScene;

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Additive && scene.name == _currentUserScene)
        {
            SceneManager.SetActiveScene(scene);
        }
    }
}
