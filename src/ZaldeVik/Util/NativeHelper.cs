using System;
using UnityEngine;

namespace ZaldeVik.Util
{
    public class NativeHelper
    {
        public static bool DetectAosAppInstalledAndOpen(string bundleID)
        {
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject manager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

            Debug.Log(" ********LaunchOtherApp ");

            AndroidJavaObject launchIntent = null;

            try
            {
                launchIntent = manager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
            }
            catch (Exception e)
            {
                Debug.Log("exception" + e.Message);
            }

            if (launchIntent == null)
            {
                return false;
            }

            currentActivity.Call("startActivity", launchIntent);

            return true;
        }
    }
}
