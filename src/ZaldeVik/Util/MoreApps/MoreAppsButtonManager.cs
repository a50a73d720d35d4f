/*
 * Shows a random more-apps icon on a button and, when tapped, records the current scene path and
 * loads the more-apps scene. Awake disables the button and starts SetIconImage. SetIconImage
 * builds the shared icon list once: it loads catalog data if needed and keeps only icons whose
 * files check out locally. It then assigns one icon's sprite and re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using ZaldeVik.Util.Patcher;

namespace ZaldeVik.Util.MoreApps
{
	public class MoreAppsButtonManager : MonoBehaviour
	{
		public Image iconImage;
		public Button iconButton;
		private readonly string sceneName = "MoreAppsScene";
		public SystemLanguage customLanguageSetting = SystemLanguage.Korean;

		/// <summary>
		/// Static, so the first button to finish GetIconList fills it and every later button reuses
		/// that list for the rest of the session.
		/// </summary>
		private static List<IconData> useableList;
		private MoreAppsDataManager dataManager;

		private void Awake()
		{
			if (iconButton != null)
			{
				iconButton.enabled = false;
				iconButton.onClick.AddListener(() => { OnButtonClick(SceneManager.GetActiveScene().path); });
			}

			dataManager = MoreAppsDataManager.Instance;

			if (iconImage != null)
			{
				StartCoroutine(SetIconImage());
			}
		}

		private IEnumerator SetIconImage()
		{
			if (useableList == null)
			{
				yield return GetIconList();
			}
			// The sprite is read from the local copy that CheckAndUpdateFile verified, picking any
			// index from 0 to Count - 1.
			iconImage.sprite = PatchDataManager.LoadImage(PatchDataManager.GetLocalFilePath(MoreAppsDataManager.localFolderPath, useableList[Random.Range(0, useableList.Count)].url));

			if (iconButton != null)
			{
				iconButton.enabled = true;
			}
		}

		private IEnumerator GetIconList()
		{
			if (dataManager.m_booklist == null)
			{
				yield return dataManager.SetData();
			}

			useableList = new List<IconData>();

			var Keys = dataManager.m_iconData.Keys;

			foreach (var key in Keys)
			{
				IconData iconData = dataManager.m_iconData[key];

				bool isFileAvailable = false;

				// Icons are checked one at a time; the callback writes isFileAvailable before the
				// check finishes, and only icons reported available are kept.
				yield return PatchDataManager.CheckAndUpdateFile(iconData, MoreAppsDataManager.localFolderPath, call => isFileAvailable = call);

				if (isFileAvailable)
				{
					useableList.Add(iconData);
				}
			}
		}

		private void OnButtonClick(string currentSceneName)
		{
			if (MoreAppsDataManager.EnableInternet())
			{
				SoundManager.Instance.PlaySound("MoreApps/Sounds/Click");
				MoreAppsDataManager.preScenePath = currentSceneName;
				SceneManager.LoadScene(sceneName);
			}
		}
	}
}
