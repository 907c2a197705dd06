/*
 * Declares a store of int, float and string values under string keys, with save, load, log and
 * delete-all calls.
 */
using UnityEngine;
using System.Collections;

public interface ISaveStrategy
{
	bool Save();
	bool Load();
	string GetLog();

	void DeleteAll();

	bool HasKey(string key);
	int GetInt(string key);
	float GetFloat(string key);
	string GetString(string key);

	void SetInt(string key, int value);
	void SetFloat(string key, float value);
	void SetString(string key, string value);
}
