/*
 * Starts Firebase when the runtime loads and, once a messaging token arrives, registers the device
 * with a push server and syncs topic subscriptions. InitRuntime checks dependencies asynchronously
 * and only on success enables analytics and hooks the token and message events. OnTokenReceived
 * stores the token and calls InitUserInfoFCM, which posts a JSON device record and then starts the
 * topic sync. InitSubscriptTopics compares the topics saved in PlayerPrefs with the wanted ones
 * (all, native language, native country), subscribes to the missing ones, unsubscribes from stale
 * ones, and saves the new list after every call finishes.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Firebase.Analytics;
using Firebase.Messaging;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;
using System;

namespace ZaldeVik.Util
{
    public class FirebaseManager
    {
        /// <summary>
        /// Every topic sent to Firebase and saved in PlayerPrefs carries this prefix, and the
        /// prefix is stripped when the saved list is read back.
        /// </summary>
        private const string baseTopicKey = "ss_topic_";

        public static Firebase.FirebaseApp firebaseApp = null;
        static string deviceTokekn = string.Empty;
        static JObject userInfo = new JObject();

        /// <summary>
        /// Unity calls this automatically when the runtime loads, so no scene object is needed to
        /// start Firebase.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void InitRuntime()
        {
            Debug.Log("Firebase init");
            Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                // If the dependency check itself faults, task.Result rethrows inside the
                // continuation and nothing below runs, just as when the status is not Available.
                var dependencyStatus = task.Result;
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    firebaseApp = Firebase.FirebaseApp.DefaultInstance;
                    FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
                    // The events are hooked only after a successful check, so without one no token
                    // arrives and the device is never registered.
                    FirebaseMessaging.TokenReceived += OnTokenReceived;
                    FirebaseMessaging.MessageReceived += OnMessageReceived;
                }
                else
                {
                    Debug.LogError(System.String.Format(
                        "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                }
            });
        }

        public static void OnTokenReceived(object sender, TokenReceivedEventArgs token)
        {
            deviceTokekn = token.Token;
            InitUserInfoFCM();
        }

        public static void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Debug.Log("Received a new message from: " + e.Message.From);
        }


        /// <summary>
        /// Builds and posts the device record, then syncs topics. userInfo is static and JObject.Add
        /// throws on a key that already exists, so it is emptied first for a second token delivery
        /// in the same session.
        /// </summary>
        public static void InitUserInfoFCM()
        {
            userInfo.RemoveAll();
            var fcmurl = "";
            fcmurl = "http://push.service.example/" + SettingInspector.GetAppId() + "/subscribe/";

            userInfo.Add("method", "fcm");
            userInfo.Add("appname", SettingInspector.GetAppId());
            userInfo.Add("appversion", SettingInspector.GetAppVersion());

            userInfo.Add("deviceuid", SystemInfo.deviceUniqueIdentifier);
            userInfo.Add("devicetoken", deviceTokekn);
            userInfo.Add("devicename", SystemInfo.deviceName);
            userInfo.Add("devicemodel", SystemInfo.deviceModel);
            userInfo.Add("deviceversion", NativeManager.GetOsVersion());
            userInfo.Add("language", NativeManager.GetLanguageCodeFromNative());
            // UTC offset in whole seconds at the current moment; for example, UTC+9 gives 32400
            // and UTC-5 gives -18000.
            userInfo.Add("timezone", (int)System.TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalSeconds);
            // Lowercased here, while the country topic in InitSubscriptTopics uses the native code
            // as returned. A native KR is therefore sent as kr, while its topic is ss_topic_KR.
            userInfo.Add("country", NativeManager.GetCountryCodeFromNative().ToLower());
            userInfo.Add("status", "active");
            RegisterTokenToServer(fcmurl, userInfo);
            // The POST is not awaited, so topic syncing starts at once and does not depend on the
            // server's answer.
            RegisterSubscriptTopics();
        }

        public static void RegisterTokenToServer(string requestURL, JObject json)
        {
            // Formatting a JObject calls its ToString, which writes indented JSON; the body is
            // then sent as UTF-8 bytes.
            var strVal = String.Format("{0}", json);
            byte[] buf = System.Text.Encoding.UTF8.GetBytes(strVal);

            Debug.Log("request url : " + requestURL);
            var request = new UnityWebRequest(requestURL, "POST");
            request.uploadHandler = new UploadHandlerRaw(buf);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            Debug.Log(strVal);

            var operation = request.SendWebRequest();
            // The completion callback logs the result and then disposes the request, so the
            // request is released only after its response or error has been read.
            operation.completed += (AsyncOperation op) =>
            {
                if (request.error != null)
                {
                    Debug.Log("request error :" + request.responseCode + "-" + request.error);
                }
                else
                {
                    Debug.Log("Complete : " + request.responseCode);
                    Debug.Log("Respon : " + request.GetResponseHeaders().ToString());
                }
                request.Dispose();
            };
        }

        /// <summary>
        /// The caller cannot await an async void method, so failures from InitSubscriptTopics are
        /// caught and logged here instead of being lost.
        /// </summary>
        public static async void RegisterSubscriptTopics()
        {
            try
            {
                await InitSubscriptTopics();
            }
            catch (Exception e)
            {
                Debug.Log("Failed subscript topic : " + e.Message);
            }
        }

        public async static Task InitSubscriptTopics()
        {
            List<string> registerTopics = new List<string>();
            List<string> languageTopics = new List<string>();
            List<string> countryTopics = new List<string>();

            // if Country or language is not matched, unsubscribe to topic
            List<string> unsubscribeTopics = new List<string>();

            // Registered target topics 
            registerTopics.Add("all");    //기본 전체 topic
            languageTopics.Add(NativeManager.GetLanguageCodeFromNative());  //언어
            countryTopics.Add(NativeManager.GetCountryCodeFromNative());    //국가


            StringBuilder output = new StringBuilder();

            // Current subscribed topic
            var sub_output = PlayerPrefs.GetString("subscriptedTopics", null);

            if (!string.IsNullOrEmpty(sub_output))
            {
                // Example: the saved string is ss_topic_all|ss_topic_ko|ss_topic_KR|, the current
                // language is en and the country is KR. Stripping the prefix and splitting gives
                // all, ko and KR. All and KR are already subscribed, so they leave the lists; ko
                // is queued to unsubscribe, and en gets subscribed. The saved string becomes
                // ss_topic_all|ss_topic_KR|ss_topic_en|.
                var subcriptedTopics = sub_output.Replace(baseTopicKey, string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var topic in subcriptedTopics)
                {
                    // Every saved topic is written back; one that is still wanted is taken off the
                    // subscribe lists. Any other saved topic means the language or country changed,
                    // and it is queued to unsubscribe (and dropped from the saved list below).
                    output.Append(baseTopicKey + topic + "|");
                    if (String.Equals(topic, "all"))
                    {
                        registerTopics.Remove(topic);
                    }
                    else if (languageTopics.Contains(topic))
                    {
                        languageTopics.Remove(topic);
                    }
                    else if (countryTopics.Contains(topic))
                    {
                        countryTopics.Remove(topic);
                    }
                    else
                    {
                        unsubscribeTopics.Add(topic);
                    }
                }
            }

            // Sized to exactly one slot per subscribe or unsubscribe call, so Task.WhenAll
            // receives no null entries.
            Task[] temp = new Task[registerTopics.Count + languageTopics.Count + countryTopics.Count + unsubscribeTopics.Count];
            int cnt = 0;
            foreach (var topic in registerTopics)
            {
                output.Append(baseTopicKey + topic + "|");
                temp[cnt] = FirebaseMessaging.SubscribeAsync(baseTopicKey + topic);
                cnt++;
            }
            foreach (var topic in languageTopics)
            {
                output.Append(baseTopicKey + topic + "|");
                temp[cnt] = FirebaseMessaging.SubscribeAsync(baseTopicKey + topic);
                cnt++;
            }
            foreach (var topic in countryTopics)
            {
                output.Append(baseTopicKey + topic + "|");
                temp[cnt] = FirebaseMessaging.SubscribeAsync(baseTopicKey + topic);
                cnt++;
            }

            foreach (var topic in unsubscribeTopics)
            {
                temp[cnt] = FirebaseMessaging.UnsubscribeAsync(baseTopicKey + topic);
                cnt++;

                var t = baseTopicKey + topic;
                if (output.ToString().Contains(t)) {
                    output.Replace(t + "|", "");
                }
            }

            // If any call fails, WhenAll throws here and the saved list is left unchanged, so the
            // next run compares against the old list again.
            await Task.WhenAll(temp);

            PlayerPrefs.SetString("subscriptedTopics", output.ToString());
        }
    }
}
