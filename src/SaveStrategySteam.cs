/*
 * Builds the same layout as SaveStrategyFile (a plain version followed by an encrypted
 * dictionary), but in memory, and moves the bytes through Steam remote storage under m_path. The
 * dictionary, key access and getters are inherited, so only Save and Load differ. When Steam
 * fails, each method logs in debug builds and falls back to the base class, which uses a local
 * file at the same path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using Steamworks;

public class SaveStrategySteam : SaveStrategyFile
{
	public override bool Save()
	{
		bool saved = false;
		MemoryStream file = null;
		
		try
		{
			file = new MemoryStream();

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
			encryptedStream.Close();
			
			// MemoryStream.ToArray still returns the contents after the stream is closed.
			file.Close();
			
			//Convert to bytes and send to steam remote storage
			byte[] bytes = file.ToArray();
			// A false result sets m_log, and the fallback below then writes the local file
			// instead.
			saved = SteamRemoteStorage.FileWrite(m_path, bytes, bytes.Length);
			
			if(saved == false)
			{
				m_log = "Failed to write to file";
			}
        }
		catch (Exception e)
		{
			// An exception leaves saved false, so it also reaches the fallback below.
			if(Debug.isDebugBuild)Debug.Log(e.ToString());
		}
		finally
		{
			if(file != null)
			{
				file.Close();
			}
		}
		
		if(saved == false)
		{
			if(Debug.isDebugBuild)Debug.Log("Failed to Load Savegame from Steam Remote Storage: " + m_log.ToString() + "\n" + " Attempting basic standard file load instead.");
			// A save refused by Steam can therefore end up as a local file at m_path.
			saved = base.Save();
		}
		
		return saved;
	}

	public override bool Load()
	{
		bool load_success = false;
		
		if(string.IsNullOrEmpty(m_path) == true)
		{
			return load_success;
		}
		
		MemoryStream file = null;
		
		try
		{
			// A size of 0 or less is treated as file not found.
			int bytes = SteamRemoteStorage.GetFileSize(m_path);
			
			load_success = (bytes > 0);
			if(load_success == false)
			{
				m_log = "File Not Found";
			}
			
			byte[] data = null;
			if(load_success)
			{
				data = new byte[bytes];
				int read = SteamRemoteStorage.FileRead(m_path, data, bytes);
				
				load_success = (read > 0);
				if(load_success == false)
				{
					m_log = "Failed to read file";
				}
			}
			
			if(load_success)
			{
				// This is reset so that the flag ends up true only after a dictionary with an
				// accepted version has been decoded.
				load_success = false;
				
				file = new MemoryStream(data);
	            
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
				
				// The plain version is read from the buffer first, and the decrypting stream then
				// continues from that position.
				if(version >= VERSION_REQUIRED)
				{
					//Encrypted content
					m_data = bf.Deserialize(decryptedStream) as Dictionary<string, object>;
	
					load_success = true;
				}
				else
				{
					load_success = false;
					
					m_log = "Incompatible save version. Required: " + VERSION_REQUIRED + ", Found: " + version;
				}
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
		
		if(load_success == false)
		{
			if(Debug.isDebugBuild)Debug.Log("Failed to Load Savegame from Steam Remote Storage: " + m_log.ToString() + "\n" + " Attempting basic standard file load instead.");
			// Any failure above, including a missing Steam file, retries from the local file; the
			// base result replaces this one, and a base failure overwrites m_log.
			load_success = base.Load();
		}
		
		return load_success;
	}
}
