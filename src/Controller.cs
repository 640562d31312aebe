using System;
using System.Collections.Generic;

namespace CDRipping
{
	/// <summary>
	/// Provides logic for which files to extract from a multiple-track CD
	/// and what names to assign them.
	/// </summary>
	public class Controller
	{
		/// <summary>
		/// Lazily creates the single shared controller; the private constructor keeps this the only
		/// way to get one.
		/// </summary>
		public static Controller Instance()
		{
			if(_instance == null)
			{
				_instance = new Controller();
			}
			return _instance;
		}

		private static Controller _instance = null;

		Queue<string> queuedTracks = new Queue<string>();
		private CDExtractor extractor;

		// keep track of dialog if one has been displayed
		private CDRipperDialog cdDialog = null;

		// Used for serializing extractions
		private bool anyExtractionError = false;
		private bool extracting = false;

		public delegate void FileCreatedDelegate(string filename);
		public FileCreatedDelegate OnFileCreated = null;

		public delegate void ImportTrackDelegate(string filename);
		public ImportTrackDelegate OnImportTrack = null;

		private Controller()
		{
			extractor = new CDExtractor();
			extractor.FinishedExtracting = new CDExtractor.FinishedExtractingDelegate(OnFinishedExtracting);

			// to serialize extraction
			extractor.FinishedExtraction = new CDExtractor.VoidDelegate(OnFinishedExtraction);
		}

		private void OnFinishedExtracting( int track, string filename, bool success )
		{
			// Notify UI
			OnFileCreated(filename);

			// Only successful extractions into the work folder are handed to the host; files saved
			// under a user-chosen name are not.
			if (success && this.importingIntoSylenex)
			{
				// Null once the user has closed the dialog, which may happen while this thread
				// waits on it, so it is read again before each use.
				CDRipperDialog dialog = cdDialog;
				if (OnImportTrack != null && dialog != null)
				{	
					// This handler runs on the extraction thread, so the host callback is
					// marshalled to the dialog's UI thread and waited for.
					dialog.Invoke(OnImportTrack,new object[]{filename});
				}
				dialog = cdDialog;
				if (dialog != null)
				{
					dialog.BeginInvoke(new VoidDelegate(dialog.UpdateVisualControls));
				}
			}
			if (!success)
			{
				anyExtractionError = true;
			}
		}


		private delegate void VoidDelegate();

		// if any yet-to-be-extracted-tracks are queued up, run an auto extraction
		// on these tracks synchronously (the event handler is called on a background thread)
		// if no error has occurred. otherwise close the cddialog if the dialog is still open
		private void OnFinishedExtraction()
		{
			// After a failed track the queued paths stay queued and the dialog stays open; only
			// the busy flag is cleared.
			if (!anyExtractionError)
			{
				lock(this)
				{
					// Null once the user has closed the dialog; queued paths then wait for a later batch
					CDRipperDialog dialog = cdDialog;
					if (queuedTracks.Count > 0 && dialog != null)
					{
						// One queued path is started per finished batch; the rest wait for later
						// batches.
						dialog.BeginInvoke(new AutoImportDelegate(AutoImportFile),new object[]{queuedTracks.Dequeue()});
					}
					else
						if (!Testing && dialog != null)
					{
						dialog.BeginInvoke(new VoidDelegate(dialog.Close));
					}
					extracting = false;
				}
			}
			else
			{
				extracting = false;
			}
		}

		/// <summary>
		/// Returns true when the path was queued behind a running extraction and false when nothing
		/// was queued. The shared lock with OnFinishedExtraction keeps a path from being queued
		/// between its queue check and its flag reset.
		/// </summary>
		public bool EnqueueIsAlreadyExtracting(string filePath)
		{
			lock(this)
			{
				if (extracting) 
				{
					queuedTracks.Enqueue(filePath);
				}
				return extracting;
			}
		}


		private delegate void AutoImportDelegate(string filename);


		private System.Windows.Forms.IWin32Window parentWindow = null;

		public System.Windows.Forms.IWin32Window ParentWindow
		{
			get { return parentWindow; }
			set { parentWindow = value; }
		}

		public string BasePath = "";

		public void Show()
		{
			Show(true);
		}

		// Allow explicitly turning off auto opening when a CD is inserted
		public void Show(bool autoOpen)
		{
			// Make dialog if it doesn't exist
			if(cdDialog == null)
			{
				cdDialog = new CDRipperDialog();
				cdDialog.ImportSelected = new CDRipperDialog.ImportSelectedDelegate(ImportSelected);
				cdDialog.Init(extractor);
				cdDialog.Disposed += new EventHandler(cdDialog_Disposed);
			}

			cdDialog.ReInitialize();
			if(!cdDialog.Visible)
			{
				if(Testing)
				{
					// Application.Run blocks until the dialog closes.
					System.Windows.Forms.Application.Run(cdDialog);
				}
				else
				{
					cdDialog.Show( this.ParentWindow );
				}
			}

			if(!Testing)
			{
				cdDialog.AutoOpenCD = autoOpen;
			}
		}

