/*
 * Sends analytics events as one form POST that pairs device and app fields with a list of events,
 * and keeps events whose send failed in a JSON file in the patch folder. SetUserData fills the
 * static device fields, either on the first send or when the patch step calls it. The single-event
 * overloads wrap their event in a new list for the list overload. That overload adds the saved
 * failed events, deletes the file and posts everything; on failure it writes the whole list back
 * through SaveFailedLog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

namespace ZaldeVik.Util.Patcher {
    public class LogSender
    {
        const string url = "http://log.example/q.php";
        const string failedEventLogListFile = "send_failed_event.json";
        /// <summary>
        /// Lets the first send fill the device fields when SetUserData has not run yet; a later
        /// explicit call still refreshes them.
        /// </summary>
        private static bool isUserDataSetted = false;

        static string cms_id;
        static string lang;
        static string country;
        static int timezone;
        static string os;
        static string os_ver;
        static string id;
        static string device;
        static string variant;
        static string app_id;
        static string app_ver;

        public static void SetUserData()
        {
            cms_id = SettingInspector.GetAppId();

            lang = NativeManager.GetLanguageCodeFromNative();

            country = NativeManager.GetCountryCodeFromNative().ToLower();

            // Offset from UTC in whole seconds at the current instant, so a UTC+9 device sends
            // 32400 and a UTC-5 device sends -18000.
            timezone = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalSeconds;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    os = "android";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    os = "iOS";
                    break;
                default:
                    os = Application.platform.ToString();
                    break;
            }
            os_ver = NativeManager.GetOsVersion();
            id = SystemInfo.deviceUniqueIdentifier;
            device = SystemInfo.deviceModel;

            // The variant depends on both the platform and the device type, for example an Android
            // tablet gives "galtab".
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    if (SettingInspector.GetdeviceType == DeviceType.Phone)
                    {
                        variant = "gals";
                    }
                    else
                    {
                        variant = "galtab";
                    }
                    break;
                case RuntimePlatform.IPhonePlayer:
                    if (SettingInspector.GetdeviceType == DeviceType.Phone)
                    {
                        variant = "iphone";
                    }
                    else
                    {
                        variant = "ipad";
                    }
                    break;
                default:
                    os = Application.platform.ToString();
                    break;
            }
            app_id = SettingInspector.GetstoreId();
            app_ver = Application.version;
            isUserDataSetted = true;
        }

        /// <summary>
        /// Convenience overload: the named event with its optional extra data becomes a one-item
        /// list for the list overload.
        /// </summary>
        public static IEnumerator SendEventLog(string eventName, Dictionary<string, object> data = null)
        {
            EventLog eventLog = new EventLog(eventName, data);
            List<EventLog> eventLogList = new List<EventLog>();
            eventLogList.Add(eventLog);

            yield return SendEventLog(eventLogList);
            // Reading Instance creates the TimeChecker on first use, and that in turn sends the
            // previous session's time event.
            ZaldeVik.Util.Patcher.TimeChecker timer = ZaldeVik.Util.Patcher.TimeChecker.Instance;
        }

        public static IEnumerator SendEventLog(EventLog eventLog)
        {
            List<EventLog> eventLogList = new List<EventLog>();
            eventLogList.Add(eventLog);
            yield return SendEventLog(eventLogList);
        }

        /// <summary>
        /// The given list is also the list that gets extended with earlier failed events, so a
        /// caller's list grows after this call.
        /// </summary>
        public static IEnumerator SendEventLog(List<EventLog> eventLogList)
        {
            if (!isUserDataSetted)
                SetUserData();

            // Muting returns before the failed-event file is read, so saved events stay on disk
            // until a send that is not muted.
            if (SettingInspector.Instance.MuteEventLog)
                yield break;

            JObject jo = new JObject();

            jo.Add("cms_id", cms_id);
            jo.Add("lang", lang);
            jo.Add("country", country);
            jo.Add("timezone", timezone);
            jo.Add("os", os);
            jo.Add("os_ver", os_ver);
            jo.Add("id", id);
            jo.Add("device", device);
            jo.Add("app_ver", app_ver);
            jo.Add("app_id", app_id);
            jo.Add("variant", variant);

            string failedEventLogListFilePath = Path.Combine(PatchManager.localFolderPath, failedEventLogListFile);
            FileInfo failedEventLogListFileInfo = new FileInfo(failedEventLogListFilePath);

            // An empty file is left in place and adds no events, because parsing empty text would
            // fail.
            if (failedEventLogListFileInfo.Exists)
            {
                if (failedEventLogListFileInfo.Length > 0)
                {
                    JObject failedEventLog = JObject.Parse(File.ReadAllText(failedEventLogListFilePath));
                    // Expects the {"failed_event": [...]} shape that SaveFailedLog writes.
                    List<EventLog> failedEventLogList = failedEventLog["failed_event"].ToObject<List<EventLog>>();

                    foreach (EventLog failedEvent in failedEventLogList)
                    {
                        eventLogList.Add(failedEvent);
                    }
                    // The file is removed once its events are in memory; a failed post writes them
                    // back with the new events.
                    failedEventLogListFileInfo.Delete();
                }
            }

            List<Dictionary<string, object>> eventLogDicList = new List<Dictionary<string, object>>();

            foreach (EventLog eventLog in eventLogList)
            {
                Dictionary<string, object> eventLogDic = new Dictionary<string, object>();

                eventLogDic.Add("event", eventLog.name);
                eventLogDic.Add("time", eventLog.time);

                // Extra data keys are added at the same level as "event" and "time"; a key named
                // "event" or "time" is skipped, so the event keeps its own name and time.
                if (eventLog.data != null)
                    foreach (var data in eventLog.data)
                    {
                        eventLogDic.TryAdd(data.Key, data.Value);
                    }

                eventLogDicList.Add(eventLogDic);
            }

            // The payload is the device fields at the top level plus a "log" array with one flat
            // object per event.
            jo.Add("log", JToken.FromObject(eventLogDicList));
            string json = jo.ToString();

            // The JSON text follows "data=" without URL encoding, under a form content type.
            string body = string.Format("data={0}", json);
            byte[] bodyRaw = Encoding.UTF8.GetBytes(body);

            using UnityWebRequest request = new UnityWebRequest(url, "POST");
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            yield return request.SendWebRequest();

            // Only a request with no error and a response code of exactly 200 counts as delivered;
            // any other outcome saves the list again.
            if (request.error == null && request.responseCode == 200)
            {
            }
            else
            {
                SaveFailedLog(eventLogList);
            }
        }

        /// <summary>
        /// The send merged the old file's events before sending, so a file found here now was
        /// saved by another send that failed meanwhile: its events are kept with this list.
        /// </summary>
        static void SaveFailedLog(List<EventLog> eventLogList)
        {
            FileInfo failedEventLogListFileInfo = new FileInfo(Path.Combine(PatchManager.localFolderPath, failedEventLogListFile));
            if (failedEventLogListFileInfo.Exists && failedEventLogListFileInfo.Length > 0)
            {
                eventLogList.AddRange(JObject.Parse(File.ReadAllText(failedEventLogListFileInfo.FullName))["failed_event"].ToObject<List<EventLog>>());
            }

            JObject failedEventLogObject = new JObject();
            // Serializes each EventLog's public name, time and data fields, which ToObject reads
            // back on the next send.
            JToken data = JToken.FromObject(eventLogList);
            failedEventLogObject.Add("failed_event", data);
            string failedEventLog = failedEventLogObject.ToString();

            string failedEventLogListFilePath = Path.Combine(PatchManager.localFolderPath, failedEventLogListFile);
            DirectoryInfo directory = new DirectoryInfo(PatchManager.localFolderPath);

            // The folder may not exist yet when a send fails before the patch step has created it.
            if (!directory.Exists)
            {
                directory.Create();
            }

            File.WriteAllText(failedEventLogListFilePath, failedEventLog);
        }

    }
}
