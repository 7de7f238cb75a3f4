// Stand-in for the rest of the zip writer that CreateZip, ZipAdd, zencode, FlushToZip and
// WriteToZip belong to: the zip handle (TZip), the compressor state (TState), creating an archive,
// adding a file, closing the archive, and the traditional encryption's key schedule. The archive
// itself is written by SharpZipLib's ZipOutputStream, whose Password gives the traditional
// encryption.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>An archive being written: a GCHandle to its ZipOutputStream.</summary>
internal struct TZip
{
	internal long _stream;
}

/// <summary>The compressor's state; Hof is the archive its output goes to.</summary>
internal unsafe struct TState
{
	internal TZip* Hof;
}

internal partial class Module1
{
	internal const uint ZR_OK = 0u;

	/// <summary>The file to add can't be opened.</summary>
	internal const uint ZR_NOFILE = 0x200u;

	/// <summary>The flags name a source other than a file.</summary>
	internal const uint ZR_FLAGS = 0x10000u;

	/// <summary>Where the compressor's output goes: the write into the entry being added.</summary>
	internal unsafe static readonly delegate*<TZip*, sbyte*, uint, uint> outputWriter = &WriteToEntry;

	internal unsafe static ZipOutputStream GetZipStream(TZip* zip)
	{
		return (ZipOutputStream)GCHandle.FromIntPtr(new IntPtr(zip->_stream)).Target;
	}

	/// <summary>
	/// Creates the archive. With flags 2, fn is the wide-char file name; no other source is taken
	/// here, and null is returned. A null password writes the entries unencrypted.
	/// </summary>
	internal unsafe static void* CreateZipInternal(char* fn, uint len, uint flags, sbyte* password)
	{
		if (flags != 2)
		{
			return null;
		}
		ZipOutputStream stream = new ZipOutputStream(new FileStream(new string(fn), FileMode.Create, FileAccess.Write));
		stream.Password = password == null ? null : new string(password);
		TZip* zip = (TZip*)Marshal.AllocHGlobal(sizeof(TZip)).ToPointer();
		zip->_stream = GCHandle.ToIntPtr(GCHandle.Alloc(stream)).ToInt64();
		return zip;
	}

	/// <summary>
	/// Adds the file src (flags 2: a wide-char file name) under the name dstzn, and returns ZR_OK,
	/// or ZR_NOFILE when the file does not exist.
	/// </summary>
	internal unsafe static uint ZipAddInternal(void* hz, char* dstzn, void* src, uint len, uint flags)
	{
		if (flags != 2)
		{
			return ZR_FLAGS;
		}
		string path = new string((char*)src);
		if (!File.Exists(path))
		{
			return ZR_NOFILE;
		}
		ZipOutputStream stream = GetZipStream((TZip*)hz);
		ZipEntry entry = new ZipEntry(ZipEntry.CleanName(new string(dstzn)));
		entry.DateTime = File.GetLastWriteTime(path);
		stream.PutNextEntry(entry);
		byte[] buffer = new byte[16384];
		using (FileStream file = File.OpenRead(path))
		{
			fixed (byte* bytes = buffer)
			{
				int count;
				while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
				{
					WriteToEntry((TZip*)hz, (sbyte*)bytes, (uint)count);
				}
			}
		}
		stream.CloseEntry();
		return ZR_OK;
	}

	/// <summary>Writes the archive's directory, closes the file and frees the handle.</summary>
	internal unsafe static uint CloseZip(void* hz)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(((TZip*)hz)->_stream));
		((ZipOutputStream)handle.Target).Dispose();
		handle.Free();
		Marshal.FreeHGlobal((IntPtr)hz);
		return ZR_OK;
	}

	/// <summary>Writes size bytes into the entry being added; returns how many were written.</summary>
	internal unsafe static uint WriteToEntry(TZip* zip, sbyte* buf, uint size)
	{
		byte[] bytes = new byte[size];
		Marshal.Copy((IntPtr)buf, bytes, 0, (int)size);
		GetZipStream(zip).Write(bytes, 0, bytes.Length);
		return size;
	}

	/// <summary>The next byte of the traditional encryption's key stream, from keys[2].</summary>
	internal unsafe static int decrypt_byte(uint* keys)
	{
		uint temp = (keys[2] & 0xFFFF) | 2;
		return (int)(((temp * (temp ^ 1)) >> 8) & 0xFF);
	}

	/// <summary>Moves the traditional encryption's three keys on by the plain byte c.</summary>
	internal unsafe static void update_keys(uint* keys, sbyte c)
	{
		keys[0] = Crc32Step(keys[0], (byte)c);
		keys[1] = (keys[1] + (keys[0] & 0xFF)) * 134775813 + 1;
		keys[2] = Crc32Step(keys[2], (byte)(keys[1] >> 24));
	}

	/// <summary>One byte of the CRC-32 (polynomial 0xEDB88320), without the final inversion.</summary>
	internal static uint Crc32Step(uint crc, byte value)
	{
		crc ^= value;
		for (int bit = 0; bit < 8; bit++)
		{
			crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
		}
		return crc;
	}
}
