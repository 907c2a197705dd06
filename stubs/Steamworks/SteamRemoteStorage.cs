// Stand-in for Steamworks' SteamRemoteStorage: a small working replacement that keeps each file
// in the folder SteamRemoteStorage/ under the working folder instead of the cloud.
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		static string PathOf(string pchFile)
		{
			return Path.Combine(Path.GetFullPath("SteamRemoteStorage"), Path.GetFileName(pchFile));
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if(pvData == null || cubData < 0 || cubData > pvData.Length) return false;
			Directory.CreateDirectory(Path.GetDirectoryName(PathOf(pchFile)));
			using(FileStream file = File.Create(PathOf(pchFile)))
			{
				file.Write(pvData, 0, cubData);
			}
			return true;
		}

		public static int GetFileSize(string pchFile)
		{
			FileInfo info = new FileInfo(PathOf(pchFile));
			return info.Exists ? (int)info.Length : 0;
		}

		public static int FileRead(string pchFile, byte[] pubDataToBeRead, int cubDataToRead)
		{
			if(!File.Exists(PathOf(pchFile))) return 0;
			byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
			int count = Math.Min(Math.Min(bytes.Length, cubDataToRead), pubDataToBeRead.Length);
			Array.Copy(bytes, pubDataToBeRead, count);
			return count;
		}
	}
}
