using System;
using System.IO;
using System.Windows.Forms;
using CDRipping;

// Plays the host program's part: shows the dialog, or hands over the track paths given.
class Example
{
	[STAThread]
	static void Main(string[] args)
	{
		Controller controller = Controller.Instance();
		controller.BasePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
		controller.OnFileCreated = delegate(string filename) { Console.WriteLine("Created " + filename); };
		controller.OnImportTrack = delegate(string filename) { Console.WriteLine("Imported " + filename); };
		Form host = new Form();
		controller.ParentWindow = host;
		// The work waits for Shown so that the host window, set as ParentWindow, is on screen
		// before the dialog or any import uses it.
		host.Shown += delegate(object sender, EventArgs e)
		{
			if (args.Length == 0) controller.Show();
			foreach (string path in args)
			{
				Console.WriteLine(path + ": " + controller.GetTrackLength(path) + " samples");
			}
			foreach (string path in args)
			{
				if (!controller.EnqueueIsAlreadyExtracting(path)) controller.AutoImportFile(path);
			}
		};
		Application.Run(host);
	}
}
