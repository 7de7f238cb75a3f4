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
		std.basic_string* labelText = NewString(label);
		std.string_vector* headerTexts = NewStrings(header);
		bool written = ((delegate*<IFdReportExporter*, bool>)exporter->Begin)(exporter)
			&& ((delegate*<IFdReportExporter*, std.basic_string*, bool>)exporter->WriteLabel)(exporter, labelText)
			&& ((delegate*<IFdReportExporter*, std.string_vector*, bool>)exporter->WriteHeader)(exporter, headerTexts);
		foreach (string[] row in rows)
		{
			std.string_vector* rowTexts = NewStrings(row);
			written = written && ((delegate*<IFdReportExporter*, std.string_vector*, bool>)exporter->WriteData)(exporter, rowTexts);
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

	internal static std.basic_string* NewString(string text)
	{
		std.basic_string* result = (std.basic_string*)Marshal.AllocHGlobal(sizeof(std.basic_string));
		FillString(result, text);
		return result;
	}

	internal static std.string_vector* NewStrings(params string[] texts)
	{
		std.string_vector* result = (std.string_vector*)Marshal.AllocHGlobal(sizeof(std.string_vector));
		result->_Myfirst = (std.basic_string*)Marshal.AllocHGlobal(Math.Max(1, texts.Length) * sizeof(std.basic_string));
		result->_Mylast = result->_Myend = result->_Myfirst + texts.Length;
		for (int i = 0; i < texts.Length; i++)
		{
			FillString(result->_Myfirst + i, texts[i]);
		}
		return result;
	}

	internal static void FreeString(std.basic_string* text)
	{
		Module1.ReleaseString(text, true, 0uL);
		Marshal.FreeHGlobal((IntPtr)text);
	}

	internal static void FreeStrings(std.string_vector* texts)
	{
		for (std.basic_string* text = texts->_Myfirst; text != texts->_Mylast; text++)
		{
			Module1.ReleaseString(text, true, 0uL);
		}
		Marshal.FreeHGlobal((IntPtr)texts->_Myfirst);
		Marshal.FreeHGlobal((IntPtr)texts);
	}

	private static void FillString(std.basic_string* result, string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
		result->_Ptr = (sbyte*)Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, (IntPtr)result->_Ptr, bytes.Length);
		result->_Mysize = result->_Myres = (ulong)(bytes.Length - 1);
	}
}
