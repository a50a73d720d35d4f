/*
 * Shows the previous scene's screenshot stretched over the screen while the scene named by the
 * scene manager loads in the background behind a loading bar, and frees the screenshot when this
 * object is destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Sc_LoadingScene : MonoBehaviour
{
    public GameObject loadingBar;
    public GameObject preScene;
// Use this for initialization
void Start () {
        StartCoroutine(LoadingScene(Sc_SceneManager.Instance.GetLoadingSceneNmae()));
	}

    private IEnumerator LoadingScene(string sceneName)
    {

        preScene.GetComponent<UITexture>().mainTexture = Sc_SceneManager.Instance.GetPreSceneShot();
        preScene.GetComponent<UITexture>().MakePixelPerfect();
        preScene.GetComponent<UIStretch>().style = UIStretch.Style.Both;

        Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();

        AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);
        // With activation held, the load stops at 0.9 progress; the loop then allows activation,
        // so the scene switches once loading finishes.
        op.allowSceneActivation = false;
        loadingBar.SetActive(true);

        while (!op.isDone)
        {
            if (op.progress >= 0.9f && op.allowSceneActivation == false)
            {
                op.allowSceneActivation = true;
            }
            yield return true;
        }
        loadingBar.SetActive(false);
    }

    private void OnDestroy()
    {
        Destroy(preScene);
        preScene = null;
        Sc_SceneManager.Instance.ReleasePreSceneShot();
    }
}
