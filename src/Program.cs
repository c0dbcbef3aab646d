using System;
using System.Windows.Forms;

namespace PLoader
{
	static class Program
	{
		// The startup form, as the Visual Basic application framework ran it.
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
