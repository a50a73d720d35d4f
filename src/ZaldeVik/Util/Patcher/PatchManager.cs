/*
 * Runs the startup patch through a lazily created singleton. It fetches the version file and
 * booklist into a folder under persistent data, keeps the parsed booklist, then loads more-apps
 * data and refreshes the event-log user fields. A failed version check shows a popup whose confirm
 * quits the app. LogSender also stores failed events in the same folder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZaldeVik.Util.MoreApps;

namespace ZaldeVik.Util.Patcher
{
    public class PatchManager
    {
        static PatchManager instance;
        public static PatchManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PatchManager();
                }

                return instance;
            }
        }

        JObject m_booklist;

        public static string localFolderPath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "my_app_data");
            }
        }

        /// <summary>
        /// Each step yields until the previous coroutine finishes, so the booklist is in place
        /// before more-apps data loads.
        /// </summary>
        public static IEnumerator Patch()
        {
            yield return Instance.SetData();
            yield return MoreAppsDataManager.Instance.SetData(SystemLanguage.Unknown);
            LogSender.SetUserData();
        }

        IEnumerator SetData()
        {
            bool isSuccess = false;
            yield return PatchDataManager.SetLocalData(localFolderPath, SettingInspector.GetPatcherUrl(), (result) =>
            {
                isSuccess = result;
            });

            if (isSuccess)
            {
                // Can be null when the booklist path falls outside the folder; GetBooklist has
                // then already shown a quitting popup.
                m_booklist = PatchDataManager.GetBooklist(localFolderPath);
            }
            else
            {
                NativePopupController.ShowPopupNormal(string.Empty, "fatal_failed_to_connect_to_server", delegate
                {
                    Application.Quit();
                });
            }
        }
    }
}
