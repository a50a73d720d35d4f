/*
 * Downloads per-language video files listed in a local patch book list into a DLC folder under
 * persistent storage, skipping those already on disk at the listed size. DownloadFile is the entry
 * point: it checks connectivity, makes the folder, starts a watcher coroutine that offers a return
 * home if the network drops, and starts the listing walk. The walk hands each needed file to
 * LoadCorResource and waits frame by frame on the shared isEnd flag, so only one file downloads at
 * a time. A file is written only when its MD5 matches the listed checksum, and
 * isEndDownloadProcess reports whether a run has finished.
 */
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using TheNextFlow.UnityPlugins;
using ZaldeVik.Util.Patcher;
using Newtonsoft.Json.Linq;

public class Sc_DownloadManager : MonoBehaviour
{
    float fDownloadProgress;
    bool isEnd = false;
    bool isEndDownloadProcess = false;
    static System.Action fx;
    string strPath = string.Empty;
    string fileNameStr = string.Empty;
    string formatStr = string.Empty;
    string strOK = string.Empty;
    string strCancel = string.Empty;
    string strWifiExp = string.Empty;
    string strNetConnect = string.Empty;
    System.Collections.IEnumerator internetCor = null;
    public GameObject downProgress;

    public string pathDLC
    {
        get { return this.strPath; }
        set { this.strPath = value; }
    }

    public string fileName
    {
        get { return this.fileNameStr; }
        set { this.fileNameStr = value; }
    }

    public string format
    {
        get { return this.formatStr; }
        set { this.formatStr = value; }
    }

    public float progress
    {
        get
        {
            return this.fDownloadProgress;
        }
    }

    public bool isEndDown
    {
        get
        {
            return this.isEndDownloadProcess;
        }
    }

    void Awake()
    {
        // Files end up as, for example, persistentDataPath/DLC/gals/ko_video3.mp4 once
        // ReadCorJsonCheckFile has set fileName.
        pathDLC = Application.persistentDataPath + "/DLC/";
        pathDLC += "gals/";
        format = ".mp4";
    }

