/*
 * Builds the more-apps screen. It picks the portrait or landscape canvas from the screen shape,
 * adds insets for extreme ratios, and fills a scroll view, two banners per row, from
 * MoreAppsDataManager. Awake must run InitScreenState, then InitReactiveObjects, before starting
 * the coroutines, because they use the chosen canvas and the objects found in it. A loading
 * overlay stays up until SetMoreAppScene clears isLoading. Each banner downloads its image in turn
 * and fades in; a tap passes through KidsLock before opening the app or its store page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZaldeVik.Util.Patcher;

namespace ZaldeVik.Util.MoreApps
{
	public class MoreAppsSceneManager : MonoBehaviour
	{
		private const int iphoneOffset = 123;

		private const int bannerPadding = 50;
		private const int bannerSize_landscape = 550;
		private const int bannerSize_portarait = 693;
		private const int titleBarHeight = 286;

		private const float bannerFadeTime = 0.5f;
		private const float bannerCreateDelayTime = 0.03f;

		private bool isIphoneXRatio = false;
		private bool isLandscape = false;

		public GameObject portraitCanvas;
		public GameObject landscapeCanvas;
		private GameObject mainCanvas;

		private RectTransform bannerContainerRect;
		private GameObject bannerPrafab;
		private bool isLoading;

		private MoreAppsDataManager dataManager;

		private void Awake()
		{
			dataManager = MoreAppsDataManager.Instance;

			InitScreenState();
			InitReactiveObjects();

			StartCoroutine(OnLoading());
			StartCoroutine(SetMoreAppScene());
			StartCoroutine(CheckBackKey());
		}

		/// <summary>
		/// Polls once per frame. After closing KidsLock it waits 0.5 seconds before checking again,
		/// and after going home the coroutine ends.
		/// </summary>
		private IEnumerator CheckBackKey()
		{
			while (gameObject.activeSelf)
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					if (KidsLock.instance != null && KidsLock.instance.gameObject.activeSelf)
					{
						KidsLock.instance.Close();
						yield return new WaitForSeconds(0.5f);
					}
					else
					{
						OnBackButtonClick();
						yield break;
					}
				}
				else
				{
					yield return null;
				}
			}
		}

		private IEnumerator SetMoreAppScene()
		{
			yield return new WaitForEndOfFrame();

			// The catalog is loaded only if no earlier SetData stored it; a failed load returns
			// here without building any banners.
			if (dataManager.m_booklist == null)
			{
				bool isSuccess = false;
				yield return dataManager.SetData();
				isSuccess = dataManager.m_booklist != null;
				if (!isSuccess)
				{
					yield break;
				}
			}

			yield return SetBannerScoll(dataManager.m_bannerData);

			isLoading = false;
		}

		private void InitScreenState()
		{
			// A square screen counts as portrait.
			isLandscape = Screen.width > Screen.height ? true : false;
			float screenRatio = (float)Screen.width / (float)Screen.height;
			if (isLandscape)
			{
				// Ratios past these fixed thresholds set isIphoneXRatio, which adds iphoneOffset
				// insets here and in SetBannerScoll.
				isIphoneXRatio = screenRatio > 1.78888900892f ? true : false;
			}
			else
			{
				isIphoneXRatio = screenRatio < 0.559006213793f ? true : false;
			}
		}

		private void InitReactiveObjects()
		{
			bannerPrafab = Resources.Load<GameObject>("MoreApps/Prefabs/BannerButton");
			if (isLandscape)
			{
				mainCanvas = landscapeCanvas;
				Destroy(portraitCanvas);
			}
			else
			{
				mainCanvas = portraitCanvas;
				Destroy(landscapeCanvas);
			}
			mainCanvas.SetActive(true);

			// Children are found by name, so renaming Scroll View, Title Bar, Btn_back, Viewport
			// or Content in the scene breaks these lookups.
			GameObject scrollView = mainCanvas.transform.Find("Scroll View").gameObject;
			GameObject titleBar = mainCanvas.transform.Find("Title Bar").gameObject;
			GameObject backButton = titleBar.transform.Find("Btn_back").gameObject;

			if (isLandscape)
			{
				if (isIphoneXRatio)
				{
					GridLayoutGroup gridLayoutGroup = scrollView.transform.Find("Viewport").Find("Content").GetComponent<GridLayoutGroup>();
					gridLayoutGroup.padding.left = iphoneOffset + bannerPadding;
					RectTransform backButtonRect = backButton.GetComponent<RectTransform>();
					Vector2 temp = backButtonRect.anchoredPosition;
					temp.x += iphoneOffset;
					backButtonRect.anchoredPosition = temp;
				}
			}
			else
			{
				RectTransform viewport = scrollView.transform.Find("Viewport").GetComponent<RectTransform>();
				// Screen pixels are divided by the root canvas scale to get canvas units, then the
				// title bar is taken off. For example, 2000 pixels at scale 1 give 2000 - 286 =
				// 1714, or 1591 with the extra inset.
				float height = Screen.height / viewport.transform.root.transform.localScale.x;
				height -= titleBarHeight;
				if (isIphoneXRatio)
				{
					height -= iphoneOffset;

					RectTransform tileBarRect = titleBar.GetComponent<RectTransform>();
					Vector2 temp = tileBarRect.offsetMax;
					temp.y -= iphoneOffset;
					tileBarRect.offsetMax = temp;
				}
				viewport.sizeDelta = new Vector2(viewport.sizeDelta.x, height);
			}

			Button button = backButton.GetComponent<Button>();
			button.onClick.AddListener(OnBackButtonClick);

			bannerContainerRect = mainCanvas.transform.Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>();
		}

		private void OnBackButtonClick()
		{
			SoundManager.Instance.PlaySound("MoreApps/Sounds/Click");
			Sc_SceneManager.Instance.JumpToHomeScene();
		}

		private IEnumerator OnLoading()
		{
			// isLoading is set before the first yield, so it is already true when SetMoreAppScene
			// later clears it; the overlay shows for at least 0.3 seconds.
			GameObject loading = mainCanvas.transform.Find("Loading").gameObject;
			loading.SetActive(true);
			isLoading = true;
			yield return new WaitForSeconds(0.3f);
			while (isLoading)
			{
				yield return null;
			}
			loading.SetActive(false);
			yield return null;
		}

		private IEnumerator SetBannerScoll(Dictionary<string, BannerData> bannerDataDic)
		{
			Vector2 containerSize = bannerContainerRect.sizeDelta;
			if (bannerDataDic.Count == 0)
			{
				Debug.LogError("배너리스트가 비어있거나 로드할 수 없습니다.");
				yield break;
			}
			// Two banners per row, rounded up: 5 banners give 3 rows, and in portrait 3 * 693 + 4
			// * 50 = 2279. Landscape uses 550 per banner and adds iphoneOffset when isIphoneXRatio
			// is set.
			int bannerRowCount = bannerDataDic.Count % 2 == 0 ? bannerDataDic.Count / 2 : bannerDataDic.Count / 2 + 1;
			float longSide = (float)bannerRowCount * (isLandscape ? bannerSize_landscape : bannerSize_portarait) + (bannerRowCount + 1) * bannerPadding;
			if (isLandscape)
			{
				containerSize.x = longSide + (isIphoneXRatio ? iphoneOffset : 0);
			}
			else
			{
				containerSize.y = longSide;
			}
			bannerContainerRect.sizeDelta = containerSize;

			int failedBannerCount = 0;
			var keys = bannerDataDic.Keys;
			foreach (var key in keys)
			{
				BannerData bannerData = bannerDataDic[key];

				// Banners are set up one after another in dictionary order, each waiting for its
				// own file check.
				yield return SetBanner(bannerData, isSuccess => { if (!isSuccess) { failedBannerCount++; } });
			}

			Debug.Log("failedCount : " + failedBannerCount);
			Debug.Log(bannerRowCount);

			if (failedBannerCount > 0)
			{
				Vector2 temp = bannerContainerRect.sizeDelta;
				// Removes rows no longer needed once failed banners are hidden. For example, 5
				// banners with 2 failures need (3 + 1) / 2 = 2 rows, so one row of 693 + 50 = 743
				// is taken off, leaving 2279 - 743 = 1536.
				int myCount = bannerRowCount - (bannerDataDic.Count - failedBannerCount + 1) / 2;
				float diff = (float)myCount * ((isLandscape? bannerSize_landscape : bannerSize_portarait) + bannerPadding);
				if (isLandscape)
				{
					temp.x -= diff;
				}
				else
				{
					temp.y -= diff;
				}
				bannerContainerRect.sizeDelta = temp;
			}

			yield return null;
		}

		private IEnumerator SetBanner(BannerData bannerData, System.Action<bool> callback)
		{
			// The button stays disabled until the image is ready. Meanwhile the background starts
			// transparent in the banner color and fades in over half of bannerFadeTime.
			GameObject banner = Instantiate(bannerPrafab, bannerContainerRect.transform);
			Button button = banner.GetComponent<Button>();
			button.enabled = false;
			Image maskImage = banner.GetComponent<Image>();
			Image image = banner.transform.Find("Image").GetComponent<Image>();

			Color tempBannerColor = bannerData.color;
			tempBannerColor.a = 0;
			maskImage.color = tempBannerColor;
			image.color = new Color(1f, 1f, 1f, 0f);

			StartCoroutine(FadeIn(maskImage, bannerFadeTime * 0.5f));

			bool isFileAvailable = true;

			yield return PatchDataManager.CheckAndUpdateFile(bannerData, MoreAppsDataManager.localFolderPath, result => isFileAvailable = result);

			if (isFileAvailable)
			{
				callback(true);

				image.sprite = PatchDataManager.LoadImage(PatchDataManager.GetLocalFilePath(MoreAppsDataManager.localFolderPath, bannerData.url));
				StartCoroutine(FadeIn(image, bannerFadeTime));
				button.onClick.AddListener(() => { BannerOnClick(banner, bannerData); });
				button.enabled = true;
			}
			else
			{
				callback(false);
				// A failed banner is hidden, not destroyed; the layout group skips inactive
				// children, and SetBannerScoll shrinks the container to match.
				banner.SetActive(false);
			}
		}

		private IEnumerator FadeIn(Image image, float time)
		{
			// Alpha rises by deltaTime / time each frame from 0 until it reaches 1, keeping the
			// RGB read at the start. With time 0.25 that is 4 per second, about a quarter second.
			var revFadeTime = 1f / time;
			Color color = image.color;
			color.a = 0f;
			image.color = color;
			while (image.color.a < 1)
			{
				color.a += revFadeTime * Time.deltaTime;
				image.color = color;
				yield return null;
			}
		}

		private void BannerOnClick(GameObject banner, BannerData bannerData)
		{
			SoundManager.Instance.PlaySound("MoreApps/Sounds/Click");
			// The banner opens only when KidsLock reports success.
			KidsLock.Open((result) => { if (result) OpenBanner(banner, bannerData); else { Debug.Log("Fail!"); } }, Application.systemLanguage);
		}

		private void OpenBanner(GameObject banner, BannerData bannerData)
		{
			StartCoroutine(LogSender.SendEventLog("moreapps_btn"));
			// Tries the banner's URL scheme first. If no activity starts, it opens the store page
			// for stordId: the Amazon store scheme on Amazon builds, the Google Play web page
			// otherwise.
			if (!NativeManager.DetectAppInstalledAndOpen(bannerData.urlScheme))
			{
				if (SettingInspector.GetCurrentAndroidPlatform() == AndroidPlatform.Amazon)
				{
					Application.OpenURL(string.Format("amzn://apps/android?p={0}", bannerData.stordId));
				}
				else
				{
					Application.OpenURL(string.Format("https://play.google.com/store/apps/details?id={0}", bannerData.stordId));
				}
			}
		}
	}
}
