/*
 * Runs one save or load session over an ISaveStrategy, and one set of Sync calls serves both
 * directions: when saving, each Sync stores the value; when loading, it overwrites the caller's
 * variable. StartSave or StartLoad opens the session and syncs "ver" first, and Commit closes it.
 * A load falls back to PlayerPrefs if the Steam load fails.
 */
using UnityEngine;
using System.Security.Cryptography;

public class SaveHelper
{
	ISaveStrategy m_saver;
	
	bool m_saving = false;
	bool m_loading = false;
	
	int m_version = 0;

    public void StartSave(int version)
	{
		m_saver = new SaveStrategySteam();
		m_version = version;
		m_saving = true;
		m_loading = false;
		
		if(DEBUG_LOG)Debug.Log("Started Save");
		
		Sync("ver", ref m_version);
    }

    public bool StartLoad(int requiredVersion)
	{
        m_saver = new SaveStrategySteam();

        if (m_saver.Load() == false)
		{
            if(Debug.isDebugBuild)Debug.Log("Failed to load savegame: " + m_saver.GetLog());
			
			m_saver = new SaveStrategyPlayerPrefs();
        }
        
		m_saving = false;
		m_loading = true;
		
		if(DEBUG_LOG)Debug.Log("Started Load");
		
		// If the store has no "ver" key, m_version keeps its previous value (0 on a fresh helper),
		// so any requiredVersion above that fails.
		Sync("ver", ref m_version);
		
		if(m_version < requiredVersion)
		{
			// Closes the session so the helper is not left in loading mode after a failed check.
			Commit();

			Debug.Log("Failed to load save game - required version not met " + requiredVersion + "<" + m_version);
			
			return false;
		}
		
		return true;
    }
    public void DeleteAll()
    {
        // Outside a session this uses a fresh Steam strategy, whose inherited DeleteAll clears
        // only its own empty in-memory dictionary.
        if (m_saver == null)
            m_saver = new SaveStrategySteam();

        m_saver.DeleteAll();
    }

    public bool GetSaving()
	{
		return m_saving;
	}
	
	public bool GetLoading()
	{
		return m_loading;
	}
	
	public int GetVersion()
	{
		return m_version;
	}
	
	public void Commit()
	{
		if(SafetyCheck() == false)
		{
			return;
		}
		
		if(m_saving == true)
		{
            if (m_saver.Save() == false)
			{
				if(Debug.isDebugBuild)Debug.Log("Failed to save game: " + m_saver.GetLog());
			}
		}

		if(DEBUG_LOG)Debug.Log("Save/Load Complete");

		m_saving = false;
		m_loading = false;
		// With both flags false and no strategy, a later Sync only logs a warning and leaves the
		// value unchanged.
		m_saver = null;
	}
	
	public void Sync(string name, ref bool val)
	{
		// Bools are stored as ints: true becomes 1, and on load any positive int reads back as
		// true.
		int v = (val == true) ? 1 : 0;				
		Sync(name, ref v);				
		val = (v > 0);
	}
	
	public void Sync(string name, ref int val)
	{
		SafetyCheck();
		
		if(m_saving == true)
		{
			m_saver.SetInt(name, val);
		}
		
		if(m_loading == true)
		{
			// A missing key leaves the caller's variable untouched, so it keeps whatever value it
			// held before loading.
			if(m_saver.HasKey(name) == true)
			{
				val = m_saver.GetInt(name);
			}
		}
        if(DEBUG_LOG) Debug.Log("...Sync " + name + ": " + val);
    }

    public void Sync(string name, ref float val)
	{
        SafetyCheck();

        if (m_saving == true)
		{
			m_saver.SetFloat(name, val);
		}
		
		if(m_loading == true)
		{
			if(m_saver.HasKey(name) == true)
			{
				val = m_saver.GetFloat(name);
			}
		}
		if(DEBUG_LOG) Debug.Log("...Sync " + name + ": " + val);
	}

    public void Sync(string name, ref string val)
	{
        SafetyCheck();

        if (m_saving == true)
        {
            m_saver.SetString(name, val);
        }
		
		if(m_loading == true)
		{
			if(m_saver.HasKey(name) == true)
			{
				val = m_saver.GetString(name);
			}
		}
		if(DEBUG_LOG) Debug.Log("...Sync " + name + ": " + val);
	}
	
	public void Sync(string name, ref bool[] valArray)
	{
		int len = SyncArrayCount(name, ref valArray);
		
		for(int i = 0; i < len; ++i)
		{
			// Elements are keyed name.0, name.1 and so on, while the count itself is kept under
			// the bare name.
			Sync(name + "." + i, ref valArray[i]);
		}
	}
	
	public void Sync(string name, ref int[] valArray)
	{
		int len = SyncArrayCount(name, ref valArray);
		
		for(int i = 0; i < len; ++i)
		{
			Sync(name + "." + i, ref valArray[i]);
		}
	}
	
	public void Sync(string name, ref float[] valArray)
	{
		int len = SyncArrayCount(name, ref valArray);
		
		for(int i = 0; i < len; ++i)
		{
			Sync(name + "." + i, ref valArray[i]);
		}
	}
	
	public void Sync(string name, ref string[] valArray)
	{
		int len = SyncArrayCount(name, ref valArray);
		
		for(int i = 0; i < len; ++i)
		{
			Sync(name + "." + i, ref valArray[i]);
		}
	}
	
	private int SyncArrayCount<T>(string name, ref T[] valArray)
	{
		if(SafetyCheck() == false)
		{
			return 0;
		}
		
		//Serialize count
		int len = 0;
		// When loading, len starts at 0, so a missing count key returns 0 and leaves the caller's
		// array unchanged.
		if(m_saving == true)
		{
			len = (valArray == null) ? 0 : valArray.Length;
		}
		
		Sync(name, ref len);
		
		//Update count
		if(m_loading == true && len > 0)
		{
			// The caller's array is replaced, and any element whose key is missing stays false, 0
			// or null.
			valArray = new T[len];
		}
		
		//---
		return len;
	}
	
	private bool SafetyCheck()
	{
		if(m_loading == false && m_saving == false)
		{
			Debug.LogWarning("Save helper used when not saving/loading");
			return false;
		}
		
		return true;
	}
	
	//---
	public static readonly bool DEBUG_LOG = false;
}
