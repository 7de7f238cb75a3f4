using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The host's part: std::string values and vectors of them, built in unmanaged memory as a native
/// caller builds them, and a report written through an exporter's slots as a native caller makes
/// its virtual calls.
/// </summary>
internal static unsafe class Host
{
	/// <summary>Begin, the label, the header, each row, End, then save under path.</summary>
	internal static bool WriteReport(IFdReportExporter* exporter, string label, string[] header, string[][] rows, string path)
	{
		std.at* labelText = NewString(label);
		std.dc* headerTexts = NewStrings(header);
		bool written = ((delegate*<IFdReportExporter*, bool>)exporter->Begin)(exporter)
			&& ((delegate*<IFdReportExporter*, std.at*, bool>)exporter->WriteLabel)(exporter, labelText)
			&& ((delegate*<IFdReportExporter*, std.dc*, bool>)exporter->WriteHeader)(exporter, headerTexts);
		foreach (string[] row in rows)
		{
			std.dc* rowTexts = NewStrings(row);
			written = written && ((delegate*<IFdReportExporter*, std.dc*, bool>)exporter->WriteData)(exporter, rowTexts);
			FreeStrings(rowTexts);
		}
		written = written && ((delegate*<IFdReportExporter*, bool>)exporter->End)(exporter);
		FreeString(labelText);
		FreeStrings(headerTexts);
		fixed (char* fileName = path)
		{
			return ((delegate*<IFdBaseExporter*, char*, bool>)exporter->_base.SaveAs)(&exporter->_base, fileName) && written;
		}
	}

	/// <summary>CreateZip with the path as wide chars and the password as a C string (or null).</summary>
	internal static void* CreateZip(string path, string password)
	{
		byte[] passwordBytes = password == null ? null : Encoding.UTF8.GetBytes(password + "\0");
		fixed (char* fileName = path)
		fixed (byte* passwordText = passwordBytes)
		{
			return Module1.CreateZip(fileName, (sbyte*)passwordText);
		}
	}

	internal static uint ZipAdd(void* zip, string nameInZip, string file)
	{
		fixed (char* name = nameInZip, fileName = file)
		{
			return Module1.ZipAdd(zip, name, fileName);
		}
	}

	internal static std.at* NewString(string text)
	{
		std.at* result = (std.at*)Marshal.AllocHGlobal(sizeof(std.at));
		FillString(result, text);
		return result;
	}

	internal static std.dc* NewStrings(params string[] texts)
	{
		std.dc* result = (std.dc*)Marshal.AllocHGlobal(sizeof(std.dc));
		result->_Myfirst = (std.at*)Marshal.AllocHGlobal(Math.Max(1, texts.Length) * sizeof(std.at));
		result->_Mylast = result->_Myend = result->_Myfirst + texts.Length;
		for (int i = 0; i < texts.Length; i++)
		{
			FillString(result->_Myfirst + i, texts[i]);
		}
		return result;
	}

	internal static void FreeString(std.at* text)
	{
		Module1.uv(text, true, 0uL);
		Marshal.FreeHGlobal((IntPtr)text);
	}

	internal static void FreeStrings(std.dc* texts)
	{
		for (std.at* text = texts->_Myfirst; text != texts->_Mylast; text++)
		{
			Module1.uv(text, true, 0uL);
		}
		Marshal.FreeHGlobal((IntPtr)texts->_Myfirst);
		Marshal.FreeHGlobal((IntPtr)texts);
	}

	private static void FillString(std.at* result, string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
		result->_Ptr = (sbyte*)Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, (IntPtr)result->_Ptr, bytes.Length);
		result->_Mysize = result->_Myres = (ulong)(bytes.Length - 1);
	}
}
