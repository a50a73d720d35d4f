using UnityEngine;

/// <summary>
/// Resources 폴더에서 로컬라이징 된 file을 Load하는 코드 입니다.
/// 로컬라이징 된 file을 어떻게 저장하면 좋은지 다음 규칙을 봐주시기 바랍니다. (단, 예외가 있습니다.)
/// 
/// Contents/Resources/Load/Book/res-en/01-p01.jpg 로 저장 하는 것이 좋다면
/// 
/// string path = "Contents/Resources/Load/Book/01-p01.jpg";
/// ResourceLoader.Load<Texture2D>(path);
/// 으로 코드를 작성해주시면 (지정한 language, 없으면 Application.systemLanguage에 맞는 값)
/// Contents/Resources/Load/Book/res-en/01-p01.jpg를 texture로 읽어옵니다.
/// 
/// ResourceLoader.Load<Font>("Font/KoPub_Batang");
/// 
/// 리턴값 (언어 코드가 en이라면) ex:: Resources/Font/res-en/KoPub_Batang
/// 
/// </summary>
public class ResourceLoader
{
    public static T Load<T>(string path, SystemLanguage? language = null) where T : Object
    {
        T res;
        string[] words = path.Split('/');
        string fileName = words[words.Length - 1];
        // Only the file name at the end is cut, so a directory name that contains it stays whole.
        string dir = path.Substring(0, path.Length - fileName.Length);

        string contentsLanguage;

        if (language != null)
        {
            contentsLanguage = LanguageManager.GetLanguageCode((SystemLanguage)language);
        }
        else
        {
            // With no language given this uses the device language, not
            // LanguageManager.ContentsLanguage.
            contentsLanguage = LanguageManager.GetLanguageCode(Application.systemLanguage);
        }

        // ./Contents/Resources/Load/Book/res-en/01-p01.jpg
        res = Resources.Load<T>(string.Format("{0}res-{1}/{2}", dir, contentsLanguage, fileName));

        if (res == null)
        {
            res = Resources.Load<T>(string.Format("{0}{1}", dir, fileName));
            if (res == null)
            {
                Debug.LogError(string.Format("{0}{1} 이(가) 존재하지 않습니다.", dir, fileName));
            }
        }

        return res;
    }
}
