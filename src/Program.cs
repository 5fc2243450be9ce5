/*
 * Starts the program with FormMain as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace SyncLastFiles
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new FormMain());
		}
	}
}
