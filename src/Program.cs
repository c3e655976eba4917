/*
 * Starts the terminal UI, using the alternate main form when any command-line argument is given.
 */
using System;
using System.Windows.Forms;
using System.Net;

namespace TaxiTerminal
{
	static class Program
	{
		[MTAThread]
		static void Main(string[] args)
		{
			ServicePointManager.Expect100Continue = false;
			Application.Run(args.Length > 0 ? (Form)new MainFormAlt() : new MainForm());
			
		}
	}
}
