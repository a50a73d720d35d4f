/*
 * Launches an installed Android app by package id using the PackageManager's launch intent. It
 * returns false when no launch intent is found or the lookup throws, and true after calling
 * startActivity.
 */
using System;
using UnityEngine;

namespace ZaldeVik.Util
{
    public class NativeHelper
    {
        public static bool DetectAosAppInstalledAndOpen(string bundleID)
        {
            using AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            using AndroidJavaObject manager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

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

            // A null intent means the package has no launchable activity, for example when it is
            // not installed.
            if (launchIntent == null)
            {
                return false;
            }

            using (launchIntent)
            {
                currentActivity.Call("startActivity", launchIntent);
            }

            return true;
        }
    }
}