    // Use this for initialization
    public void Start()
    {
        if (downProgress)
        {
            downProgress.SetActive(false);
        }
        // Picks the popup texts from the device language; the alerts in DownloadFile,
        // ReadCorJsonCheckFile and CheckCorInternet show these strings, so Start has to run before
        // them.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                strOK = "확인";
                strCancel = "취소";
                strWifiExp = "무선랜(Wi-Fi)에 연결되지\n않았습니다. 무선인터넷(3G/LTE)으로 접속하시겠습니까?\n(가입하신 요금제에 따라 데이터 요금이 청구될 수 있습니다)";
                strNetConnect = "네트워크에 연결되어 있지 않습니다.\n네트워크 상태를 확인해 주세요.";
                break;
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese:
                strOK = "确认";
                strCancel = "取消";
                strWifiExp = "WiFi在关闭状态，要使用3G/LTE吗？（按照您的菜单会加费用）";
                strNetConnect = "无法得到适当的网络连接。请检查您的网络状态，然后再试一次。";
                break;
            case SystemLanguage.Japanese:
                strOK = "確認";
                strCancel = "キャンセル";
                strWifiExp = "Wi-Fiに接続されていません。モバイルデータ通信で接続しますか？(データプランによっては追加料金が発生する可能性があります。)";
                strNetConnect = "通信に失敗しました。ネットワークの状態を確認してください。";
                break;
            case SystemLanguage.Spanish:
                strOK = "OK";
                strCancel = "Cancelar";
                strWifiExp = "No hay conexión Wi-Fi. ¿Deseas conectarse por 3G o LTE? (Los cargos por datos pueden variar dependiendo de tu sistema de pago.)";
                strNetConnect = "No se puede lograr una buena conexión de red. Por favor comprueba el estado de tu red e intente de nuevo.";
                break;
            default:
                strOK = "OK";
                strCancel = "Cancel";
                strWifiExp = "No wi-fi connection. Would you like to connect via 3G or LTE? (Data charge will differ depending on your payment system.)";
                strNetConnect = "Unable to get proper network connection. Please check your network status and try again.";
                break;
        }
    }

    ///<summary>
    /// Downloadmanager를 통해 서버에서 파일을 다운로드 받는 함수
    ///</summary>
    public void DownloadFile()
    {
        // With no network the user gets an alert whose OK button returns to the home scene, and
        // nothing starts.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MobileNativePopups.OpenAlertDialog(" ", strNetConnect, strOK, ()=> {
                Sc_SceneManager.Instance.JumpToHomeScene();
            });
            return;
        }

        if (!Directory.Exists(pathDLC))
        {
            Directory.CreateDirectory(pathDLC);
        }

        // Only one connectivity watcher runs; a repeated call replaces the earlier one. It starts
        // first, so a download that ends at once still stops it.
        if ( internetCor!= null )
        {
            StopCoroutine(internetCor);
        }
        internetCor = CheckCorInternet();
        StartCoroutine(internetCor);

        // StartCoroutine runs ReadCorJsonCheckFile up to its first yield at once, and that sets
        // this flag back to false before this call returns, so IsDownload reads false while the
        // walk runs.
        isEndDownloadProcess = true;
        StartCoroutine(ReadCorJsonCheckFile());
    }

    /// <summary>
    /// Hashes the whole downloaded buffer with MD5 and turns it into hex pairs; BitConverter joins
    /// them with dashes, which are dropped, and the compare ignores case, so an upper- or lowercase
    /// checksum both match.
    /// </summary>
    bool ChecksumFile(string checkSum, byte[] fileBinary)
    {
        MD5 md5 = MD5.Create();
        string fileMd5 = System.BitConverter.ToString(md5.ComputeHash(fileBinary)).Replace("-", string.Empty);

        if (string.Compare(fileMd5, checkSum, true) == 0)
            return true;

        return false;
    }

    public bool IsDownload()
    {
        return isEndDownloadProcess;
    }

    /// <summary>
    /// Walks the top-level album_list and fetches every entry in order, one at a time, with the
    /// same isEnd handshake as ReadCorJsonCheckFile; it applies no language, free-user or size
    /// filter.
    /// </summary>
    System.Collections.IEnumerator DownloadResourceURL(string url)
    {
        this.isEndDownloadProcess = false;
        System.Collections.IEnumerator cor = null;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        JObject json = PatchDataManager.GetBooklist(PatchManager.localFolderPath);
        int downMaxIndex = Sc_SceneManager.Instance.GetFreeUserCheck() ? 2 : 10;

        foreach (JObject jo in json["album_list"])
        {
            int size = jo["data"]["size"].ToObject<int>();

            isEnd = false;
            cor = LoadCorResource(jo["data"]["url"].ToString(), jo["data"]["checksum"].ToString(), jo["album_item_id"].ToObject<int>(), size);
            StartCoroutine(cor);

            while (!isEnd)
                yield return wait;
        }

        isEndDownloadProcess = true;
    }

    /// <summary>
    /// Shows the progress bar and feeds the request's progress, 0 to 1, into its slider each frame
    /// until the request completes. On a checksum mismatch nothing is written, yet isEnd is still
    /// set so the waiting caller moves on.
    /// </summary>
    System.Collections.IEnumerator LoadCorResource(string url, string checkSum, int index, int size)
    {
        string downPath = pathDLC;
        using WWW www = new WWW(url);
        downProgress.SetActive(true);
        while (!www.isDone)
        {
            downProgress.GetComponent<UISlider>().value = www.progress;
            yield return true;
        }

        if (ChecksumFile(checkSum, www.bytes))
        {
            string tmpStr = fileName + index;
            downPath += tmpStr + format;
            using FileStream fileStream = new FileStream(downPath, FileMode.Create);
            // Writes the first size bytes of the response, size being the value listed in the book
            // list.
            System.IAsyncResult result = fileStream.BeginWrite(www.bytes, 0, size, null, null);
            fileStream.EndWrite(result);
            fileStream.Close();
        }
        isEnd = true;
    }

    System.Collections.IEnumerator ReadCorJsonCheckFile()
    {
        bool isNetCheck = false;
        this.isEndDownloadProcess = false;
        string lan = string.Empty;

        // Maps the in-game language option to the code used in each entry's lang field, so only
        // entries in the current language are considered.
        switch (Sc_SceneManager.Instance.GetLanguage())
        {
            case (int)OptionLanguage.EN:
                lan = string.Copy("EN");
                break;
            case (int)OptionLanguage.KR:
                lan = string.Copy("KO");
                break;
            case (int)OptionLanguage.ZH:
                lan = string.Copy("ZH");
                break;
            case (int)OptionLanguage.JP:
                lan = string.Copy("JA");
                break;
            case (int)OptionLanguage.ES:
                lan = string.Copy("ES");
                break;
        }

        this.fileName = lan.ToLower() + "_video";
        bool isFree = Sc_SceneManager.Instance.GetFreeUserCheck();

        System.Collections.IEnumerator cor = null;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        JObject json = PatchDataManager.GetBooklist(PatchManager.localFolderPath);
        Sc_VideoScene videoScene = GetComponent<Sc_VideoScene>();

        foreach (JObject jo in json["data"]["album_list"])
        {
            if (!lan.Equals(jo["lang"].ToString()))
                continue;

            int id = jo["album_item_id"].ToObject<int>();
            
            // Free users are limited to entries with an album_item_id of 2 or less.
            if (isFree && id > 2)
                continue;

            string filePath = pathDLC + fileName + id + format;
            string checkSum = jo["data"]["checksum"].ToString();
            // Repeats until the file on disk has exactly the listed size; a missing file, a wrong
            // length or a download rejected by the checksum sends it round again to fetch the file
            // once more. A file already at the right size is kept without a checksum check.
            while (true)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                int size = jo["data"]["size"].ToObject<int>();

                if (fileInfo.Exists)
                {
                    //파일 체크 사이즈
                    FileStream stream = fileInfo.OpenRead();

                    if (stream.Length == size)
                    {
                        stream.Close();
                        break;
                    }

                    stream.Close();
                }

                // Connectivity is judged once per run, before the first file that needs
                // downloading. Wi-Fi or LAN goes on at once; mobile data asks first, OK going on
                // and Cancel returning home; with no network isOK stays false, so the routine
                // waits here while the watcher's alert offers the way home.
                if (!isNetCheck)
                {
                    bool isOK = false;
                    isNetCheck = true;
                    
                    switch (Application.internetReachability)
                    {
                        case NetworkReachability.NotReachable:
                            break;
                        case NetworkReachability.ReachableViaLocalAreaNetwork:
                            isOK = true;
                            break;
                        case NetworkReachability.ReachableViaCarrierDataNetwork:
                            MobileNativePopups.OpenAlertDialog(" ", strWifiExp, strOK, strCancel,()=>
                            {
                                isOK = true;
                            }, ()=> 
                            {
                                Sc_SceneManager.Instance.JumpToHomeScene();
                            });
                            break;
                    }

                    while (!isOK)
                        yield return wait;
                }
                
                this.isEnd = false;

                // The item id, up to 10, is passed to the video scene before each download, and 11
                // once the walk ends.
                if (videoScene != null && id <= 10)
                    videoScene.SetDownValue(id);

                cor = LoadCorResource(jo["data"]["url"].ToString(), jo["data"]["checksum"].ToString(), id, size);
                StartCoroutine(cor);

                while (!isEnd)
                    yield return wait;
            }
        }

        if (videoScene != null)
        {
            videoScene.SetDownValue(11);
        }

        downProgress.SetActive(false);
        this.isEndDownloadProcess = true;

        // Stops the watcher so a later loss of network no longer raises its alert after the
        // downloads are done.
        if ( internetCor != null )
        {
            StopCoroutine(internetCor);
        }
        internetCor = null;
    }

    /// <summary>
    /// Polls reachability once a frame; on the first loss it shows the alert that leads home and
    /// ends, so it alerts at most once per run.
    /// </summary>
    System.Collections.IEnumerator CheckCorInternet()
    {
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                MobileNativePopups.OpenAlertDialog(" ", strNetConnect, strOK, () => {
                    Sc_SceneManager.Instance.JumpToHomeScene();
                });

                break;
            }
            yield return true;
        }
    }
}
