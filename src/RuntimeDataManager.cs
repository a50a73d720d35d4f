/*
 * Holds key-value data for the life of the process in five static dictionaries, one per DataType
 * value; nothing is written to disk. Setters insert or overwrite. Getters log an error through
 * EditorDebug and return the type's default (0, null or false) when the key is missing. A caller
 * that must tell a missing key from a stored default should call ContainsKey with the matching
 * DataType first.
 */
using System.Collections.Generic;
using UnityEngine;
using ZaldeVik.Util;

public static class RuntimeDataManager
{
    /// <summary>
    /// Each type has its own key space, so SetInt("a", 1) and SetString("a", "x") coexist and
    /// neither overwrites the other.
    /// </summary>
    private static Dictionary<string, int> intData = new Dictionary<string, int>();
    private static Dictionary<string, float> floatData = new Dictionary<string, float>();
    private static Dictionary<string, string> stringData = new Dictionary<string, string>();
    private static Dictionary<string, bool> boolData = new Dictionary<string, bool>();
    private static Dictionary<string, object> objectData = new Dictionary<string, object>();

    /// <summary>
    /// 해당 Key가 데이터에 있는지 확인해줍니다.
    /// </summary>
    /// <param name="dataType">DataType</param>
    /// <param name="key">존재 여부를 확인하고 싶은 Key</param>
    /// <returns></returns>
    public static bool ContainsKey(DataType dataType, string key)
    {
        // Checks only the dictionary matching dataType; any DataType value outside the five
        // handled cases reports false.
        switch (dataType)
        {
            case DataType.Int:
                if (intData.ContainsKey(key))
                {
                    return true;
                }
                return false;
            case DataType.Float:
                if (floatData.ContainsKey(key))
                {
                    return true;
                }
                return false;
            case DataType.String:
                if (stringData.ContainsKey(key))
                {
                    return true;
                }
                return false;
            case DataType.Bool:
                if (boolData.ContainsKey(key))
                {
                    return true;
                }
                return false;
            case DataType.Object:
                if (objectData.ContainsKey(key))
                {
                    return true;
                }
                return false;
            default:
                return false;
        }
    }

    #region Get / Set
    /// <summary>
    /// A missing key logs an error and returns 0, the same value a stored 0 would give;
    /// ContainsKey(DataType.Int, key) tells the two apart.
    /// </summary>
    public static int GetInt(string key)
    {
        if(intData.ContainsKey(key))
        {
            return intData[key];
        }

        EditorDebug.LogError(string.Format("int 키 [{0}]가 저장되어 있지 않습니다. (return 0)", key));
        return 0;
    }

    /// <summary>
    /// Inserts or overwrites, so repeated calls with the same key keep only the last value; a null
    /// key makes the Dictionary throw ArgumentNullException.
    /// </summary>
    public static void SetInt(string key, int value)
    {
        if(intData.ContainsKey(key))
        {
            intData[key] = value;
        }
        else
        {
            intData.Add(key, value);
        }
    }

    public static float GetFloat(string key)
    {
        if(floatData.ContainsKey(key))
        {
            return floatData[key];
        }

        EditorDebug.LogError(string.Format("float 키 [{0}]가 저장되어 있지 않습니다. (return 0)", key));
        return 0;
    }

    public static void SetFloat(string key, float value)
    {
        if(floatData.ContainsKey(key))
        {
            floatData[key] = value;
        }
        else
        {
            floatData.Add(key, value);
        }
    }

    /// <summary>
    /// Returns null both for a missing key and for a key stored with a null value; only the missing
    /// case logs an error.
    /// </summary>
    public static string GetString(string key)
    {
        if (stringData.ContainsKey(key))
        {
            return stringData[key];
        }

        EditorDebug.LogError(string.Format("string 키 [{0}]가 저장되어 있지 않습니다. (return null)", key));
        return null;
    }

    public static void SetString(string key, string value)
    {
        if (stringData.ContainsKey(key))
        {
            stringData[key] = value;
        }
        else
        {
            stringData.Add(key, value);
        }
    }

    public static bool GetBool(string key)
    {
        if (boolData.ContainsKey(key))
        {
            return boolData[key];
        }

        EditorDebug.LogError(string.Format("bool 키 [{0}]가 저장되어 있지 않습니다. (return false)", key));
        return false;
    }

    public static void SetBool(string key, bool value)
    {
        if (boolData.ContainsKey(key))
        {
            boolData[key] = value;
        }
        else
        {
            boolData.Add(key, value);
        }
    }

    /// <summary>
    /// Returns the stored reference typed as object, so the caller casts it back to the type that
    /// was stored.
    /// </summary>
    public static object GetObjet(string key)
    {
        if (objectData.ContainsKey(key))
        {
            return objectData[key];
        }

        EditorDebug.LogError(string.Format("object 키 [{0}]가 저장되어 있지 않습니다. (return null)", key));
        return null;
    }

    public static void SetObjet(string key, object value)
    {
        if (objectData.ContainsKey(key))
        {
            objectData[key] = value;
        }
        else
        {
            objectData.Add(key, value);
        }
    }
    #endregion
}
