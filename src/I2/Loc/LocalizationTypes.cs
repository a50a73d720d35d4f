/*
 * Contracts and enums for localization: a holder of language source data, a parameter lookup by
 * name, loading an asset from a bundle by path and type, and flags for translations, language
 * loading, plural categories and spreadsheet updates.
 */
namespace I2.Loc
{
    public interface ILanguageSource
    {
        LanguageSourceData SourceData { get; set; }
    }

    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle(string path, System.Type assetType);
    }

    public enum TranslationFlag : byte
    {
        Normal = 1,
        AutoTranslated = 2,
    }

    public enum eLanguageDataFlags
    {
        DISABLED = 1,
        KEEP_LOADED = 2,
        NOT_LOADED = 4,
    }

    public enum ePluralType
    {
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural,
    }

    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms,
    }
}
