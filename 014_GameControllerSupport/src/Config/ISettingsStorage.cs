namespace GameControllerSupport.Config;

/// <summary>
/// Storage backend for the gamepad settings: values are read with a default for a missing key, and
/// writes reach permanent storage on Save.
/// </summary>
public interface ISettingsStorage
{
    float GetFloat(string key, float defaultValue);
    bool GetBool(string key, bool defaultValue);
    void SetFloat(string key, float value);
    void SetBool(string key, bool value);
    void Save();
    void DeleteAll();
}
