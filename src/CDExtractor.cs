using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CDRipping
{
	/// <summary>
	/// Reads the tracks of an audio CD and writes them as WAV files. Track numbers are zero-based.
	/// </summary>
	public class CDExtractor
	{
		public class TrackId
		{
			public char drive;
			public int trackNumber;
		}

		public delegate void FinishedExtractingDelegate(int track, string filename, bool success);
		public FinishedExtractingDelegate FinishedExtracting = null;

		public delegate void VoidDelegate();
		public VoidDelegate FinishedExtraction = null;

		// Destination file of each track of the next batch
		public Dictionary<int, string> TracksToImport = new Dictionary<int, string>();

		private CDDrive drive = null;

		/// <summary>
		/// "D:\Track01.cda" gives drive 'D' and track 0; any other path gives null.
		/// </summary>
		public static TrackId GetTrackFromPath(string path)
		{
			Match match = Regex.Match(path, @"^([a-z]):[\\/]track(0[1-9]|[1-9]\d)\.cda$", RegexOptions.IgnoreCase);
			if (!match.Success) return null;
			TrackId trackId = new TrackId();
			trackId.drive = char.ToUpper(match.Groups[1].Value[0]);
			trackId.trackNumber = int.Parse(match.Groups[2].Value) - 1;
			return trackId;
		}

		public List<char> GetDrives()
		{
			return CDDrive.GetDrives();
		}

		// True when the drive holds a disc with tracks
		public bool CDOpen(char drive)
		{
			this.drive = new CDDrive(drive);
			return TrackCount > 0;
		}

		public int TrackCount
		{
			get { return drive == null ? 0 : drive.TrackCount; }
		}

		// Length in sample frames of a track of the open disc
		public long GetTrackLength(int track)
		{
			return GetTrackLength(drive, track);
		}

		public long GetTrackLength(string filePath)
		{
			TrackId trackId = GetTrackFromPath(filePath);
			return trackId == null ? 0 : GetTrackLength(new CDDrive(trackId.drive), trackId.trackNumber);
		}

		private static long GetTrackLength(CDDrive drive, int track)
		{
			try
			{
				return drive.TrackSize(track) / 4;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Writes each track of TracksToImport, in track order, from the open disc to its WAV file.
		/// </summary>
		public void ExtractBatch()
		{
			CDDrive batchDrive = drive;
			Dictionary<int, string> batch = TracksToImport;
			List<int> tracks = new List<int>(batch.Keys);
			tracks.Sort();
			foreach (int track in tracks)
			{
				bool success = true;
				try
				{
					byte[] samples = batchDrive.ReadTrack(track);
					using (BinaryWriter writer = new BinaryWriter(File.Create(batch[track])))
					{
						// RIFF header of 44 bytes: PCM, 2 channels, 44100 Hz, 16 bits
						writer.Write("RIFF".ToCharArray());
						writer.Write(36 + samples.Length);
						writer.Write("WAVEfmt ".ToCharArray());
						writer.Write(16);
						writer.Write((short)1);
						writer.Write((short)2);
						writer.Write(44100);
						writer.Write(44100 * 4);
						writer.Write((short)4);
						writer.Write((short)16);
						writer.Write("data".ToCharArray());
						writer.Write(samples.Length);
						writer.Write(samples);
					}
				}
				catch (Exception)
				{
					success = false;
				}
				FinishedExtracting(track, batch[track], success);
			}
			FinishedExtraction();
		}
	}
}
