/// <summary>
/// The app's language index, one order for all three names: 0 English, 1 Korean, 2 Chinese,
/// 3 Japanese, 4 Spanish (Sc_SceneManager.GetLanguage).
/// </summary>
public enum Language
{
    ENGLISH,
    KOREAN,
    CHINESE,
    JAPANESE,
    SPANISH,
}

public enum eLanguage
{
    ENGLISH,
    KOREA,
    CHINA,
    JAPAN,
    SPAIN,
}

public enum OptionLanguage
{
    EN,
    KR,
    ZH,
    JP,
    ES,
}