		/// <summary>
		/// Lets the next Show build a fresh dialog.
		/// </summary>
		private void cdDialog_Disposed(object sender, EventArgs e)
		{
			cdDialog = null;
		}


		public void AutoImportFile(string filePath)
		{
			CDExtractor.TrackId trackId = CDExtractor.GetTrackFromPath(filePath);
			// Paths that don't name a CD track, or whose drive can't be opened, are ignored.
			if (trackId == null) return;
			Show(false);
			if (!extractor.CDOpen(trackId.drive)) return;
			List<int> tracksToImport = new List<int>();
			tracksToImport.Add(trackId.trackNumber);

			ImportSelected(true,tracksToImport);
		}

		bool importingIntoSylenex = false;

		public bool Testing = false;

		/// <summary>
		/// Used for normal output mode, when writing files directly to user-chosen
		/// location and with user-chosen name.
		/// </summary>
		/// <param name="basename"></param>
		/// <param name="order"></param>
		/// <returns></returns>
		private string InventNewFilename(string basename, int order)
		{
			// E.g. "mix.wav" with order 3 gives "mix3.wav", then "mix3_1.wav", "mix3_2.wav" while
			// those exist.
			string newName = FileNames.RemoveExtension(basename) + order + FileNames.GetExtension(basename);

			// See if we might have to rename this file
			int ext = 1;
			while (System.IO.File.Exists(newName))
			{
				newName = FileNames.RemoveExtension(basename) + order + "_" + ext++ + FileNames.GetExtension(basename);
			}
			return newName;
		}

		/// <summary>
		/// Used for importing directly into n-Track's "Cut & Paste" area.
		/// </summary>
		/// <param name="importIntoSylenex"></param>
		private void ImportSelected(bool importIntoSylenex )
		{
			ImportSelected(importIntoSylenex,cdDialog.GetSelectedTracks());
		}
		private void ImportSelected(bool importIntoSylenex, List<int> tracksToImport )
		{
			this.importingIntoSylenex = importIntoSylenex;
			// An empty selection does nothing further.
			if (tracksToImport.Count <= 0) return;
			
			// See how many tracks are to be extracted
			bool multitrack = tracksToImport.Count > 1;
			

			// If the user wants to write directly to files, then
			// show the user a save-as dlg
			string newFileName = "";
			if(!importIntoSylenex)
			{
				// If multiple tracks, select first track as base filename
				if (!multitrack)
				{
					// Track numbers are zero-based, so track 4 is suggested as "track05.wav".
					int order = tracksToImport[0] + 1;
					newFileName = System.String.Format("track{0:00}.wav",order);
				}
				else
				{
					newFileName = "track.wav";
				}

				// Cancelling the save dialog aborts the whole batch.
				if (!cdDialog.GetSaveFilename(ref newFileName))
				{
					return;
				}
			}


			//
			// Compile a dictionary with all the files which need
			// to be extracted in this batch, ordered by track number
			//
			Dictionary<int, string> tracksToExtract = new Dictionary<int, string>();
			// A track listed twice makes Dictionary.Add throw.
			foreach (int track in tracksToImport)
			{
				string extractTrackTo;
				
				// Calculate destination filename
				if(!importIntoSylenex)
				{
					// If multiple tracks, select first track as base filename
					if (multitrack)
					{
						extractTrackTo = InventNewFilename(newFileName,track+1);
					}
					else
					{
						extractTrackTo = newFileName;
					}
				}
				else
				{
					// If importing into n-Track, don't want to the user to select
					// a save-as filename nor even to want to see the file, so just
					// invent the filename.
					extractTrackTo = InventNewFilename(this.BasePath + "AudioCDTrack.wav",track+1);
				}

				// Enqueue extraction
				tracksToExtract.Add(track,extractTrackTo);
			}

			// Set the extractor with the tracks to extract next in the
			// background extraction thread
			extractor.TracksToImport = tracksToExtract;
			// Cleared per batch so OnFinishedExtraction sees only this batch's failures.
			anyExtractionError = false;

			// Run extractor
			extracting = true;
			// Completion callbacks arrive on this new thread.
			new System.Threading.Thread(new System.Threading.ThreadStart(extractor.ExtractBatch)).Start();
		}

		public long GetTrackLength (string filePath)
		{
			// Reports 0 while an extraction is running.
			if (extracting) return 0;
			return extractor.GetTrackLength(filePath);
		}

	}
}
