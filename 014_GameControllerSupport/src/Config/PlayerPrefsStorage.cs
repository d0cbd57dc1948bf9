using UnityEngine;

namespace GameControllerSupport.Config;

/// <summary>
/// Keeps the settings in PlayerPrefs. PlayerPrefs has no bool, so bools are stored as ints 0/1.
/// </summary>
public class PlayerPrefsStorage : ISettingsStorage
{
    public float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public bool GetBool(string key, bool defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Clears every PlayerPrefs key, including keys not written by this mod.
    /// </summary>
    public void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }
}
