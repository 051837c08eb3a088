using System;
using System.Windows.Forms;

namespace EX1000CalibrationConverter
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Visual styles must be enabled before any control is created.
			Application.EnableVisualStyles();
			// Must run before the first window is created, otherwise it throws.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Converter());
		}
	}
}
