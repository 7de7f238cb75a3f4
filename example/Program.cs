/*
 * Drives the module as a native host would: registers the default exporters, fetches an exporter
 * of export type 1 for each listed report type, writes a label, header and two rows through it and
 * saves the result as .xls. It then zips those files twice, once with a password, lists each
 * archive back through SharpZipLib, and prints a measured text size and a relative path.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// A host of the module: writes one small report of each kind, packs them into a zip with a
/// password and into one without, measures a text and computes a relative path.
/// </summary>
internal static unsafe class Program
{
	/// <summary>
	/// Pairs each report type with its file name; WriteZip reuses the names, so each zip entry
	/// points at the file Main saved for it.
	/// </summary>
	private static readonly (int ReportType, string Name)[] Kinds =
	{
		(1, "element-list"), (3, "pl-list-vp"), (4, "pl-list-cp"), (5, "escape-ways"), (6, "ac-list-vp")
	};

	private static void Main(string[] args)
	{
		string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "example-output");
		Directory.CreateDirectory(folder);
		Module1.FdRegisterDefaultExporters();
		foreach ((int reportType, string name) in Kinds)
		{
			IFdReportExporter* exporter;
			// A type the registry has no kind for is reported and skipped, leaving its .xls
			// unwritten.
			if (!Module1.FdGetReporter((FdExportType)1, (FdReportType)reportType, &exporter))
			{
				Console.WriteLine("no exporter for report type " + reportType);
				continue;
			}
			string path = Path.Combine(folder, name + ".xls");
			string[][] rows = { new[] { "A1", "12.5", "3" }, new[] { "B2", "7.25", "8" } };
			Host.WriteReport(exporter, "Report " + name, new[] { "Name", "Length", "Count" }, rows, path);
			Console.WriteLine("report type " + reportType + " saved to " + path);
		}
		WriteZip(Path.Combine(folder, "reports-locked.zip"), "secret");
		WriteZip(Path.Combine(folder, "reports.zip"), null);
		int width, height;
		Module1.FdCalcStringSize("Escape ways", &width, &height, "DejaVu Sans", true, false, 10f);
		Console.WriteLine("\"Escape ways\" in DejaVu Sans bold 10pt: " + width + " x " + height);
		Console.WriteLine("from /a/b to /a/c/d.txt: " + Module1.RelativePath("/a/b", "/a/c/d.txt"));
	}

	private static void WriteZip(string path, string password)
	{
		void* zip = Host.CreateZip(path, password);
		foreach ((int _, string name) in Kinds)
		{
			Host.ZipAdd(zip, "reports/" + name + ".xls", Path.Combine(Path.GetDirectoryName(path), name + ".xls"));
		}
		Module1.CloseZip(zip);
		using (ZipFile archive = new ZipFile(path))
		{
			Console.WriteLine(path + (password == null ? "" : " (password '" + password + "')") + ":");
			foreach (ZipEntry entry in archive)
			{
				Console.WriteLine("  " + entry.Name + ", " + entry.Size + " bytes" + (entry.IsCrypted ? ", encrypted" : ""));
			}
		}
	}
}
