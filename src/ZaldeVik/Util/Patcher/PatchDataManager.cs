/*
 * Keeps a local copy of the server's version file and of the booklist it points to, and decides
 * whether the app can run on what is cached. SetLocalData downloads the version file and then the
 * booklist, replaces the stored booklist only when its checksum changes, and can show a
 * forced-update popup. If the network or the downloads fail, it reports success only when a cached
 * version file with "listdata" exists. GetBooklist then reads the booklist through the stored
 * version file. The helpers map URLs to file names, check sizes, download files and load images.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ZaldeVik.Util.Patcher
{
    public class PatchDataManager
    {
        public static string versionFileName = "version_data.json";

        /// <summary>
        /// Reports through result rather than a return value; true means the folder holds a usable
        /// version file. On the forced-update path, true is reported without waiting for the popup.
        /// </summary>
        public static IEnumerator SetLocalData(string localFolderPath, string url, Action<bool> result)
        {
            DirectoryInfo directory = new DirectoryInfo(localFolderPath);
            FileInfo versionFile = new FileInfo(Path.Combine(localFolderPath, versionFileName));

            if (!directory.Exists)
            {
                directory.Create();
            }

            if (EnableInternet())
            {
                using WWW serverData = new WWW(url);
                // Polls once per frame until the download finishes.
                while (!serverData.isDone)
                    yield return null;

                if (serverData.error != null)
                {
                    Debug.Log(string.Format("[url error]\n Error Url : {0} \n Error : {1} ", url, serverData.error));
                    // On a server error the cached version file is accepted only if it parses and
                    // contains "listdata".
                    if (versionFile.Exists)
                    {
                        string versionText = File.ReadAllText(Path.Combine(localFolderPath, versionFileName));
                        if (GetListDataFromText(versionText) != null)
                        {
                            result(true);
                            yield break;
                        }
                        else
                        {
                            result(false);
                            yield break;
                        }
                    }
                    else
                    {
                        result(false);
                        yield break;
                    }
                }

                // Text that is no version file, such as a proxy's error page, falls back to the
                // cached version file as a server error does.
                JToken serverListData = GetListDataFromText(serverData.text);
                if (serverListData == null)
                {
                    result(versionFile.Exists && GetListDataFromText(GetLocalVersionData(localFolderPath)) != null);
                    yield break;
                }

                string serverChecksum = serverListData["checksum"].ToString();
                // The server's localpath must resolve inside the local folder; GetPathInFolder
                // returns null otherwise, and the patch fails.
                string serverBooklistPath = GetPathInFolder(localFolderPath, serverListData["localpath"].ToString());
                if (serverBooklistPath == null)
                {
                    result(false);
                    yield break;
                }

                // A failed download writes nothing and falls back to the cached version file, so
                // the list is fetched again next time.
                using WWW newBooklist = new WWW(serverListData["url"].ToString());
                while (!newBooklist.isDone)
                    yield return null;

                if (newBooklist.error != null)
                {
                    result(versionFile.Exists && GetListDataFromText(GetLocalVersionData(localFolderPath)) != null);
                    yield break;
                }

                // First run: both the version file and the booklist are written as received.
                if (!versionFile.Exists) //version file이 없다면
                {
                    File.WriteAllText(Path.Combine(localFolderPath, versionFileName), serverData.text);
                    File.WriteAllText(serverBooklistPath, newBooklist.text);
                }
                else //있다면
                {
                    string versionText = File.ReadAllText(Path.Combine(localFolderPath, versionFileName));
                    JObject versionObject = JObject.Parse(versionText);
                    JToken localListData = versionObject["listdata"];

                    string localChecksum = localListData["checksum"].ToString();

                    // Example: a local checksum "a1" against a server checksum "b2" deletes the
                    // old booklist and writes the new one to the server's localpath, which may
                    // differ from the old path. Equal checksums leave the booklist file untouched.
                    if (serverChecksum != localChecksum) //새로 받아온 booklist와 현재 booklist의 checksum값이 다르다면
                    {
                        string localBooklistPath = GetPathInFolder(localFolderPath, localListData["localpath"].ToString());
                        if (localBooklistPath != null)
                        {
                            File.Delete(localBooklistPath);
                        }
                        File.WriteAllText(serverBooklistPath, newBooklist.text);
                    }

                    // The version file is rewritten even when the checksums match, so app_info and
                    // listdata always reflect the last server reply.
                    File.WriteAllText(Path.Combine(localFolderPath, versionFileName), serverData.text);
                }

                JToken appInfo = GetAppInfoFromText(serverData.text);
                // Any version difference forces the update, not only a lower one. With
                // force_update 1 and server version 12, an app at version 11 or 13 sees the popup,
                // while version 12 does not.
                if (appInfo["force_update"].ToObject<int>() != 0 && SettingInspector.GetAppVersion() != appInfo["version"].ToObject<int>())
                {
                    NativePopupController.ShowPopupCustom("Notice", appInfo["notice"].ToString(), null, null, delegate
                    {
                        // Google Play builds open the market scheme, other Android builds open the
                        // Amazon scheme, and every other platform opens the App Store; the app
                        // then quits.
                        if (Application.platform == RuntimePlatform.Android)
                        {
                            if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.GooglePlay)
                            {
                                Application.OpenURL("market://details?id=" + SettingInspector.GetstoreId());
                            }
                            else
                            {
                                Application.OpenURL("amzn://apps/android?p=" + SettingInspector.GetstoreId());
                            }
                        }
                        else
                        {
                            Application.OpenURL("itms-apps://itunes.apple.com/app/id" + SettingInspector.GetstoreId());
                        }
                        Application.Quit();
                    });
                }
            }
            else
            {
                // Offline: success requires a cached version file whose text parses and has
                // "listdata".
                if (versionFile.Exists == true)
                {
                    string versionText = File.ReadAllText(Path.Combine(localFolderPath, versionFileName));
                    JToken localListData = GetListDataFromText(versionText);
                    if (localListData == null)
                    {
                        result(false);
                        yield break;
                    }
                }
                else
                {
                    result(false);
                    yield break;
                }
            }

            result(true);
        }

        /// <summary>
        /// Returns null when "app_info" is missing; unlike GetListDataFromText it does not catch
        /// parse errors.
        /// </summary>
        public static JToken GetAppInfoFromText(string versionText)
        {
            JObject versionObject = JObject.Parse(versionText);
            JToken appInfo;
            if (versionObject.TryGetValue("app_info", out appInfo))
            {
                return appInfo;
            }
            return null;
        }

        /// <summary>
        /// Serves as the validity check for version text: malformed JSON or a missing "listdata"
        /// key both give null.
        /// </summary>
        static JToken GetListDataFromText(string versionText)
        {
            JObject versionObject;
            try
            {
                versionObject = JObject.Parse(versionText);
            }
            catch (JsonReaderException)
            {
                return null;
            }
            JToken listData;
            if (versionObject.TryGetValue("listdata", out listData))
            {
                return listData;
            }
            return null;
        }

        /// <summary>
        /// Resolves the booklist through the cached version file. A localpath outside the folder
        /// gives null and shows a popup that quits the app.
        /// </summary>
        public static JObject GetBooklist(string localFolderPath)
        {
            string versionText = GetLocalVersionData(localFolderPath);
            JToken localListData = JObject.Parse(versionText)["listdata"];

            string booklistPath = GetPathInFolder(localFolderPath, localListData["localpath"].ToString());
            JObject booklist = booklistPath != null ? JObject.Parse(File.ReadAllText(booklistPath)) : null;
            if (booklist == null)
            {
                NativePopupController.ShowPopupNormal(string.Empty, "network_file_invaild", delegate
                {
                    Application.Quit();
                });
            }

            return booklist;
        }

        /// <summary>
        /// Example: folder "/data/app" with "lists/b.json" gives "/data/app/lists/b.json", while
        /// "../b.json" gives "/data/b.json" and so returns null. The added separator keeps a
        /// sibling such as "/data/app2" from matching. An empty folder path means the current
        /// directory.
        /// </summary>
        private static string GetPathInFolder(string folderPath, string relativePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// Checks only the reachability flag, so a reachable network whose server is down still
        /// counts as enabled.
        /// </summary>
        public static bool EnableInternet()
        {
            bool enable = Application.internetReachability != NetworkReachability.NotReachable;
            if (!enable)
            {
                Debug.Log("인터넷 상태가 양호하지 않습니다.");
            }
            return enable;
        }

        public static string GetLocalVersionData(string localFolderPath)
        {
            return File.ReadAllText(Path.Combine(localFolderPath, versionFileName));
        }

        /// <summary>
        /// Uses only the part after the last '/', so "x/y/a.png" becomes localFolderPath/a.png. Two
        /// URLs that end in the same name share one local file, and any query string stays in the
        /// name.
        /// </summary>
        public static string GetLocalFilePath(string localFolderPath, string url)
        {
            string[] spliteUrl = url.Split('/');
            string filename = spliteUrl[spliteUrl.Length - 1];
            return Path.Combine(localFolderPath, filename);
        }

        public static Sprite LoadImage(string localPath)
        {
            byte[] bytes = File.ReadAllBytes(localPath);
            // The zero-size texture is resized by LoadImage to the image's own dimensions.
            Texture2D texture = new Texture2D(0, 0);
            texture.LoadImage(bytes);
            // The pivot is the bottom-left corner, at 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero, 100f);
        }

        /// <summary>
        /// Only the byte size decides freshness; a file of the right length is kept without any
        /// checksum check. Downloads write straight to the local path.
        /// </summary>
        public static IEnumerator CheckAndUpdateFile(FileData data, string localFolderPath, Action<bool> callback)
        {
            string filePath = GetLocalFilePath(localFolderPath, data.url);
            FileInfo fileInfo = new FileInfo(filePath);

            if (!fileInfo.Exists || fileInfo.Length != data.size)
            {
                if (EnableInternet())
                {
                    using UnityWebRequest uwr = new UnityWebRequest(data.url, UnityWebRequest.kHttpVerbGET);
                    uwr.downloadHandler = new DownloadHandlerFile(filePath);
                    yield return uwr.SendWebRequest();

                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        callback(false);
                    }
                    else
                    {
                        callback(true);
                    }
                }
                else
                {
                    // Offline with a missing or wrong-size file reports false, even if an older
                    // copy is on disk.
                    callback(false);
                }
            }
            else
            {
                callback(true);
            }
        }
    }
}
