/*
 * Switches scenes in two steps: LoadScene stores the target name and opens the LoadingScreen
 * scene, whose Start reads it back and loads it asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{
    public static void LoadScene(string name)
    {
        DataManager.TemporalSave("SceneToLoad", name);
        SceneManager.LoadScene("LoadingScreen");
    }

    // Use this for initialization
    void Start()
    {
        string nextScene = string.Empty;
        DataManager.TemporalLoad("SceneToLoad", out nextScene);
        SceneManager.LoadSceneAsync(nextScene);
    }
}
