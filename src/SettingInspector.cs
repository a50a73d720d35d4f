/*
 * Defines build and device enums and a settings component whose Inspector fields, stored on a
 * prefab in Resources, hold permission flags and per-store app ids, store ids and versions. The
 * static getters pick one field set by runtime platform and by the AndroidPlatform value.
 * GetPatcherUrl builds a version-check URL from the test-mode flag, the app id and a device label,
 * then caches it on the instance.
 */
using UnityEngine;
using ZaldeVik.Util;

/// <summary>
/// 각 타입에 따른 설치 파일을 다르게 빌드하기 위한 프로파일 선택 값 입니다. 
/// 
/// </summary>
public enum AndroidPlatform
{
    GooglePlay,
    OneStore,
    UNKNOWN,
    Amazon,
}

/// <summary>
/// 디바이스 타입 값 입니다.
/// </summary>
public enum DeviceType
{
    Unknown,
    Tablet,
    Phone
}

/// <summary>
/// 각 타입에 따른 설치 파일을 다르게 빌드하기 위한 예제 코드 입니다.
/// App Contents 폴더 하위에 2개 이상의 프로파일을 저장해야 합니다.
/// </summary>
public class SettingInspector : MonoBehaviour
{
    private static SettingInspector instance;

    /// <summary>
    /// Loaded on first access. The instance is the component on the prefab asset itself, not on an
    /// instantiated copy, so the values are the ones saved on that asset. A missing prefab makes
    /// Resources.Load return null and GetComponent throw.
    /// </summary>
    public static SettingInspector Instance {
        get
        {
            if(instance == null)
            {
                instance = Resources.Load<GameObject>("SS_SettingPrefab").GetComponent<SettingInspector>();
            } 
            return instance;
        }
    }
   

    //SS Models
    static DeviceType deviceType = DeviceType.Unknown;

    #region Permission Settings

    [Header("**Permission Setting**")]
    [Header("Require Permission")]
    public bool RequireInternet = true;
    public bool RequireNetworkState = true;
    public bool RequireCamera = false;
    public bool RequireRecord = false;
    public bool RequireWriteExternal = false; 

    [Header("Optional Permission")]
	public bool OptionalInternet = false;
    public bool OptionalNetworkState = false;
    public bool OptionalCamera = false;
    public bool OptionalRecord = false;
    public bool OptionalWriteExternal = false;


    #endregion

    /// <summary>
    /// 스토어 정보와 패쳐 서버 정보
    /// </summary>
    [Header("**Patcher Setting**")]
    #region Patcher Information
    
    public bool MuteEventLog = false;

    public string appId_amazon = "";
    public string appId_googlemarket = "";
    public string appId_appstore = "";

    public string storeId_amazon = "";
    public string storeId_googlemarket = "";
    public string storeId_appstore = "";

    public int appVersion_amazon = 0;
    public int appVersion_googlemarket = 0;
    public int appVersion_appstore = 0;

    /// <summary>
    /// Private and not serialized, so it starts null; GetPatcherUrl fills it on the first call and
    /// reuses it afterwards.
    /// </summary>
    string patcherUrl;

    #endregion

    /// <summary>
    /// Builder를 통한 빌드 자동화 시, 지정될 플랫폼 정보
    /// </summary>
    [Header("**Build Setting**")]
    public AndroidPlatform AndroidPlatform;

    [Header("AppName")]
    public string AppName = string.Empty;

    #region Property

    /// <summary>
    /// Worked out once and cached in the static deviceType, so later screen changes are ignored.
    /// Only Screen.width is tested against 1000, and then the ratio of long side to short side is
    /// tested against 1.6161617. For example, 2048x1536 gives 1.33 and is a Tablet, 2400x1080 gives
    /// 2.22 and is a Phone, and a portrait 800x1280 screen is a Phone without the ratio test.
    /// </summary>
    public static DeviceType GetdeviceType
    {
        get
        {
            if (deviceType == DeviceType.Unknown)
            {
                if (Screen.width > 1000)
                {
                    if ((((Screen.width > Screen.height))
                                 ? ((float)Screen.width / (float)Screen.height)
                                 : ((float)Screen.height / (float)Screen.width)) < 1.6161617f)
                        deviceType = DeviceType.Tablet;
                    else
                        deviceType = DeviceType.Phone;
                }
                else
                {
                    deviceType = DeviceType.Phone;
                }
            }
            return deviceType;
        }
    }
    public static string GetAppId()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Only GooglePlay selects the googlemarket fields; OneStore, UNKNOWN and Amazon all
            // read the amazon fields. Every non-Android platform, including the Unity Editor,
            // reads the appstore fields.
            if (GetCurrentAndroidPlatform() == AndroidPlatform.GooglePlay)
                return Instance.appId_googlemarket;
            else
                return Instance.appId_amazon;
        }
        else // iOS
        {
            return Instance.appId_appstore;
        }
    }

    public static string GetstoreId()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (GetCurrentAndroidPlatform() == AndroidPlatform.GooglePlay)
                return Instance.storeId_googlemarket;
            else
                return Instance.storeId_amazon;
        }
        else // iOS
        {
            return Instance.storeId_appstore;
        }
    }

    public static int GetAppVersion()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (GetCurrentAndroidPlatform() == AndroidPlatform.GooglePlay)
                return Instance.appVersion_googlemarket;
            else
                return Instance.appVersion_amazon;
        }
        else // iOS
        {
            return Instance.appVersion_appstore;
        }
    }

    public static string GetPatcherUrl()
    {
        // Rebuilt only while the cached value is null or empty, so the test-mode flag and the app
        // id are read once and then reused.
        if(Instance.patcherUrl == null || Instance.patcherUrl.Length < 1)
        {
            //2020.04.21 기기타입별 분기 삭제 
            string os = GetdeviceType == DeviceType.Unknown ? "phone" : "tablet";

            // Defaults to test mode; if reading the flag throws, the exception is logged and the
            // test path is used.
            bool isTest = true;
            try
            {
                //접근 전에 exception
                isTest = SSApplication.Instance.application.IsTestMode();
            }
            catch (System.Exception e)
            {
                Debug.Log("SSApplication exception : " + e.Message);
            }

            string patcherUrlPath = isTest ? "http://app.test.example/version" : "http://fs.live.example/app/version";

            // The result has the form path/appId_label, with the app id chosen by GetAppId for
            // this platform and store.
            Instance.patcherUrl = string.Format("{0}/{1}_{2}", patcherUrlPath, GetAppId(), os);
            Debug.Log(Instance.patcherUrl);
        }
        return Instance.patcherUrl;
    }

    /// <summary>
    /// Returns the value set in the Inspector on the prefab; nothing here detects the installing
    /// store at runtime.
    /// </summary>
    public static AndroidPlatform GetCurrentAndroidPlatform()
    {
        //return our current market settings
        return Instance.AndroidPlatform;
    }

    #endregion

}
