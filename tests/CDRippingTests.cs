/*
 * Tests the ripper against CDDrive's folder drives. Each test gets a fresh temporary folder in
 * which drive D holds two tracks and drive E is empty, and CDRIPPING_DRIVES is pointed at it. The
 * first three tests use CDExtractor directly. The last two drive Controller through Host, which
 * runs the test's setup on an STA thread with a message loop and returns the paths reported to
 * OnImportTrack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CDRipping;
using Xunit;

// One class, so that no two tests share Controller or the drive setting at once
public class CDRippingTests
{
	private string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	// Drive D holds a disc of two tracks, of 4 and 8 bytes; drive E is empty
	public CDRippingTests()
	{
		Directory.CreateDirectory(Path.Combine(folder, "D"));
		Directory.CreateDirectory(Path.Combine(folder, "E"));
		File.WriteAllBytes(Path.Combine(folder, "D", "01.raw"), new byte[] { 1, 2, 3, 4 });
		File.WriteAllBytes(Path.Combine(folder, "D", "02.raw"), new byte[] { 5, 6, 7, 8, 9, 10, 11, 12 });
		// The variable is process-wide, so CDDrive reads this folder on every thread of the test,
		// including Host's.
		Environment.SetEnvironmentVariable("CDRIPPING_DRIVES", folder);
	}

	[Fact]
	public void GetTrackFromPath()
	{
		CDExtractor.TrackId trackId = CDExtractor.GetTrackFromPath("d:/TRACK02.cda");
		Assert.Equal('D', trackId.drive);
		// "d:/TRACK02.cda" gives upper-case D and zero-based track 1; a .wav extension and track
		// 00 are both refused by the pattern.
		Assert.Equal(1, trackId.trackNumber);
		Assert.Null(CDExtractor.GetTrackFromPath(@"D:\Track02.wav"));
		Assert.Null(CDExtractor.GetTrackFromPath(@"D:\Track00.cda"));
	}

	[Fact]
	public void ExtractBatch()
	{
		CDExtractor extractor = new CDExtractor();
		List<string> calls = new List<string>();
		extractor.FinishedExtracting = delegate(int track, string filename, bool success) { calls.Add(track + " " + success); };
		extractor.FinishedExtraction = delegate() { calls.Add("end"); };
		Assert.True(extractor.CDOpen('D'));
		extractor.TracksToImport[1] = Path.Combine(folder, "2.wav");
		// Track 0's folder does not exist, so File.Create fails and its callback reports False,
		// while track 1 is still written. The callbacks come in track order, not insertion order.
		extractor.TracksToImport[0] = Path.Combine(folder, "missing", "1.wav");
		extractor.ExtractBatch();
		Assert.Equal(new string[] { "0 False", "1 True", "end" }, calls);
		// RIFF, size, WAVE, fmt , 16, PCM, 2 channels, 44100 Hz, bytes a second, 4, 16 bits, data, size
		Assert.Equal("524946462C00000057415645666D74201000000001000200" + "44AC000010B102000400100064617461080000000506070809" + "0A0B0C",
			BitConverter.ToString(File.ReadAllBytes(Path.Combine(folder, "2.wav"))).Replace("-", ""));
	}

	[Fact]
	public void GetTrackLength()
	{
		CDExtractor extractor = new CDExtractor();
		extractor.CDOpen('D');
		// Track 2's 8 bytes are 2 frames of 4 bytes. A third track on D and the empty drive E both
		// give 0.
		Assert.Equal(2, extractor.GetTrackLength(@"D:\Track02.cda"));
		Assert.Equal(0, extractor.GetTrackLength(@"D:\Track03.cda"));
		Assert.Equal(0, extractor.GetTrackLength(@"E:\Track01.cda"));
		Assert.Equal(2, extractor.TrackCount);
	}

	// Plays the host on an STA thread, its message loop running until the dialog closes
	private List<string> Host(ThreadStart start)
	{
		List<string> imported = new List<string>();
		Controller controller = Controller.Instance();
		controller.BasePath = folder + Path.DirectorySeparatorChar;
		controller.OnFileCreated = delegate(string filename) { };
		controller.OnImportTrack = delegate(string filename) { imported.Add(filename); };
		Thread thread = new Thread(delegate()
		{
			start();
			// start must have opened a form; the message loop runs on this thread until that form
			// closes.
			Application.Run(Application.OpenForms[0]);
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.IsBackground = true;
		thread.Start();
		// The 30-second bound catches a hang, and as a background thread a stuck loop does not
		// keep the process from exiting.
		Assert.True(thread.Join(30000));
		return imported;
	}

	[Fact]
	public void ImportSelectedTracks()
	{
		List<string> imported = Host(delegate()
		{
			Controller.Instance().Show();
			Form dialog = Application.OpenForms[0];
			ListBox tracks = dialog.Controls.OfType<ListBox>().Single();
			tracks.SetSelected(0, true);
			tracks.SetSelected(1, true);
			dialog.Controls.OfType<Button>().Single(button => button.Text == "Import").PerformClick();
		});
		Assert.Equal(new string[] { Path.Combine(folder, "AudioCDTrack1.wav"), Path.Combine(folder, "AudioCDTrack2.wav") }, imported);
		// A 44-byte header plus track 2's 8 bytes gives 52.
		Assert.Equal(52, new FileInfo(imported[1]).Length);

		// The user closes the dialog before the extraction's callbacks reach it; the next extraction can still start
		ManualResetEvent closed = new ManualResetEvent(false);
		Host(delegate()
		{
			// OnFileCreated blocks until the dialog is disposed, so the queued Close runs before
			// the extraction's callbacks can reach the dialog.
			Controller.Instance().OnFileCreated = delegate(string filename) { closed.WaitOne(); };
			Controller.Instance().Show();
			Form dialog = Application.OpenForms[0];
			dialog.Disposed += delegate(object sender, EventArgs e) { closed.Set(); };
			dialog.Controls.OfType<ListBox>().Single().SetSelected(0, true);
			dialog.Controls.OfType<Button>().Single(button => button.Text == "Import").PerformClick();
			dialog.BeginInvoke(new MethodInvoker(dialog.Close));
		});
		// Polls for up to 30 seconds until the controller reports a nonzero length for track 1
		// again.
		Assert.True(SpinWait.SpinUntil(delegate() { return Controller.Instance().GetTrackLength(@"D:\Track01.cda") > 0; }, 30000));
	}

	[Fact]
	public void AutoImportFile()
	{
		List<string> imported = Host(delegate()
		{
			foreach (string path in new string[] { @"D:\Track02.cda", @"D:\Track01.cda" })
			{
				// Track 2 is requested before track 1, and the imported paths follow that order.
				if (!Controller.Instance().EnqueueIsAlreadyExtracting(path)) Controller.Instance().AutoImportFile(path);
			}
		});
		Assert.Equal(new string[] { Path.Combine(folder, "AudioCDTrack2.wav"), Path.Combine(folder, "AudioCDTrack1.wav") }, imported);
		// Track 1's 4 bytes plus the 44-byte header give 48; track 2's 8 bytes give 52.
		Assert.Equal(48, new FileInfo(imported[1]).Length);
		Assert.Equal(52, new FileInfo(imported[0]).Length);
	}
}
