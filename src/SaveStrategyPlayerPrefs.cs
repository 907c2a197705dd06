/*
 * Maps the ISaveStrategy calls directly onto Unity's PlayerPrefs. Load does nothing and always
 * reports success, and Save flushes PlayerPrefs. Missing keys read back as 0, 0.0 or an empty
 * string, and Set calls write straight into PlayerPrefs rather than into a buffer.
 */
using UnityEngine;

public class SaveStrategyPlayerPrefs : ISaveStrategy
{
    public bool Save() {
        PlayerPrefs.Save();
		return true;
	}
    public bool Load() {
		return true;
	}

	public string GetLog()
	{
		return string.Empty;
	}
	
    public void DeleteAll() {
		PlayerPrefs.DeleteAll();
	}
    public void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey( key);
    }
			
    public float GetFloat(string key) {
		return PlayerPrefs.GetFloat(key);
	}
    public int GetInt(string key) {
		return PlayerPrefs.GetInt(key);
	}
    public string GetString(string key) {
		return PlayerPrefs.GetString(key);
	}
				
    public bool HasKey(string key) {
		return PlayerPrefs.HasKey(key);
	}

    public void SetFloat(string key, float value) {
		PlayerPrefs.SetFloat(key, value);
	}
    public void SetInt(string key, int value) {
		PlayerPrefs.SetInt(key, value);
	}
    public void SetString(string key, string value) {
		PlayerPrefs.SetString(key, value);
	}
}
