// The start: the host's part and no more.
using System;

namespace Example {
	public static class Program {
		/// <summary>
		/// Creates the report plug-in, prints its name and runs it, as the host does.
		/// </summary>
		[STAThread]
		public static void Main() {
			SheetReport.SheetReport report = new SheetReport.SheetReport();
			Console.WriteLine(report.GetName());
			report.Run(null);
		}
	}
}
