/*
 * Builds a window with a drive list, a multi-select track list and Import and Save buttons, backed
 * by a CDExtractor that Init must supply before ReInitialize or any drive selection. Picking a
 * drive reopens it and fills the list with each track's number and minutes:seconds. While
 * AutoOpenCD is on, a timer tick does the same whenever the list is empty. The buttons only raise
 * ImportSelected, true for Import and false for Save; its handler can read GetSelectedTracks and
 * ask GetSaveFilename for a path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CDRipping
{
	/// <summary>
	/// Lists the tracks of the disc in the chosen drive and lets the user import or save them.
	/// </summary>
	public class CDRipperDialog : Form
	{
		public delegate void ImportSelectedDelegate(bool importIntoSylenex);
		/// <summary>
		/// Both button clicks call this without a null check, so it must be set before the dialog
		/// is shown.
		/// </summary>
		public ImportSelectedDelegate ImportSelected = null;

		private CDExtractor extractor;
		private ComboBox drives = new ComboBox();
		private ListBox tracks = new ListBox();
		private Button importButton = new Button();
		private Button saveButton = new Button();

		// Looks for a disc coming into the selected drive; Windows' device-change message never
		// reaches a program under Mono.
		private Timer timer = new Timer();

		public CDRipperDialog()
		{
			Text = "Audio CD";
			drives.DropDownStyle = ComboBoxStyle.DropDownList;
			drives.Dock = DockStyle.Top;
			tracks.Dock = DockStyle.Fill;
			tracks.SelectionMode = SelectionMode.MultiExtended;
			importButton.Text = "Import";
			importButton.Dock = DockStyle.Bottom;
			saveButton.Text = "Save as...";
			saveButton.Dock = DockStyle.Bottom;
			// The track list comes first in the collection, so it is docked last and fills what
			// the drive list and buttons leave.
			Controls.AddRange(new Control[] { tracks, drives, importButton, saveButton });

			drives.SelectedIndexChanged += delegate(object sender, EventArgs e) { OpenCD(); };
			tracks.SelectedIndexChanged += delegate(object sender, EventArgs e) { UpdateVisualControls(); };
			importButton.Click += delegate(object sender, EventArgs e) { ImportSelected(true); };
			saveButton.Click += delegate(object sender, EventArgs e) { ImportSelected(false); };
			timer.Interval = 1000;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				// Only an empty list is retried, so a listed disc is not reread every second while
				// an empty drive keeps being polled.
				if (tracks.Items.Count == 0) OpenCD();
			};
			Disposed += delegate(object sender, EventArgs e) { timer.Dispose(); };
		}

		public void Init(CDExtractor extractor)
		{
			this.extractor = extractor;
		}

		public bool AutoOpenCD
		{
			get { return timer.Enabled; }
			set { timer.Enabled = value; }
		}

		public void ReInitialize()
		{
			drives.Items.Clear();
			foreach (char drive in extractor.GetDrives())
			{
				drives.Items.Add(drive);
			}
			// Choosing a drive opens it
			if (drives.Items.Count > 0) drives.SelectedIndex = 0;
			else OpenCD();
		}

		// Opens the selected drive and lists its tracks
		private void OpenCD()
		{
			tracks.Items.Clear();
			if (drives.SelectedItem != null && extractor.CDOpen((char)drives.SelectedItem))
			{
				for (int track = 0; track < extractor.TrackCount; track++)
				{
					// Lengths are sample frames, so dividing by 44100 gives whole seconds:
					// 10,584,000 frames gives 240, shown as "Track 01   4:00".
					long seconds = extractor.GetTrackLength(track) / 44100;
					tracks.Items.Add(String.Format("Track {0:00}   {1}:{2:00}", track + 1, seconds / 60, seconds % 60));
				}
			}
			UpdateVisualControls();
		}

		public void UpdateVisualControls()
		{
			// Both buttons are enabled only while at least one track is selected.
			importButton.Enabled = saveButton.Enabled = tracks.SelectedIndices.Count > 0;
		}

		public List<int> GetSelectedTracks()
		{
			List<int> selected = new List<int>();
			foreach (int track in tracks.SelectedIndices)
			{
				selected.Add(track);
			}
			// Sorting gives ascending zero-based track numbers whatever order the user selected
			// them in.
			selected.Sort();
			return selected;
		}

		public bool GetSaveFilename(ref string filename)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "WAV files (*.wav)|*.wav";
				dialog.FileName = filename;
				// On cancel, filename keeps the value passed in and false is returned.
				if (dialog.ShowDialog(this) != DialogResult.OK) return false;
				filename = dialog.FileName;
				return true;
			}
		}
	}
}
