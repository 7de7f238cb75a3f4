// Stand-in for the pieces of the C++ standard library the module uses: std::string (basic_string),
// the vector of strings and its iterator, the registry's vector of ClassInfo (with its value part
// and iterator), a vector of pointers with its iterator, and the stream, locale and string-buffer
// types that appear only in extern signatures. Storage comes from Marshal.AllocHGlobal; zeroed memory
// is an empty string or vector. There is no small-string buffer: the chars always sit in storage.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace std
{
	internal unsafe struct basic_string
	{
		internal sbyte* _Ptr;

		internal ulong _Mysize;

		internal ulong _Myres;
	}

	internal unsafe struct string_vector
	{
		internal basic_string* _Myfirst;

		internal basic_string* _Mylast;

		internal basic_string* _Myend;
	}

	internal unsafe struct string_vector_iterator
	{
		internal basic_string* _Ptr;
	}

	internal unsafe struct class_info_vector_val
	{
		internal FdExporterFactory.ClassInfo* _Myfirst;

		internal FdExporterFactory.ClassInfo* _Mylast;

		internal FdExporterFactory.ClassInfo* _Myend;
	}

	internal struct class_info_vector
	{
		internal class_info_vector_val _Mypair;
	}

	internal unsafe struct class_info_vector_iterator
	{
		internal FdExporterFactory.ClassInfo* _Ptr;
	}

	internal unsafe struct pointer_vector
	{
		internal void* _Myfirst;

		internal void* _Mylast;

		internal void* _Myend;
	}

	internal unsafe struct pointer_vector_iterator
	{
		internal void* _Ptr;
	}

	internal struct ios_base
	{
	}

	internal struct wostream
	{
	}

	internal struct wstreambuf
	{
	}

	internal struct wios
	{
	}

	internal struct locale
	{
	}

	internal struct string_val
	{
	}

	internal struct string_buffer
	{
		internal struct _Bxty
		{
		}
	}

	internal struct wstringbuf
	{
	}
}

internal partial class Module1
{
	/// <summary>
	/// Assigns count chars of _Right from _Offset on (fewer where _Right ends first) to self. The new
	/// storage is filled before the old is freed, so self may be _Right.
	/// </summary>
	internal unsafe static std.basic_string* AssignSubstring(std.basic_string* self, std.basic_string* _Right, ulong _Offset, ulong _Count)
	{
		if (_Offset > _Right->_Mysize)
		{
			throw new ArgumentOutOfRangeException(nameof(_Offset), "invalid string position");
		}
		ulong length = Math.Min(_Count, _Right->_Mysize - _Offset);
		sbyte* storage = (sbyte*)Marshal.AllocHGlobal((IntPtr)(long)(length + 1)).ToPointer();
		if (length != 0)
		{
			Buffer.MemoryCopy(_Right->_Ptr + _Offset, storage, length, length);
		}
		storage[length] = 0;
		ReleaseString(self, true, 0uL);
		self->_Ptr = storage;
		self->_Mysize = length;
		self->_Myres = length;
		return self;
	}

	/// <summary>
	/// Frees the storage, when the string was built, and leaves it empty. With no small-string
	/// buffer there is nowhere to keep _Newsize chars, so the size is always 0.
	/// </summary>
	internal unsafe static void ReleaseString(std.basic_string* self, [MarshalAs(UnmanagedType.U1)] bool _Built, ulong _Newsize)
	{
		if (_Built && self->_Ptr != null)
		{
			Marshal.FreeHGlobal((IntPtr)self->_Ptr);
		}
		self->_Ptr = null;
		self->_Mysize = 0uL;
		self->_Myres = 0uL;
	}

	/// <summary>
	/// Takes over _Right's storage and leaves _Right empty.
	/// </summary>
	internal unsafe static void TakeString(std.basic_string* self, std.basic_string* _Right)
	{
		*self = *_Right;
		*_Right = default(std.basic_string);
	}

	/// <summary>
	/// Frees the vector's storage and leaves it empty.
	/// </summary>
	internal unsafe static void ReleasePointerVector(std.pointer_vector* self)
	{
		if (self->_Myfirst != null)
		{
			Marshal.FreeHGlobal((IntPtr)self->_Myfirst);
		}
		*self = default(std.pointer_vector);
	}

	/// <summary>
	/// Appends a ClassInfo, doubling the storage when it is full.
	/// </summary>
	internal unsafe static void PushBackClassInfo(std.class_info_vector* self, FdExporterFactory.ClassInfo* value)
	{
		std.class_info_vector_val* vector = &self->_Mypair;
		if (vector->_Mylast == vector->_Myend)
		{
			long count = vector->_Mylast - vector->_Myfirst;
			long capacity = Math.Max(4L, count * 2);
			long size = sizeof(FdExporterFactory.ClassInfo);
			FdExporterFactory.ClassInfo* storage = (FdExporterFactory.ClassInfo*)Marshal.AllocHGlobal((IntPtr)(capacity * size)).ToPointer();
			if (count != 0)
			{
				Buffer.MemoryCopy(vector->_Myfirst, storage, capacity * size, count * size);
				Marshal.FreeHGlobal((IntPtr)vector->_Myfirst);
			}
			vector->_Myfirst = storage;
			vector->_Mylast = storage + count;
			vector->_Myend = storage + capacity;
		}
		*vector->_Mylast = *value;
		vector->_Mylast++;
	}

	/// <summary>
	/// The string's chars, read as UTF-8, as a managed string.
	/// </summary>
	internal unsafe static string StringToManaged(std.basic_string* self)
	{
		if (self->_Ptr == null)
		{
			return string.Empty;
		}
		return new string(self->_Ptr, 0, (int)self->_Mysize, Encoding.UTF8);
	}
}
