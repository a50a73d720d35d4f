/*
 * Chooses the game's content language, saves it in PlayerPrefs under contentsLanguage, and limits
 * it to a fixed set of supported languages. On a fresh install, reading ContentsLanguage saves the
 * device language if it is supported, or English if it is not. Setting ContentsLanguage checks the
 * value against the list before saving. GetLanguageCode does not use the saved setting: it turns
 * the language it is given, or the device language, into a two-letter code, and ResourceLoader
 * uses that code to build localized resource paths.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 게임의 컨텐츠 언어를 설정하고, 해당 언어로 매핑해주는 코드 입니다. 이 코드를 이용해서 우리가 원하는 언어를 설정해야합니다.
/// 언어 설정 방법(Updated 2019.10.17)
///
/// LanguageManager.contentsLanguage = SystemLanguage.로 시작하는 언어로 설정해주시면 됩니다.
/// 또한, LanguageManager도 싱글톤으로 만들어주는 것을 권장드립니다. (AppSession.cs의 44~128라인 참조)
/// LanguageManager는 로컬라이징된 string 값을 가져오는 게 아니다. (string값은 Localization.cs에서 처리)
/// </summary>
public class LanguageManager: MonoBehaviour
{
    /// <summary>
    /// 컨텐츠 언어에서 설정할 수 있는 언어 설정 값
    /// </summary>
    static readonly SystemLanguage defaltLanguage = SystemLanguage.English;
    /// <summary>
    /// Languages the setter accepts. The getter also uses this list to decide whether the device
    /// language can become the first saved value, but GetLanguageCode never consults it.
    /// </summary>
    static readonly List<SystemLanguage> usableLanguages = new List<SystemLanguage>
    {
        SystemLanguage.Korean,
        SystemLanguage.English,
        SystemLanguage.Japanese,
        SystemLanguage.Chinese,
        SystemLanguage.ChineseSimplified,
        SystemLanguage.Russian,
        SystemLanguage.French
    };

    /// <summary>
    /// In-memory copy that only the setter fills. Until something sets the language, every read of
    /// ContentsLanguage goes back to PlayerPrefs.
    /// </summary>
    static SystemLanguage? contentslLanguage = null;

    /// <summary>
    /// Contents Language을 리턴 해줍니다.
    /// </summary>
    public static SystemLanguage ContentsLanguage
    {
        get
        {
            if (contentslLanguage == null)
            {
                // -999 is the default returned when the contentsLanguage key has never been saved,
                // so it marks a first run.
                var systemLanguageInt = PlayerPrefs.GetInt("contentsLanguage", -999);
                if (systemLanguageInt == -999) {
                    // On a first run the saved value is seeded here: a device set to Korean stores
                    // Korean, while a device set to German, which is not in the list, stores
                    // English.
                    if (usableLanguages.Contains(Application.systemLanguage))
                    {
                        PlayerPrefs.SetInt("contentsLanguage", (int)Application.systemLanguage);
                    }
                    else
                    {
                        PlayerPrefs.SetInt("contentsLanguage", (int)defaltLanguage);
                    } 

                    return (SystemLanguage)PlayerPrefs.GetInt("contentsLanguage");
                }
                else  {
                    // A saved value is returned as stored, without being checked against
                    // usableLanguages.
                    return (SystemLanguage)systemLanguageInt;
                }
            }
            else
            {
                return (SystemLanguage)contentslLanguage;
            }
        }
        set
        {
            // An unsupported value only logs an error; the saved preference and the cached value
            // both stay as they were.
            if (usableLanguages.Contains(value))
            {
                PlayerPrefs.SetInt("contentsLanguage", (int)value);
                contentslLanguage = value;
            }
            else {
                EditorDebug.LogError(string.Format("'{0}'은 설정할 수 있는 언어가 아닙니다.", value.ToString()));
            }
        }
    }

    /// <summary>
    /// Maps a language to a two-letter code, and uses the device language when called with no
    /// argument or with Unknown. Chinese and ChineseSimplified both give zh. Any language not
    /// listed, such as ChineseTraditional, falls through to en; for example, Portuguese gives pt.
    /// </summary>
    public static string GetLanguageCode(SystemLanguage language = SystemLanguage.Unknown)
    {
        if (language == SystemLanguage.Unknown)
        {
            language = Application.systemLanguage;
        }

        switch (language)
        {
            case SystemLanguage.Afrikaans: return "af";
            case SystemLanguage.Arabic: return "ar";
            case SystemLanguage.Basque: return "eu";
            case SystemLanguage.Belarusian: return "be";
            case SystemLanguage.Bulgarian: return "bg";
            case SystemLanguage.Catalan: return "ca";
            case SystemLanguage.Chinese: return "zh";
            case SystemLanguage.Czech: return "cs";
            case SystemLanguage.Danish: return "da";
            case SystemLanguage.Dutch: return "nl";
            case SystemLanguage.English: return "en";
            case SystemLanguage.Estonian: return "et";
            case SystemLanguage.Faroese: return "fo";
            case SystemLanguage.Finnish: return "fi";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Greek: return "el";
            case SystemLanguage.Hebrew: return "he";
            case SystemLanguage.Hungarian: return "hu";
            case SystemLanguage.Icelandic: return "is";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Latvian: return "lv";
            case SystemLanguage.Lithuanian: return "lt";
            case SystemLanguage.Norwegian: return "no";
            case SystemLanguage.Polish: return "pl";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Romanian: return "ro";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Slovak: return "sk";
            case SystemLanguage.Slovenian: return "sl";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Swedish: return "sv";
            case SystemLanguage.Thai: return "th";
            case SystemLanguage.Turkish: return "tr";
            case SystemLanguage.Ukrainian: return "uk";
            case SystemLanguage.Vietnamese: return "vi";
            case SystemLanguage.ChineseSimplified: return "zh";
            case SystemLanguage.Unknown: return "en";
            default: return "en";
        }
    }
}
