/*
 * Static helpers that reach Android through Unity's JNI bridge. They check for or open a handler
 * for a URL scheme, and read the default locale's country and language and the OS release string.
 * Each Java object is created in a using block, so its JNI reference is released when the call
 * returns.
 */
using UnityEngine;

namespace ZaldeVik.Util
{
	public class NativeManager : MonoBehaviour
	{
		/// <summary>
		/// Builds an ACTION_VIEW intent for the parsed scheme and asks the PackageManager which
		/// activities can handle it. Returns true when at least one can, without opening anything.
		/// </summary>
		public static bool DetectAppInstalled(string urlscheme)
		{
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
					{
						using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
						{
							using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", urlscheme))
							{
								string ACTION_VIEW = intentClass.GetStatic<string>("ACTION_VIEW");
								using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", ACTION_VIEW, uriObject))
								{
									using (AndroidJavaObject packageManagerObject = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
									using (AndroidJavaObject resolveInfoObject = packageManagerObject.Call<AndroidJavaObject>("queryIntentActivities", intentObject, 0))
									{
										return !resolveInfoObject.Call<bool>("isEmpty");
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same intent as DetectAppInstalled but starts it directly. Any exception from
		/// startActivity, such as no handler for the scheme, gives false; otherwise the result is
		/// true.
		/// </summary>
		public static bool DetectAppInstalledAndOpen(string urlscheme)
		{
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
					{
						using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
						{
							using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", urlscheme))
							{
								string ACTION_VIEW = intentClass.GetStatic<string>("ACTION_VIEW");
								using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", ACTION_VIEW, uriObject))
								{
									try
									{
										currentActivity.Call("startActivity", intentObject);
									}
									catch
									{
										return false;
									}
									{
										return true;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the default Locale's country code, which is empty when the locale has no
		/// country.
		/// </summary>
		public static string GetCountryCodeFromNative()
		{
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaClass Locale = new AndroidJavaClass("java.util.Locale"))
					using (AndroidJavaObject defaultLocale = Locale.CallStatic<AndroidJavaObject>("getDefault"))
					{
						return defaultLocale.Call<string>("getCountry");
					}
				}
			}
		}

		/// <summary>
		/// Returns the default Locale's language code, such as "en" or "ko".
		/// </summary>
		public static string GetLanguageCodeFromNative()
		{
			using (AndroidJavaClass Locale = new AndroidJavaClass("java.util.Locale"))
			using (AndroidJavaObject defaultLocale = Locale.CallStatic<AndroidJavaObject>("getDefault"))
			{
				return defaultLocale.Call<string>("getLanguage");
			}
		}

		/// <summary>
		/// Reads Build.VERSION.RELEASE, a user-facing version string rather than an API level
		/// number.
		/// </summary>
		public static string GetOsVersion()
		{
			using (AndroidJavaClass VersionInfo = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				return VersionInfo.GetStatic<string>("RELEASE");
			}
		}
	}
}
