using System;
using System.Windows.Forms;
using System.Net;

namespace TaxiTerminal
{
	static class Program
	{
		[MTAThread]
		static void Main()
		{
			// Requests send their body at once instead of waiting for a 100-Continue reply.
			ServicePointManager.Expect100Continue = false;
			Application.Run(new MainForm());
			
		}
	}
}
