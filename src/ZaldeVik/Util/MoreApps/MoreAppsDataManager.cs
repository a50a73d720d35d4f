/*
 * Holds the more-apps catalog behind a lazily created singleton. SetData has PatchDataManager
 * bring a local copy of the catalog up to date, then keeps the parsed JSON in m_booklist.
 * m_bannerData and m_iconData parse m_booklist on first read into dictionaries filtered to the
 * current language, and cache the result. Callers run SetData or RefreshData as a coroutine before
 * reading them. The source address depends on the Android store platform, and all files live under
 * the persistent data path.
 */
using Newtonsoft.Json.Linq;
using ZaldeVik.Util.Patcher;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZaldeVik.Util.MoreApps
{
	public class MoreAppsDataManager
	{
		private static MoreAppsDataManager instance;
		public static MoreAppsDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MoreAppsDataManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// Path of the scene that opened the more-apps scene, set by MoreAppsButtonManager just
		/// before the scene change.
		/// </summary>
		public static string preScenePath;
		private const string googleURL = "http://fs.moreapps.example/app/version/simplemoreapps_android_googlemarket_phone";
		private const string amazonURL = "http://fs.moreapps.example/app/version/simplemoreapps_android_amazon_phone";
		private const string appstoreURL = "http://fs.moreapps.example/app/version/simplemoreapps_ios_appstore_phone";
		private const string versionDataFile = "version_data.json";
		private const string iconFolerPath = "images/icons";
		private const string bannerFolderPath = "images/banners";

		/// <summary>
		/// Amazon builds use the Amazon source; every other platform falls back to the Google
		/// source.
		/// </summary>
		private static string productionURL
		{
			get
			{
				if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
				{
					return amazonURL;
				}
				else
				{
					return googleURL;
				}
			}
		}

		public static string localFolderPath
		{
			get { return Path.Combine(Application.persistentDataPath, "unitymoreapps_data"); }
		}

		public JObject m_booklist;

		private SystemLanguage languageSetting = SystemLanguage.Unknown;
		/// <summary>
		/// Maps languageSetting to the code compared with each entry's cond.lang: Korean gives
		/// "ko", any Chinese variant "zh-hans", Japanese "ja", and anything else "en".
		/// </summary>
		private string languageCode
		{
			get
			{
				switch (languageSetting)
				{
					case SystemLanguage.Korean:
					{
						return "ko";
					}
					case SystemLanguage.ChineseSimplified:
					case SystemLanguage.ChineseTraditional:
					case SystemLanguage.Chinese:
					{
						return "zh-hans";
					}
					case SystemLanguage.Japanese:
					{
						return "ja";
					}
					default:
					{
						return "en";
					}
				}
			}
		}

		private Dictionary<string, BannerData> _bannerData;
		private Dictionary<string, IconData> _iconData;
		private readonly Color bannerDefaltColor = new Color(29 / 255f, 203 / 255f, 194 / 255f);

		/// <summary>
		/// Parsed with the language set by the latest SetData at first read; a later language
		/// change has no effect until the cache is cleared, as RefreshData does.
		/// </summary>
		public Dictionary<string, BannerData> m_bannerData
		{
			get
			{
				if (_bannerData == null)
				{
					_bannerData = ParseBannerData(m_booklist, languageCode);
				}
				return _bannerData;
			}
			set { _bannerData = value; }
		}

		public Dictionary<string, IconData> m_iconData
		{
			get
			{
				if (_iconData == null)
				{
					_iconData = ParseIconData(m_booklist, languageCode);
				}
				return _iconData;
			}
			set { _iconData = value; }
		}

		/// <summary>
		/// Clearing the catalog and both caches first makes the next read of m_bannerData or
		/// m_iconData reparse with the new language.
		/// </summary>
		public IEnumerator RefreshData(SystemLanguage language = SystemLanguage.Unknown)
		{
			m_booklist = null;
			m_iconData = null;
			m_bannerData = null;

			yield return SetData(language);
		}

		public IEnumerator SetData(SystemLanguage language = SystemLanguage.Unknown)
		{
			if (language == SystemLanguage.Unknown)
			{
				language = Application.systemLanguage;
			}
			languageSetting = language;

			bool isSuccess = false;
			// On success the catalog is read from the local copy. On failure m_booklist keeps its
			// previous value, and a popup appears that quits the app when dismissed.
			yield return PatchDataManager.SetLocalData(localFolderPath, productionURL, call => isSuccess = call);

			if (isSuccess)
			{
				m_booklist = PatchDataManager.GetBooklist(localFolderPath);
			}
			else
			{
				NativePopupController.ShowPopupNormal(string.Empty, "fatal_failed_to_connect_to_server", () => { Application.Quit(); });
			}
		}

		/// <summary>
		/// Builds banners keyed by id. An entry with cond.lang is kept only when it equals
		/// languageCode, one without cond applies to every language, and a later entry with the
		/// same id replaces the earlier one. Link info then adds the URL scheme and store id to ids
		/// already present. Finally, any banner lacking url, checksum, a nonzero size, store id or
		/// URL scheme is dropped.
		/// </summary>
		private Dictionary<string, BannerData> ParseBannerData(JObject booklist, string languageCode)
		{
			Dictionary<string, BannerData> bannerDataDic = new Dictionary<string, BannerData>();

			List<JObject> banners = booklist["banners"].ToObject<List<JObject>>();
			for (int i = 0; i < banners.Count; i++)
			{
				BannerData bannerData = new BannerData();
				JObject banner = banners[i].ToObject<JObject>();

				string id = banner["id"].ToString();
				if (banner.TryGetValue("cond", out JToken langtoken))
				{
					string lang = langtoken["lang"].ToString();
					if (!lang.Equals(languageCode))
					{
						continue;
					}
				}
				if (!bannerDataDic.ContainsKey(id))
				{
					bannerDataDic.Add(id, bannerData);
				}
				bannerDataDic[id] = bannerData;

				JObject img_banner = banner["img_banner"].ToObject<JObject>();
				if (img_banner.TryGetValue("url", out JToken url))
				{
					bannerData.url = url.ToString();
				}
				if (img_banner.TryGetValue("checksum", out JToken checksum))
				{
					bannerData.checksum = checksum.ToString();
				}
				// A missing or unparseable color falls back to bannerDefaltColor.
				if (img_banner.TryGetValue("color", out JToken color))
				{
					if (!ColorUtility.TryParseHtmlString(color.ToString(), out bannerData.color))
					{
						bannerData.color = bannerDefaltColor;
					}
				}
				else
				{
					bannerData.color = bannerDefaltColor;
				}
				if (img_banner.TryGetValue("size", out JToken size))
				{
					bannerData.size = size.ToObject<long>();
				}
				else
				{
					// A missing size stays 0, which makes the final filter drop the banner.
					bannerData.size = 0;
				}
			}

			List<JObject> linkinfos = booklist["linkinfo"].ToObject<List<JObject>>();
			for (int i = 0; i < linkinfos.Count; i++)
			{
				JObject linkinfo = linkinfos[i].ToObject<JObject>();
				string id = linkinfo["id"].ToString();
				if (bannerDataDic.ContainsKey(id))
				{
					BannerData bannerData = bannerDataDic[id];

					// A link entry for another language is skipped, leaving any fields an earlier
					// matching entry for the same id already set.
					if (linkinfo.TryGetValue("cond", out JToken langtoken))
					{
						string lang = langtoken["lang"].ToString();
						if (!lang.Equals(languageCode))
						{
							continue;
						}
					}
					if (linkinfo.TryGetValue("urlscheme", out JToken urlscheme))
					{
						bannerData.urlScheme = urlscheme.ToString();
					}

					if (linkinfo.TryGetValue("store_id", out JToken store_id))
					{
						bannerData.stordId = store_id.ToString();
					}
				}
			}

			var Keys = bannerDataDic.Keys;
			// Keys are collected first and removed afterwards because a Dictionary cannot be
			// changed while it is being enumerated.
			List<string> removeKeys = new List<string>();

			foreach (var key in Keys)
			{
				BannerData bannerData = bannerDataDic[key];
				// For example, with languageCode "ko", a kept banner that has no linkinfo entry is
				// removed here because its store id is still null.
				if (bannerData.url == null || bannerData.checksum == null || bannerData.size == 0 || bannerData.stordId == null || bannerData.urlScheme == null)
				{
					removeKeys.Add(key);
				}
			}

			foreach (var key in removeKeys)
			{
				bannerDataDic.Remove(key);
			}

			return bannerDataDic;
		}

		/// <summary>
		/// Same id, language and duplicate rules as ParseBannerData, but there is no link info, and
		/// an icon needs only url, checksum and a nonzero size.
		/// </summary>
		private Dictionary<string, IconData> ParseIconData(JObject booklist, string languageCode)
		{
			Dictionary<string, IconData> iconDataDic = new Dictionary<string, IconData>();

			List<JObject> icons = booklist["icons"].ToObject<List<JObject>>();
			for (int i = 0; i < icons.Count; i++)
			{
				IconData iconData = new IconData();
				JObject icon = icons[i].ToObject<JObject>();

				string id = icon["id"].ToString();
				if (icon.TryGetValue("cond", out JToken langtoken))
				{
					string lang = langtoken["lang"].ToString();
					if (!lang.Equals(languageCode))
					{
						continue;
					}
				}
				if (!iconDataDic.ContainsKey(id))
				{
					iconDataDic.Add(id, iconData);
				}
				iconDataDic[id] = iconData;

				JObject img_icon = icon["img_icon"].ToObject<JObject>();
				if (img_icon.TryGetValue("url", out JToken url))
				{
					iconData.url = url.ToString();
				}
				if (img_icon.TryGetValue("checksum", out JToken checksum))
				{
					iconData.checksum = checksum.ToString();
				}
				if (img_icon.TryGetValue("size", out JToken size))
				{
					iconData.size = size.ToObject<long>();
				}
				else
				{
					iconData.size = 0;
				}
			}

			var Keys = iconDataDic.Keys;
			List<string> removeKeys = new List<string>();

			foreach (var key in Keys)
			{
				IconData iconData = iconDataDic[key];
				if (iconData.url == null || iconData.checksum == null || iconData.size == 0)
				{
					removeKeys.Add(key);
				}
			}

			foreach (var key in removeKeys)
			{
				iconDataDic.Remove(key);
			}

			return iconDataDic;
		}

		/// <summary>
		/// Only asks Unity whether a network path is reachable; the server itself is not contacted.
		/// </summary>
		public static bool EnableInternet()
		{
			bool netOK = Application.internetReachability != NetworkReachability.NotReachable;
			if (!netOK)
			{
				Debug.Log("인터넷 상태가 양호하지 않습니다.");
			}
			return netOK;
		}
	}

	/// <summary>
	/// Adds display and launch fields to the url, checksum and size inherited from FileData;
	/// stordId and urlScheme come from the linkinfo section.
	/// </summary>
	public class BannerData : FileData
	{
		public Color color;
		public string stordId;
		public string urlScheme;
	}

	public class IconData : FileData
	{
	}
}
