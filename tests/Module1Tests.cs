/*
 * Checks the module's start-up and unload, the exporter registry and the workbooks its exporters
 * write, the zip writer with and without a password, and text measuring and relative paths. Host
 * and Module1 are called directly, and the results are checked by reading them back with NPOI,
 * SharpZipLib and System.IO.Compression. Each report test registers the default exporters before
 * it asks for one. The zip tests build real archives in the temp folder from two files written
 * first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

// The module start's exit work and the registry are process-wide: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleStartTests
{
	[Fact]
	public void StartRegistersTheRegistryCleanupAndDomainUnloadRunsItOnce()
	{
		// Module start must already have run once, before any test body.
		Assert.Equal(1, Module1.initialized);
		void** begin = (void**)Module1.DecodePointer(Module1.__onexitbegin_m);
		void** end = (void**)Module1.DecodePointer(Module1.__onexitend_m);
		// Exactly one exit entry is registered; the list bounds are stored encoded, so both are
		// decoded first.
		Assert.Equal(1, end - begin);
		Assert.True(Module1.DecodePointer(*begin) == (delegate*<void>)&Module1.DestroyExporterFactory);
		Module1.FdRegisterDefaultExporters();
		// The first unload after registering empties the registry. The second leaves it filled,
		// which shows the cleanup runs only once.
		Module1.DomainUnload(null, EventArgs.Empty);
		Assert.True(Module1.exporterFactory._classInfos._Mypair._Myfirst == null);
		Module1.FdRegisterDefaultExporters();
		Module1.DomainUnload(null, EventArgs.Empty);
		Assert.True(Module1.exporterFactory._classInfos._Mypair._Myfirst != null);
	}
}

public unsafe class ReportExportTests
{
	[Fact]
	public void RegistryHandsOutTheKindThatSupportsTheTypeAndReport()
	{
		Module1.FdRegisterDefaultExporters();
		IFdReportExporter* exporter;
		// Export type 4 is refused, and so is report 2 under export type 1.
		Assert.False(Module1.FdGetReporter((FdExportType)4, (FdReportType)1, &exporter));
		Assert.False(Module1.FdGetReporter((FdExportType)1, (FdReportType)2, &exporter));
		Assert.True(Module1.FdGetExporter((FdExportType)1, &exporter));
		Assert.True(exporter->Begin == (delegate*<FdElemListXLSBase*, bool>)&Module1.ElemListBegin);
		// Report 5 gets its own Begin but the shared XLS End.
		Assert.True(Module1.FdGetReporter((FdExportType)1, (FdReportType)5, &exporter));
		Assert.True(exporter->Begin == (delegate*<FdEscapeWaysXLSBase*, bool>)&Module1.EscapeWaysBegin);
		Assert.True(exporter->End == (delegate*<FdXLSExporter*, bool>)&Module1.XLSEnd);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(3)]
	[InlineData(4)]
	[InlineData(5)]
	[InlineData(6)]
	public void EachKindWritesLabelHeaderAndRowsToAWorkbook(int reportType)
	{
		Module1.FdRegisterDefaultExporters();
		IFdReportExporter* exporter;
		Assert.True(Module1.FdGetReporter((FdExportType)1, (FdReportType)reportType, &exporter));
		string path = Path.Combine(Path.GetTempPath(), "Module1.Tests-" + reportType + ".xls");
		// The rows are ragged: the first has 2 cells and the second has 3, under a 3-column
		// header.
		string[][] rows = { new[] { "1", "2" }, new[] { "4", "5", "6" } };
		Assert.True(Host.WriteReport(exporter, "Label", new[] { "A", "B", "C" }, rows, path));
		using (FileStream stream = File.OpenRead(path))
		{
			ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
			Assert.Equal("Label", sheet.GetRow(0).GetCell(0).StringCellValue);
			// Row 0 holds the label merged across the header's width, row 1 the header, and rows 2
			// and 3 the data.
			Assert.Equal("A1:C1", sheet.GetMergedRegion(0).FormatAsString());
			// Header cells carry a medium top border, while data cells (row 3) carry thin borders.
			Assert.Equal(BorderStyle.Medium, sheet.GetRow(1).GetCell(2).CellStyle.BorderTop);
			Assert.Equal("C", sheet.GetRow(1).GetCell(2).StringCellValue);
			Assert.Equal(BorderStyle.Thin, sheet.GetRow(3).GetCell(2).CellStyle.BorderLeft);
			Assert.Equal("6", sheet.GetRow(3).GetCell(2).StringCellValue);
		}
	}
}

public unsafe class ZipTests
{
	[Fact]
	public void ArchiveKeepsTheFilesAndOpensOnlyWithItsPassword()
	{
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Module1.Tests-zip")).FullName;
		byte[] text = System.Text.Encoding.UTF8.GetBytes("label;header;rows\n");
		// 70000 bytes is more than ZipAddInternal's 16384-byte buffer, so it is written in 5
		// reads: 4 × 16384 = 65536, plus 4464.
		byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
		File.WriteAllBytes(Path.Combine(folder, "a.txt"), text);
		File.WriteAllBytes(Path.Combine(folder, "b.bin"), data);
		string locked = WriteZip(folder, "locked.zip", "secret");
		string open = WriteZip(folder, "open.zip", null);
		using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(locked))
		{
			zip.Password = "secret";
			Assert.Equal(data, Read(zip.GetInputStream(zip.GetEntry("data/b.bin"))));
			zip.Password = "wrong";
			// With the wrong password, reading the encrypted entry throws instead of returning
			// data.
			Assert.Throws<ZipException>(() => Read(zip.GetInputStream(zip.GetEntry("docs/a.txt"))));
		}
		using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(open))
		{
			// The missing file added no entry, and the entries keep the order they were added in.
			Assert.Equal(new[] { "docs/a.txt", "data/b.bin" }, zip.Entries.Select(entry => entry.FullName));
			Assert.Equal(text, Read(zip.GetEntry("docs/a.txt").Open()));
		}
	}

	private static string WriteZip(string folder, string name, string password)
	{
		string path = Path.Combine(folder, name);
		void* zip = Host.CreateZip(path, password);
		Assert.Equal(0u, Host.ZipAdd(zip, "docs/a.txt", Path.Combine(folder, "a.txt")));
		// ZipAddInternal returns ZR_NOFILE (0x200) before PutNextEntry, so nothing is written for
		// the missing file.
		Assert.NotEqual(0u, Host.ZipAdd(zip, "data/missing.bin", Path.Combine(folder, "missing.bin")));
		Assert.Equal(0u, Host.ZipAdd(zip, "data/b.bin", Path.Combine(folder, "b.bin")));
		// CloseZip disposes the ZipOutputStream, which writes the central directory the readers
		// above need.
		Module1.CloseZip(zip);
		return path;
	}

	private static byte[] Read(Stream stream)
	{
		using (MemoryStream copy = new MemoryStream())
		{
			stream.CopyTo(copy);
			// The given entry stream is closed after copying, so callers pass it without a using.
			stream.Dispose();
			return copy.ToArray();
		}
	}
}

public unsafe class TextAndPathTests
{
	[Fact]
	public void LongerTextMeasuresWiderAndBoldNotNarrower()
	{
		int shortWidth, longWidth, boldWidth, height;
		Assert.True(Module1.FdCalcStringSize("Exit", &shortWidth, &height, "DejaVu Sans", false, false, 10f));
		Module1.FdCalcStringSize("Exit ways of floor 2", &longWidth, &height, "DejaVu Sans", false, false, 10f);
		Module1.FdCalcStringSize("Exit ways of floor 2", &boldWidth, &height, "DejaVu Sans", true, false, 10f);
		Assert.True(longWidth > shortWidth);
		Assert.True(boldWidth >= longWidth);
		Assert.True(height > 0);
		// Sizes count 3.125 units to the digit "0", so the digit itself measures 3 (cut to an int) each way.
		Module1.FdCalcStringSize("0", &shortWidth, &height, "DejaVu Sans", false, false, 10f);
		Assert.Equal(3, shortWidth);
		Assert.Equal(3, height);
	}

	[Fact]
	public void RelativePathStepsUpFromTheDirectoryAndNeedsACommonBase()
	{
		// With or without a trailing slash, the directory gives the same result, and separators
		// come out as backslashes.
		Assert.Equal("..\\c\\d.txt", Module1.RelativePath("/a/b", "/a/c/d.txt"));
		Assert.Equal("..\\c\\d.txt", Module1.RelativePath("/a/b/", "/a/c/d.txt"));
		// Two relative paths with no common base throw.
		Assert.Throws<ArgumentException>(() => Module1.RelativePath("a/b", "c/d.txt"));
	}
}
