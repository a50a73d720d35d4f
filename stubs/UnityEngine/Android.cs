// Stand-in for Unity's Java bridge on the phone (a device, not rebuilt). It answers exactly the
// Java classes and members the scripts call, from the phone's settings: STANDIN_COUNTRY,
// STANDIN_LANGUAGE, STANDIN_OS_VERSION, STANDIN_TEST_MODE and STANDIN_INSTALLED (installed app ids and URL schemes,
// comma separated). Starting an activity that nothing installed can handle throws, as on Android.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal static List<string> launched = new List<string>();

        internal readonly string javaClass;
        internal readonly object[] values;

        internal AndroidJavaObject(string javaClass, bool marker, params object[] values)
        {
            this.javaClass = javaClass;
            this.values = values;
        }

        /// <summary>
        /// Unity builds a real Java object by running the class's constructor with these arguments;
        /// this stub builds no Java object and only keeps the class name and the arguments.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) : this(className, true, args) { }

        private static bool Installed(string entry)
        {
            foreach (string item in Device.Get("STANDIN_INSTALLED", "").Split(','))
            {
                string app = item.Trim();
                if (app.Length > 0 && (entry == app || (app.Contains("://") && entry.StartsWith(app, StringComparison.Ordinal))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Locale.getLanguage's codes in SystemLanguage order (Android's old iw and in for Hebrew and Indonesian); Unknown says en.</summary>
        private static readonly string[] languageCodes =
        {
            "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl", "en", "et", "fo", "fi", "fr", "de", "el", "iw", "hu", "is",
            "in", "it", "ja", "ko", "lv", "lt", "nb", "pl", "pt", "ro", "ru", "sr", "sk", "sl", "es", "sv", "th", "tr",
            "uk", "vi", "zh", "zh", "en",
        };

        private static string LanguageCode()
        {
            return languageCodes[(int)Application.systemLanguage];
        }

        private object Invoke(string member, object[] args)
        {
            switch (javaClass + "." + member)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("android.app.Activity", true);
                case "android.app.Activity.getApplicationContext":
                    return new AndroidJavaObject("android.content.Context", true);
                case "android.app.Activity.getApplication":
                    return new AndroidJavaObject("android.app.Application", true);
                case "android.app.Activity.getPackageManager":
                    return new AndroidJavaObject("android.content.pm.PackageManager", true);
                case "android.content.pm.PackageManager.getLaunchIntentForPackage":
                    return Installed((string)args[0]) ? new AndroidJavaObject("android.content.Intent", true, "launch", args[0]) : null;
                case "android.content.pm.PackageManager.queryIntentActivities":
                    return new AndroidJavaObject("java.util.List", true, Installed(Target((AndroidJavaObject)args[0])));
                case "java.util.List.isEmpty":
                    return !(bool)values[0];
                case "android.app.Activity.startActivity":
                    string target = Target((AndroidJavaObject)args[0]);
                    if (!Installed(target))
                    {
                        throw new AndroidJavaException("android.content.ActivityNotFoundException: " + target);
                    }
                    lock (launched)
                    {
                        launched.Add(target);
                    }
                    return null;
                case "android.content.Intent.ACTION_VIEW":
                    return "android.intent.action.VIEW";
                case "android.net.Uri.parse":
                    return new AndroidJavaObject("android.net.Uri", true, args[0]);
                case "java.util.Locale.getDefault":
                    return new AndroidJavaObject("java.util.Locale", true);
                case "java.util.Locale.getCountry":
                    return Device.Get("STANDIN_COUNTRY", "US");
                case "java.util.Locale.getLanguage":
                    return LanguageCode();
                case "android.os.Build$VERSION.RELEASE":
                    return Device.Get("STANDIN_OS_VERSION", "10");
                case "kr.co.zaldevik.sspatcher.SSTestMode.IsTestMode":
                    return Device.Get("STANDIN_TEST_MODE", "0") == "1";
                default:
                    throw new AndroidJavaException("java.lang.NoSuchMethodError: " + javaClass + "." + member);
            }
        }

        /// <summary>What an intent opens: the package of a launch intent, else its uri.</summary>
        private static string Target(AndroidJavaObject intent)
        {
            object last = intent.values[intent.values.Length - 1];
            return last is AndroidJavaObject uri ? (string)uri.values[0] : (string)last;
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return (ReturnType)Invoke(methodName, args); }
        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return (ReturnType)Invoke(methodName, args); }
        public FieldType GetStatic<FieldType>(string fieldName) { return (FieldType)Invoke(fieldName, new object[0]); }

        /// <summary>
        /// Unity's Dispose releases the Java reference behind the object; here there is nothing to
        /// release, so the body is empty.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
