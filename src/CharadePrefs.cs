/*
 * Stores and reads integer PlayerPrefs under the key guid, hyphen, key; missing keys read as 0.
 */
using UnityEngine;

public static class CharadePrefs
{
    public static void SetInt(string guid, string key, int value)
    {
        PlayerPrefs.SetInt(guid + "-" + key, value);
    }

    public static int GetInt(string guid, string key)
    {
        return PlayerPrefs.GetInt(guid + "-" + key);
    }
}
