using System.Collections.Generic;
using UnityEngine;

public class Sc_SceneManager : MonoBehaviour
{
    public static Sc_SceneManager Instance { get { return null; } }

    public Sc_BaseFW framework;
    public Sc_InputManager inputManager;
    public Sc_DownloadManager downloadManager;

    public void GetTouchPos(out Vector2 last, out Vector2 current, out Vector2 delta) { last = current = delta = Vector2.zero; }
    public int GetLanguage() { return 0; }
    public void SetLanguage(int index) { }
    public bool GetFreeUserCheck() { return true; }
    public void Purchasing() { }
    public int GetFront() { return 0; }
    public void JumpToScene(string sceneName) { }
    public void JumpToHomeScene() { }
    public void JumpToNextScene() { }
    public void JumpToNextSceneForce() { }
    public void JumpToVideoScene() { }
    public void JumpToPrizeScene() { }
    public void JumpToQRScene() { }
    public void JumpToMoreApps() { }
    public string GetLoadingSceneNmae() { return null; }
    public Texture GetPreSceneShot() { return null; }
    public void ReleasePreSceneShot() { }
    public int GetStampCount() { return 0; }
    public void SetStampCount(int count) { }
    public List<int> GetRandomList() { return new List<int>(); }
    public void ActiveSticker(string groupName, int itemIndex) { }
    public int GetStickerCount() { return 0; }
    public List<bool> GetPrizeState(string bookName) { return new List<bool>(); }
    public void SetStickerInfo(out int bookIndex, out int stickerIndex) { bookIndex = stickerIndex = -1; }
}
