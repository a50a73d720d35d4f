using System;
using UnityEngine;
using UnityEngine.UI;
using System.Net.NetworkInformation;
using System.Globalization;

namespace ZaldeVik.Util {
#if UNITY_ANDROID
    public class AndroidApplication : SingletonInterface<AndroidApplication>, SSApplication.IApplication {

        string purposePermission = string.Empty;
        AndroidJavaObject currentActivity;
        AndroidJavaObject appContext;
        AndroidJavaClass unityPlayer;        
        static private string dataPath = string.Empty;
        AndroidJavaClass testModeSwitch;
        AndroidJavaObject toast;
        AndroidJavaObject application;        

        void Awake()
        {
            unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            application = currentActivity.Call<AndroidJavaObject>("getApplication");

            testModeSwitch = new AndroidJavaClass("kr.co.zaldevik.sspatcher.SSTestMode");            

            dataPath = UnityEngine.Application.persistentDataPath + "/DLC/gals/";

            DontDestroyOnLoad(this.gameObject);
        }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        void OnApplicationExit()
        {
        }

        public string GetDataPath()
        {
            return dataPath;
        }

        public void PermissionCheck(SSPermissionDefine permissionDefine, Action<bool> result)
        {
            string permission = string.Empty;
            string errorMessage = string.Empty;
            AndroidRuntimePermissions.Permission check = AndroidRuntimePermissions.Permission.Denied;

            switch(permissionDefine) {
                case (SSPermissionDefine.Camera):
                    permission = AndroidPermissionString.Camera;
                    switch (Application.systemLanguage)
                    {
                        case SystemLanguage.English:
                            errorMessage = "Our app does not have access to your camera.";
                            break;
                        case SystemLanguage.ChineseSimplified:
                        case SystemLanguage.ChineseTraditional:
                        case SystemLanguage.Chinese:
                            errorMessage = "这个应用程序无法访问照相。";
                            break;
                        case SystemLanguage.Japanese:
                            errorMessage = "カメラにアクセスできません。";
                            break;
                        case SystemLanguage.Spanish:
                            errorMessage = "Nuestra app no tiene acceso a tu cámara.";
                            break;
                        case SystemLanguage.Korean:
                            errorMessage = "카메라에 접근할 수 없습니다. 설정-앱-권한 정보를 수정할 수 있습니다.";
                            break;
                    }
                    break;
                case (SSPermissionDefine.StorageWrite):
                    permission = AndroidPermissionString.StorageWrite;
                    break;
                case (SSPermissionDefine.StorageRead):
                    permission = AndroidPermissionString.StorageRead;
                    break;
                case (SSPermissionDefine.Mic):
                    permission = AndroidPermissionString.Mic;
                    break;
                case (SSPermissionDefine.Notification):
                    return;
            }              

            check = AndroidRuntimePermissions.CheckPermission(permission);

            switch(check) {
                case(AndroidRuntimePermissions.Permission.ShouldAsk):
                case(AndroidRuntimePermissions.Permission.Denied):
                    if(errorMessage.CompareTo(string.Empty) != 0) {
                        NativePopupController.ShowPopupCustom("Message", errorMessage, null, null, delegate {
                            if(AndroidRuntimePermissions.RequestPermission(permission) == AndroidRuntimePermissions.Permission.Granted) {
                                result(true);
                            }
                            else {
                                result(false);
                            }       
                        });
                    }
                    else {
                        if(AndroidRuntimePermissions.RequestPermission(permission) == AndroidRuntimePermissions.Permission.Granted) {
                            result(true);
                        }
                        else {
                            result(false);
                        }                                        
                    }

                    break;
                case(AndroidRuntimePermissions.Permission.Granted):
                    result(true);
                    break;
            }
        }

        public bool IsPermission(SSPermissionDefine permissionDefine) {
            string permission = string.Empty;
            AndroidRuntimePermissions.Permission check = AndroidRuntimePermissions.Permission.Denied;

            switch(permissionDefine) {
                case (SSPermissionDefine.Camera):
                    permission = AndroidPermissionString.Camera;
                    break;
                case (SSPermissionDefine.StorageWrite):
                    permission = AndroidPermissionString.StorageWrite;
                    break;
                case (SSPermissionDefine.StorageRead):
                    permission = AndroidPermissionString.StorageRead;
                    break;
                case (SSPermissionDefine.Mic):
                    permission = AndroidPermissionString.Mic;
                    break;
                case (SSPermissionDefine.Notification):
                    return false;
            }         

            if(check == AndroidRuntimePermissions.Permission.Denied) {
                check = AndroidRuntimePermissions.CheckPermission(permission);
            }

            return (check == AndroidRuntimePermissions.Permission.Granted) ? true : false;
        }

        //Local Push
        public void AddLocalPush(int id, string date, string msg)
		{
            Assets.SimpleAndroidNotifications.NotificationManager.Cancel(id); //기존 push 취소

            DateTime pushDate = DateTime.ParseExact(date, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
            TimeSpan gapDate = new TimeSpan(0, 0, (int)(pushDate-DateTime.Now).TotalSeconds);

            Assets.SimpleAndroidNotifications.NotificationParams param = new Assets.SimpleAndroidNotifications.NotificationParams
            {
                Id = id,
                Delay = gapDate,
                Message = msg,
                Sound = true,
                Vibrate = true,
                Light = true,
                LargeIcon = "mipmap/app_icon",
                SmallIcon = "drawable/app_noti",
                SmallIconColor = new Color(0, 0, 0, 1)
            };

            Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(param);
            Debug.Log("push fire : " + param.Delay);
        }

        public bool IsTestMode()
        {
            bool status = testModeSwitch.CallStatic<bool>("IsTestMode", appContext);

            if(status == true) {
                NativePopupController.ShowToast("Test mode for Android.", false);
            }
            return status;
        }
    }
#endif

}
