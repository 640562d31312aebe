// Stands in for the CD drive: these machines have none. The folder that the setting
// CDRIPPING_DRIVES names holds a folder per drive letter; its files, in name order, are the
// tracks of the disc inside, each raw CD audio. An empty folder is a drive with no disc.
using System;
using System.Collections.Generic;
using System.IO;

namespace CDRipping
{
	public class CDDrive
	{
		private static string Root
		{
			get { return Environment.GetEnvironmentVariable("CDRIPPING_DRIVES") ?? "."; }
		}

		private string[] tracks = new string[0];

		public CDDrive(char drive)
		{
			string folder = Path.Combine(Root, drive.ToString());
			if (Directory.Exists(folder))
			{
				tracks = Directory.GetFiles(folder);
				Array.Sort(tracks, StringComparer.Ordinal);
			}
		}

		public static List<char> GetDrives()
		{
			List<char> drives = new List<char>();
			foreach (string folder in Directory.GetDirectories(Root))
			{
				if (Path.GetFileName(folder).Length == 1) drives.Add(Path.GetFileName(folder)[0]);
			}
			drives.Sort();
			return drives;
		}

		public int TrackCount
		{
			get { return tracks.Length; }
		}

		// Bytes of the track's raw audio
		public long TrackSize(int track)
		{
			return new FileInfo(tracks[track]).Length;
		}

		public byte[] ReadTrack(int track)
		{
			return File.ReadAllBytes(tracks[track]);
		}
	}
}
