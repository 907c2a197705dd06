/*
 * Keeps save data in a string-keyed dictionary of ints, floats and strings and writes it to one
 * file. The file holds a BinaryFormatter-serialized version int in plain form, followed by the
 * dictionary encrypted with DES. Load reads the same layout back and rejects versions below
 * VERSION_REQUIRED. VersionDeserializationBinder limits which types deserialization may create.
 * Failures are caught, and their text is kept for GetLog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;

public class SaveStrategyFile : ISaveStrategy
{
	/// <summary>
	/// These become the DES key and IV in both Save and Load, so a file decrypts only with the same
	/// pair.
	/// </summary>
	protected readonly static byte[] NOTHING_TO_SEE_HERE = System.Text.Encoding.ASCII.GetBytes("SAVE_KEY");
	protected readonly static byte[] JUST_A_REGULAR_VARIABLE = System.Text.Encoding.ASCII.GetBytes("SAVE_IV_");
	protected readonly static int VERSION_CURRENT = 0;
	protected readonly static int VERSION_REQUIRED = 0;

	/// <summary>
	/// Values are boxed, and each getter returns a default when the key is missing or holds a
	/// different type.
	/// </summary>
	protected Dictionary<string, object> m_data = new Dictionary<string, object>();
	protected string m_path = "Crawl.sav";
	protected string m_log = string.Empty;

	public void SetPath(string path)
	{
		m_path = path;
	}

    public virtual bool Save()
    {
		bool saved = false;
		Stream file = null;
		
		try
		{
            // FileMode.Create replaces any existing save at this path.
            file = File.Open(GetSavePath(), FileMode.Create);

			//---------------
			
			//Setup encryption
			var cryptProvider = new DESCryptoServiceProvider();
			cryptProvider.Key = NOTHING_TO_SEE_HERE;
			cryptProvider.IV = JUST_A_REGULAR_VARIABLE;
			
			Stream encryptedStream = new CryptoStream(file, cryptProvider.CreateEncryptor(), CryptoStreamMode.Write);
			
			//---------------
			
			//Setup serialisation
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new VersionDeserializationBinder();
			
			//UnEncrypted Version
            bf.Serialize(file, VERSION_CURRENT);
			
			//Encrypted content
			bf.Serialize(encryptedStream, m_data);
			// Closing the CryptoStream flushes the final padded block. The version was serialized
			// to file before any ciphertext, so it sits unencrypted at the start.
			encryptedStream.Close();

			saved = true;
		}
        catch (Exception e)
        {
            m_log = "Load failed: " + e.ToString();

            saved = false;
		}
		finally
		{
			if(file != null)
			{
				file.Close();
			}
		}
		
		return saved;
}

    public virtual bool Load()
    {
		bool load_success = false;
		
		if(string.IsNullOrEmpty(m_path) == true)
		{
			return load_success;
		}
		
		Stream file = null;
		
		try
		{
			// FileMode.Open throws when the file is absent; the catch turns that into a false
			// return, with the exception text in m_log.
			file = File.Open(GetSavePath(), FileMode.Open);

            //---------------

			//Setup encryption
			var cryptProvider = new DESCryptoServiceProvider();
			cryptProvider.Key = NOTHING_TO_SEE_HERE;
			cryptProvider.IV = JUST_A_REGULAR_VARIABLE;

			Stream decryptedStream = new CryptoStream(file, cryptProvider.CreateDecryptor(), CryptoStreamMode.Read);
			
			//---------------

			//Setup serialisation
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new VersionDeserializationBinder();
			
			//UnEncrypted Version
			int version = (int)bf.Deserialize(file);
			
			// The version comes straight from file, and decryptedStream then continues from that
			// position. With VERSION_REQUIRED at 0, any non-negative version passes; a lower one
			// keeps the old dictionary.
			if(version >= VERSION_REQUIRED)
			{
				//Encrypted content
				m_data = bf.Deserialize(decryptedStream) as Dictionary<string, object>;

				load_success = true;
			}
			else
			{
				m_log = "Incompatible save version. Required: " + VERSION_REQUIRED + ", Found: " + version;
			}
		}
		catch (Exception e)
        {
            m_log = "Load failed: " + e.ToString();

            load_success = false;
        }
		finally
		{
			if(file != null)
			{
				file.Close();
			}
		}
		
		return load_success;
	}

	public string GetLog()
	{
		return m_log;
	}

	//---
	public bool HasKey(string key)
	{
		return m_data.ContainsKey(key);
	}
	
    public void DeleteAll()
	{
		// Clears only the in-memory data; the file stays as it is until the next Save overwrites
		// it.
		m_data.Clear();
	}

    public void DeleteKey(string key)
    {
        m_data.Remove(key);
    }

    public int GetInt(string key)
	{
		int val = 0;
		
		object o;
		if(m_data.TryGetValue(key, out o) == true)
		{
			if(o is int)
			{
				val = (int)o;
			}
		}
		
		return val;
	}

	public float GetFloat(string key)
	{
		float val = 0.0f;
		
		object o;
		if(m_data.TryGetValue(key, out o) == true)
		{
			if(o is float)
			{
				val = (float)o;
			}
		}
		
		return val;
	}
	
	public string GetString(string key)
	{
		string val = string.Empty;
		
		object o;
		if(m_data.TryGetValue(key, out o) == true)
		{
			if(o is string)
			{
				val = (string)o;
			}
		}
		
		return val;
	}

    public void SetFloat(string key, float value)
	{
		// Dictionary.Add throws on a key already present, so each key can be set only once per
		// dictionary, including one filled by Load.
		m_data.Add(key, value);
	}

    public void SetInt(string key, int value)
	{
		m_data.Add(key, value);
	}

    public void SetString(string key, string value)
	{
		m_data.Add(key, value);
	}
	
	//---
	private string GetSavePath()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return m_path;
        }
        else
        {
            return m_path;
        }
    }
}

/// <summary>
/// Resolves each type named in the stream, trying the running assembly first and then the recorded
/// one, and throws unless the result is listed in s_saveDataTypes.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder 
{
	public override Type BindToType(string assemblyName, string typeName)
	{
		if(!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) 
		{
			Type typeToDeserialize = null;
			
			String exeAssembly = Assembly.GetExecutingAssembly().FullName;
			
			// Checking the executing assembly first still resolves a type when the stream records
			// a different assembly name.
			typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, exeAssembly));
			
			if(typeToDeserialize == null)
			{
				typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
			}
			
			// An unresolved type and an unlisted type both throw, and the catch in Load reports
			// that as a failed load.
			if(typeToDeserialize == null || Array.IndexOf(s_saveDataTypes, typeToDeserialize) < 0)
			{
				throw new SerializationException("Unexpected type in save data: " + typeName);
			}
			
			return typeToDeserialize;
		}
        return null;
	}
	
	/// <summary>
	/// These are the types that a Dictionary&lt;string, object&gt; of ints, floats and strings
	/// serializes into: the dictionary, its KeyValuePair array, the string comparer and the three
	/// value types.
	/// </summary>
	private static readonly Type[] s_saveDataTypes = new Type[]
	{
		typeof(Dictionary<string, object>),
		typeof(KeyValuePair<string, object>),
		typeof(KeyValuePair<string, object>[]),
		EqualityComparer<string>.Default.GetType(),
		Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[System.String]"), // the string comparer as .NET writes it
		typeof(int),
		typeof(float),
		typeof(string),
	};
}
