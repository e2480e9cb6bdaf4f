/*
 * Starts GTK, opens the main HUD window and runs the event loop until Application.Quit is called.
 */
using Gtk;

namespace HALHUD
{
	class MainClass
	{
		public static void Main (string[] args)
		{
			Application.Init ();
			HALHUD win = new HALHUD ();
            win.Show();
			Application.Run ();
		}
	}
}
