/*
 * Connects native memory to managed objects for a report exporter. Each report kind forwards its
 * begin, label, header, data and end calls to shared spreadsheet routines. Those routines reach a
 * workbook and worksheet through GCHandles stored as raw 64-bit words inside native structs.
 * Beside these are helpers for measuring text, building relative paths, reversing bit codes, and
 * encrypting or streaming bytes into a zip entry. The rest is module lifetime bookkeeping: a
 * shared domain counter, once-only flags, progress fields, a reference-counted lock object and
 * encoded exit-callback lists. Every handle struct must go through its Init method before Get, Set
 * or Free, and Free leaves the stored word at zero.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using GemBox.Spreadsheet;

internal partial class Module1
{
	/// <summary>
	/// Set to 1 by the first DomainUnload that gets past its Interlocked.Exchange, so later unload
	/// events skip the shutdown work; ResetUninitialized puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initializedNative;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initializedPerAppDomain;

	/// <summary>
	/// DomainUnload does nothing while this is 0, so an unload event that arrives before setup has
	/// finished runs no exit callbacks.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initializedVtables;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress initializedPerProcess;

	/// <summary>
	/// End of the per-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
	/// and begin equal to end means no callbacks are recorded yet.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitend_app_domain;

	/// <summary>
	/// Holds a GCHandle as a raw pointer. GetLockHandle turns it back into a boxed GCHandle, and
	/// returns null while this is null.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by ReleaseLock. AddLockReference resets it to 0
	/// when it creates a fresh lock object, then counts.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the per-domain exit list in entries. It is 32 after _initatexit_app_domain,
	/// which allocates 256 bytes at 8 bytes per pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Stored in encoded form through EncodePointer, so a reader must pass it through DecodePointer
	/// before using it as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer. The exit-list begin pointers are kept encoded and need this call
	/// before they can be dereferenced.
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Used by both exit-list setup methods to store the start of the list in encoded form.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WriteFile(void* file, void* buffer, uint bytesToWrite, uint* bytesWritten, _OVERLAPPED* overlapped);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WideCharToMultiByte(uint codePage, uint flags, char* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* pointer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* NewArray(ulong size);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SystemTimeToFileTime(_SYSTEMTIME* systemTime, _FILETIME* fileTime);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong size);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ReadFile(void* file, void* buffer, uint bytesToRead, uint* bytesRead, _OVERLAPPED* overlapped);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* pointer);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CloseHandle(void* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong size);

	/// <summary>
	/// distance carries the low 32 bits of the move and distanceHigh, when given, the high 32 bits.
	/// </summary>
	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint SetFilePointer(void* file, int distance, int* distanceHigh, uint moveMethod);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateFileW(char* fileName, uint desiredAccess, uint shareMode, _SECURITY_ATTRIBUTES* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* pointer);

	/// <summary>
	/// Most msvcp140 imports below take the native stream, buffer, ios or locale object they act on
	/// as their first pointer argument.
	/// </summary>
	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IosGood(std.ios_base* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IosFlags(std.ios_base* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long IosWidth(std.ios_base* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long IosWidth(std.ios_base* ios, long width);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyOutputStream(std.wostream* stream);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyStreamBuffer(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyIos(std.wios* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.wostream* ConstructOutputStream(std.wostream* stream, std.wstreambuf* buffer, int isStandard);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferEback(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferSetp(std.wstreambuf* buffer, char* first, char* next, char* last);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferSetp(std.wstreambuf* buffer, char* first, char* last);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferPbump(std.wstreambuf* buffer, int count);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferGptr(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferSetg(std.wstreambuf* buffer, char* first, char* next, char* last);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BufferGbump(std.wstreambuf* buffer, int count);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferEgptr(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferPbase(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferPptr(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferEpptr(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* BufferPninc(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.wios* ConstructIos(std.wios* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.wstreambuf* ConstructStreamBuffer(std.wstreambuf* buffer);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ushort BufferSputc(std.wstreambuf* buffer, [MarshalAs(UnmanagedType.U2)] char ch);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void IosClear(std.wios* ios, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long BufferSputn(std.wstreambuf* buffer, char* text, long count);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U2)]
	internal unsafe static extern char IosFill(std.wios* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.wstreambuf* IosRdbuf(std.wios* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.locale* ConstructLocale(std.locale* locale);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyLocale(std.locale* locale);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.locale* IosGetloc(std.wios* ios);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool UncaughtException();

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowLengthError(sbyte* message);

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowOutOfRange(sbyte* message);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* exceptionObject, int rethrow);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* exception);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* exception, void* storage);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* exception, void* type, int adjectives, void* buildObject);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* pointer, ulong size);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowBadAlloc();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* destination, void* source, ulong count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* pointer, ulong size);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* data);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	/// <summary>
	/// Returns the next value from the C runtime generator, whose sequence depends on the seed last
	/// passed to srand.
	/// </summary>
	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int rand();

	[DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HWND__* GetDesktopWindow();

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetTickCount();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void srand(uint seed);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void GetLocalTime(_SYSTEMTIME* systemTime);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int UnmapViewOfFile(void* baseAddress);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* MapViewOfFile(void* mapping, uint desiredAccess, uint offsetHigh, uint offsetLow, ulong bytesToMap);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateFileMappingW(void* file, _SECURITY_ATTRIBUTES* attributes, uint protect, uint maximumSizeHigh, uint maximumSizeLow, char* name);

	/// <summary>
	/// Returns the low 32 bits of the size and writes the high 32 bits through fileSizeHigh.
	/// </summary>
	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetFileSize(void* file, uint* fileSizeHigh);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetFileInformationByHandle(void* file, _BY_HANDLE_FILE_INFORMATION* information);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FileTimeToSystemTime(_FILETIME* fileTime, _SYSTEMTIME* systemTime);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _wcsicmp(char* first, char* second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Returns self without reading other, so assigning one base exporter to another copies no
	/// state.
	/// </summary>
	internal unsafe static IFdBaseExporter* AssignBaseExporter(IFdBaseExporter* self, IFdBaseExporter* other)
	{
		return self;
	}

	/// <summary>
	/// Same as AssignBaseExporter for the report interface: only self comes back and other is never
	/// read.
	/// </summary>
	internal unsafe static IFdReportExporter* AssignReportExporter(IFdReportExporter* self, IFdReportExporter* other)
	{
		return self;
	}

	internal unsafe static IFdReportExporter* CopyAssignReportExporter(IFdReportExporter* self, IFdReportExporter* other)
	{
		return self;
	}

	/// <summary>
	/// Measures a string against the Graphics of this process's main window. Width and height are
	/// reported as multiples of the size of a "0" in the same font, scaled by 3.125 and truncated
	/// to int.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FdCalcStringSize(string @string, int* width, int* height, string fontFamily, [MarshalAs(UnmanagedType.U1)] bool bBold, [MarshalAs(UnmanagedType.U1)] bool bItalic, float fontSize)
	{
		FontFamily family = new FontFamily(fontFamily);
		// Bold and italic combine as flags: both set gives Bold | Italic, and neither gives
		// Regular.
		FontStyle fontStyle = bBold ? FontStyle.Bold : FontStyle.Regular;
		if (bItalic)
		{
			fontStyle |= FontStyle.Italic;
		}
		Graphics graphics;
		Font font = new Font(family, fontSize, fontStyle, GraphicsUnit.Point);
		Process process = Process.GetCurrentProcess();
		// The Graphics comes from the main window handle of this process. The Process object is
		// needed only for that handle and is disposed right after.
		graphics = Graphics.FromHwnd(process.MainWindowHandle);
		process.Dispose();
		if (graphics == null)
		{
			font = null;
		}
		// Measurements are in pixels from here on, but only their ratio to the digit size reaches
		// the caller, so the unit cancels out.
		graphics.PageUnit = GraphicsUnit.Pixel;
		double digitHeight = default(double);
		double digitWidth = default(double);
		SizeF digitSize = default(SizeF);
		SizeF textSize = graphics.MeasureString(@string, font);
		digitSize = graphics.MeasureString("0", font);
		// Example: text 80 px wide with a "0" 8 px wide gives 80 / 8 * 3.125 = 31.25, stored as 31
		// because the cast truncates toward zero; height is derived the same way.
		digitWidth = digitSize.Width;
		*width = (int)(textSize.Width / digitWidth * 3.125);
		digitHeight = digitSize.Height;
		*height = (int)(textSize.Height / digitHeight * 3.125);
		font.Dispose();
		family.Dispose();
		graphics.Dispose();
		// The result is true on every path that reaches the end; failures surface as exceptions
		// instead.
		return true;
	}

	/// <summary>
	/// Builds a relative path from absolutePath to relativeTo. Both are split on the platform
	/// separator and the longest common leading run of parts is found. One "..\" is emitted for
	/// each remaining nonempty part of absolutePath, followed by the remaining parts of relativeTo.
	/// </summary>
	internal static string RelativePath(string absolutePath, string relativeTo)
	{
		int index = default(int);
		string[] relativeParts = default(string[]);
		int partIndex = default(int);
		StringBuilder stringBuilder = default(StringBuilder);
		string[] absoluteParts = default(string[]);
		int lastCommonIndex = default(int);
		char[] separators = new char[1];
		separators[0] = Path.DirectorySeparatorChar;
		// Split keeps empty parts, so a trailing or doubled separator yields empty strings; the
		// "..\" loop below skips them.
		absoluteParts = absolutePath.Split(separators);
		relativeParts = relativeTo.Split(separators);
		int commonLength;
		int absoluteLength;
		int relativeLength = relativeParts.Length;
		absoluteLength = absoluteParts.Length;
		int shorterLength;
		if (absoluteLength > relativeLength)
		{
			shorterLength = relativeLength;
		}
		else
		{
			shorterLength = absoluteLength;
		}
		commonLength = shorterLength;
		lastCommonIndex = -1;
		index = 0;
		// Parts are compared with string.CompareTo, so they must match exactly, case included, to
		// count as common. The loop stops at the first mismatch or once the shorter array is
		// exhausted.
		if (0 < commonLength)
		{
			while (absoluteParts[index].CompareTo(relativeParts[index]) == 0)
			{
				lastCommonIndex = index;
				index++;
				if (index >= commonLength)
				{
					break;
				}
			}
		}
		// A value of -1 here means even the first parts differ, for example different drive names,
		// and the method throws instead of building a path.
		if (lastCommonIndex == -1)
		{
			throw new ArgumentException("Paths do not have a common base");
		}
		stringBuilder = new StringBuilder();
		// Example: C:\a\b and C:\a\c\d.txt split into [C:, a, b] and [C:, a, c, d.txt]. The common
		// run ends at index 1, b adds one "..\", c adds "c\", and the last part completes the
		// result as ..\c\d.txt.
		partIndex = lastCommonIndex + 1;
		if (partIndex < absoluteParts.Length)
		{
			do
			{
				if (absoluteParts[partIndex].Length > 0)
				{
					stringBuilder.Append("..\\");
				}
				partIndex++;
			}
			while (partIndex < absoluteParts.Length);
		}
		// Every relativeTo part after the common run except the last is appended with a trailing
		// separator; the last part is added below without one.
		index = lastCommonIndex + 1;
		if (index < relativeParts.Length - 1)
		{
			do
			{
				stringBuilder.Append(relativeParts[index]);
				stringBuilder.Append("\\");
				index++;
			}
			while (index < relativeParts.Length - 1);
		}
		// The final part of relativeTo is appended even when it belongs to the common run.
		// Example: C:\a\b relative to C:\a gives ..\a.
		stringBuilder.Append(relativeParts[relativeParts.Length - 1]);
		return stringBuilder.ToString();
	}

	internal unsafe static void InitStringValue(std.string_val* self)
	{
	}

	internal unsafe static void InitStringBuffer(std.string_buffer._Bxty* self)
	{
	}

	/// <summary>
	/// Maps the _Mode bits to a different set of flag bits without reading self. Bit 1 absent
	/// yields 4, bit 2 absent adds 2, bit 8 adds 8 and bit 4 adds 16. Example: _Mode 0 gives 6, 1
	/// gives 2, 3 gives 0, and 11 gives 8.
	/// </summary>
	internal unsafe static int TranslateOpenMode(std.wstringbuf* self, int _Mode)
	{
		int flags = 0;
		int chosenFlags;
		if ((_Mode & 1) != 0)
		{
			chosenFlags = flags;
		}
		else
		{
			chosenFlags = 4;
		}
		flags = chosenFlags;
		if ((_Mode & 2) == 0)
		{
			flags |= 2;
		}
		if ((_Mode & 8) != 0)
		{
			flags |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			flags |= 16;
		}
		return flags;
	}

	/// <summary>
	/// Reverses the lowest len bits of code. Each pass moves the low bit of code into result and
	/// shifts result left, and the final shift undoes the extra shift from the last pass. Example:
	/// code 6 (binary 110) with len 3 gives binary 011, which is 3. Because the test follows the
	/// body, a len of zero or less still moves one bit.
	/// </summary>
	internal static uint bi_reverse(uint code, int len)
	{
		uint result = 0;
		do
		{
			result |= code & 1;
			code >>= 1;
			result <<= 1;
			len--;
		}
		while (len > 0);
		return result >> 1;
	}

	/// <summary>
	/// Encrypts one byte. The key byte is taken from the keys before they change, then the keys
	/// advance using the plain byte c. The key state therefore depends on every earlier byte, and
	/// calls must see the stream in order.
	/// </summary>
	internal unsafe static sbyte zencode(uint* keys, sbyte c)
	{
		int key = decrypt_byte(keys);
		update_keys(keys, c);
		return (sbyte)(c ^ key);
	}

	/// <summary>
	/// Passes the buffered bytes to WriteToEntry. An empty buffer returns 0 without a call, and a
	/// nonzero result sets *size to 0.
	/// </summary>
	internal unsafe static uint FlushToZip(void* param, sbyte* buf, uint* size)
	{
		uint length = *size;
		if (length == 0)
		{
			return 0;
		}
		uint result = WriteToEntry((TZip*)param, buf, length);
		if (result != 0)
		{
			*size = 0;
		}
		return result;
	}

	/// <summary>
	/// Forwards like FlushToZip but has no size out-parameter; param is cast to TZip* without a
	/// check, so it must point to one.
	/// </summary>
	internal unsafe static uint WriteToZip(void* param, sbyte* buf, uint size)
	{
		if (size == 0)
		{
			return 0;
		}
		return WriteToEntry((TZip*)param, buf, size);
	}

	/// <summary>
	/// Sends the bytes to outputWriter, using the state's Hof member as the target.
	/// </summary>
	internal unsafe static uint WriteOutput(TState* s, sbyte* buf, uint size)
	{
		return outputWriter(s->Hof, buf, size);
	}

	/// <summary>
	/// Passes the fixed values 0 and 2 with the name and password; ZipAdd passes the same pair to
	/// ZipAddInternal.
	/// </summary>
	internal unsafe static void* CreateZip(char* fn, sbyte* password)
	{
		return CreateZipInternal(fn, 0u, 2u, password);
	}

	internal unsafe static uint ZipAdd(void* hz, char* dstzn, char* fn)
	{
		return ZipAddInternal(hz, dstzn, fn, 0u, 2u);
	}

	internal static void InitExporterFactory()
	{
	}

	/// <summary>
	/// Registers DestroyExporterFactory through _atexit_m so that it runs with the module's exit
	/// callbacks.
	/// </summary>
	internal unsafe static void RegisterExporterFactoryCleanup()
	{
		_atexit_m(&DestroyExporterFactory);
	}

	/// <summary>
	/// Copies the vector's first 64-bit word into the iterator, so the iterator starts at whatever
	/// address the vector stores first. GetListBegin and GetDataBegin do the same copy for their
	/// vector types.
	/// </summary>
	internal unsafe static std.class_info_vector_iterator* GetClassInfoBegin(std.class_info_vector* self, std.class_info_vector_iterator* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void InitClassInfoVector(std.class_info_vector_val* self)
	{
	}

	internal unsafe static void DestroyClassInfoRange(std.class_info_vector* self, FdExporterFactory.ClassInfo* _First, FdExporterFactory.ClassInfo* _Last)
	{
	}

	internal unsafe static void delete(void* pointer, void* placement)
	{
	}

	/// <summary>
	/// Tests the export type against the fixed mask 43. All five SupportsType methods use this
	/// mask, so they accept the same export types: any type sharing a bit with it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ElemListSupportsType(FdExportType type)
	{
		return (type & (FdExportType)43) != 0;
	}

	/// <summary>
	/// Runs the base setup on the same object. The cast reinterprets the pointer, so FdElemListXLS
	/// must begin with its FdElemListXLSBase part; the other Construct methods rely on the same
	/// layout rule.
	/// </summary>
	internal unsafe static void ConstructElemList(FdElemListXLS* self)
	{
		ConstructElemListBase((FdElemListXLSBase*)self);
	}

	/// <summary>
	/// Each report kind returns its own constant: 1 here, and 3, 6, 4 and 5 for the other four
	/// kinds.
	/// </summary>
	internal static FdReportType ElemListReportType()
	{
		return (FdReportType)1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool PLListVpSupportsType(FdExportType type)
	{
		return (type & (FdExportType)43) != 0;
	}

	internal unsafe static void ConstructPLListVp(FdPLListVpXLS* self)
	{
		ConstructPLListVpBase((FdPLListVpXLSBase*)self);
	}

	internal static FdReportType PLListVpReportType()
	{
		return (FdReportType)3;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcListVpSupportsType(FdExportType type)
	{
		return (type & (FdExportType)43) != 0;
	}

	internal unsafe static void ConstructAcListVp(FdAcListVpXLS* self)
	{
		ConstructAcListVpBase((FdAcListVpXLSBase*)self);
	}

	internal static FdReportType AcListVpReportType()
	{
		return (FdReportType)6;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool PLListCpSupportsType(FdExportType type)
	{
		return (type & (FdExportType)43) != 0;
	}

	internal unsafe static void ConstructPLListCp(FdPLListCpXLS* self)
	{
		ConstructPLListCpBase((FdPLListCpXLSBase*)self);
	}

	internal static FdReportType PLListCpReportType()
	{
		return (FdReportType)4;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EscapeWaysSupportsType(FdExportType type)
	{
		return (type & (FdExportType)43) != 0;
	}

	internal unsafe static void ConstructEscapeWays(FdEscapeWaysXLS* self)
	{
		ConstructEscapeWaysBase((FdEscapeWaysXLSBase*)self);
	}

	internal static FdReportType EscapeWaysReportType()
	{
		return (FdReportType)5;
	}

	/// <summary>
	/// The self check avoids copying a string onto itself; the copy uses offset 0 and the largest
	/// count, asking for all of _Right.
	/// </summary>
	internal unsafe static std.basic_string* AssignString(std.basic_string* self, std.basic_string* _Right)
	{
		if (self != _Right)
		{
			AssignSubstring(self, _Right, 0uL, ulong.MaxValue);
		}
		return self;
	}

	/// <summary>
	/// Releases self's current contents before taking _Right's. If self and _Right were the same,
	/// that release would discard the very data to be taken, which the check prevents.
	/// </summary>
	internal unsafe static std.basic_string* MoveAssignString(std.basic_string* self, std.basic_string* _Right)
	{
		if (self != _Right)
		{
			ReleaseString(self, true, 0uL);
			TakeString(self, _Right);
		}
		return self;
	}

	/// <summary>
	/// Each report kind's Begin, WriteLabel, WriteHeader, WriteData and End forward to the shared
	/// XLS routine by casting self to FdXLSExporter*. Every base type must therefore start with an
	/// FdXLSExporter layout, and the bool result is whatever that routine returns.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ElemListBegin(FdElemListXLSBase* self)
	{
		return XLSBegin((FdXLSExporter*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ElemListWriteLabel(FdElemListXLSBase* self, std.basic_string* label)
	{
		return XLSWriteLabel((FdXLSExporter*)self, label);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ElemListWriteHeader(FdElemListXLSBase* self, std.string_vector* header)
	{
		return XLSWriteHeader((FdXLSExporter*)self, header);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ElemListWriteData(FdElemListXLSBase* self, std.string_vector* data)
	{
		return XLSWriteData((FdXLSExporter*)self, data);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ElemListEnd(FdElemListXLSBase* self)
	{
		return XLSEnd((FdXLSExporter*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListVpWriteLabel(FdPLListVpXLSBase* self, std.basic_string* label)
	{
		return XLSWriteLabel((FdXLSExporter*)self, label);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListVpWriteHeader(FdPLListVpXLSBase* self, std.string_vector* header)
	{
		return XLSWriteHeader((FdXLSExporter*)self, header);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListVpWriteData(FdPLListVpXLSBase* self, std.string_vector* data)
	{
		return XLSWriteData((FdXLSExporter*)self, data);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListVpEnd(FdPLListVpXLSBase* self)
	{
		return XLSEnd((FdXLSExporter*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AcListVpWriteLabel(FdAcListVpXLSBase* self, std.basic_string* label)
	{
		return XLSWriteLabel((FdXLSExporter*)self, label);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AcListVpWriteHeader(FdAcListVpXLSBase* self, std.string_vector* header)
	{
		return XLSWriteHeader((FdXLSExporter*)self, header);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AcListVpWriteData(FdAcListVpXLSBase* self, std.string_vector* data)
	{
		return XLSWriteData((FdXLSExporter*)self, data);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AcListVpEnd(FdAcListVpXLSBase* self)
	{
		return XLSEnd((FdXLSExporter*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListCpWriteLabel(FdPLListCpXLSBase* self, std.basic_string* label)
	{
		return XLSWriteLabel((FdXLSExporter*)self, label);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListCpWriteHeader(FdPLListCpXLSBase* self, std.string_vector* header)
	{
		return XLSWriteHeader((FdXLSExporter*)self, header);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListCpWriteData(FdPLListCpXLSBase* self, std.string_vector* data)
	{
		return XLSWriteData((FdXLSExporter*)self, data);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PLListCpEnd(FdPLListCpXLSBase* self)
	{
		return XLSEnd((FdXLSExporter*)self);
	}

	/// <summary>
	/// EscapeWays starts its export through the same XLSBegin that the element list uses.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EscapeWaysBegin(FdEscapeWaysXLSBase* self)
	{
		return XLSBegin((FdXLSExporter*)self);
	}

	internal unsafe static std.pointer_vector_iterator* GetListBegin(std.pointer_vector* self, std.pointer_vector_iterator* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void DestroyList(std.pointer_vector* self)
	{
		ReleasePointerVector(self);
	}

	internal unsafe static std.string_vector_iterator* GetDataBegin(std.string_vector* self, std.string_vector_iterator* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Merges a rectangle on the exporter's worksheet, with Y values in the row positions and X
	/// values in the column positions, both ends included. Example: startX 0, startY 2, endX 3,
	/// endY 2 merges row 2 across columns 0 to 3.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool MergeCells(FdXLSExporter* self, int startX, int startY, int endX, int endY)
	{
		GetWorksheet(&self->_worksheet).Cells.GetSubrangeAbsolute(startY, startX, endY, endX).Merged = true;
		return true;
	}

	/// <summary>
	/// FdLineStyle 0 maps to Hair, 2 to Medium, and any other value to Thin; self is not read.
	/// </summary>
	internal unsafe static LineStyle ToLineStyle(FdXLSExporter* self, FdLineStyle style)
	{
		if (style != 0)
		{
			LineStyle result;
			if (style == (FdLineStyle)2)
			{
				result = LineStyle.Medium;
			}
			else
			{
				result = LineStyle.Thin;
			}
			return result;
		}
		return LineStyle.Hair;
	}

	/// <summary>
	/// Reads the 64-bit word at the start of the struct as a GCHandle and returns its target. The
	/// word must come from InitWorksheet and must not have been freed; GetWorksheetValue does the
	/// same lookup.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ExcelWorksheet GetWorksheet(WorksheetHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		return (ExcelWorksheet)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ExcelWorksheet GetWorksheetValue(WorksheetHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		return (ExcelWorksheet)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static WorksheetHandle* SetWorksheet(WorksheetHandle* self, ExcelWorksheet value)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Target = value;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeWorksheet(WorksheetHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static WorksheetHandle* InitWorksheet(WorksheetHandle* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = intPtr.ToInt64();
		return self;
	}

	/// <summary>
	/// The workbook handle follows the worksheet pattern: Init allocates an empty handle, Set
	/// retargets it, Get reads it, and Free releases it and zeroes the word.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ExcelFile GetExcelFile(ExcelFileHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		return (ExcelFile)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ExcelFile GetExcelFileValue(ExcelFileHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		return (ExcelFile)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ExcelFileHandle* SetExcelFile(ExcelFileHandle* self, ExcelFile value)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Target = value;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeExcelFile(ExcelFileHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ExcelFileHandle* InitExcelFile(ExcelFileHandle* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = intPtr.ToInt64();
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FdGetExporter(FdExportType type, IFdReportExporter** pExporter)
	{
		// Both lookups defer to the factory; FdGetReporter also passes the report kind.
		return FactoryGetExporter(type, pExporter);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FdGetReporter(FdExportType type, FdReportType reportType, IFdReportExporter** pExporter)
	{
		return FactoryGetReporter(type, reportType, pExporter);
	}

	/// <summary>
	/// Registers all five report kinds in a fixed order, then returns the constant false regardless
	/// of what registration did.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool FdRegisterDefaultExporters()
	{
		RegisterElemList();
		RegisterPLListVp();
		RegisterAcListVp();
		RegisterPLListCp();
		RegisterEscapeWays();
		return false;
	}

	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// Wraps both the original load failure and the one raised while cleaning up after it, so
		// that neither is lost.
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True only when the stored reason is above 1; the values 0 and 1 give false.
		return __scrt_native_dllmain_reason > 1u;
	}

	[SecuritySafeCritical]
	internal unsafe static int DefaultDomainKeepAlive(void* cookie)
	{
		// Keeps a boxed int alive and returns 0; the cookie is not read.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		// True when per-process initializers exist and have not run, or when native initializers
		// exist, have not run, and the native startup state is still 0. Example: per-process done
		// and native pending with state 0 gives true; a nonzero startup state makes the native
		// half false.
		return (HasPerProcessInitializers() && !perProcessInitialized) || (HasNativeInitializers() && !nativeInitialized && (int)__scrt_current_native_startup_state == 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsUninitialization()
	{
		// Uninitialization is needed exactly when the default domain was entered.
		return defaultDomainEntered;
	}

	/// <summary>
	/// Each Reset method puts one flag or progress field back to 0 and touches nothing else, such
	/// as domainCount or the lock.
	/// </summary>
	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetInitializedVtables()
	{
		initializedVtables = (CrtImplementationDetails.Progress)0;
	}

	internal static void ResetInitializedNative()
	{
		initializedNative = (CrtImplementationDetails.Progress)0;
	}

	internal static void ResetInitializedPerProcess()
	{
		initializedPerProcess = (CrtImplementationDetails.Progress)0;
	}

	internal static void ResetInitializedPerAppDomain()
	{
		initializedPerAppDomain = (CrtImplementationDetails.Progress)0;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* self)
	{
		// Each stage overwrites the message text before doing its work, so a failure reports the
		// text of the last stage that started. Here, a failure in KeepAliveInDefaultDomain reports
		// the default-appdomain message.
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		KeepAliveInDefaultDomain();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* self)
	{
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load during registration for the unload events.\n");
		// Registering DomainUnload here connects unload events to the once-only shutdown path
		// below.
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		// Runs the per-domain exit callbacks. DomainUnload and Cleanup both call this before
		// deciding whether the default domain must also be torn down.
		_app_exit_callback();
	}

	/// <summary>
	/// The order matters. The exit callbacks run first, then the native runtime is shut down, but
	/// only when nativeInitializedByModule is set, and nativeInitializedByModule is cleared so the
	/// shutdown does not run twice.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DefaultDomainExitCallback(void* cookie)
	{
		_exit_callback();
		// perProcessInitialized and nativeInitialized are cleared whichever branch runs, so a
		// later NeedsNativeInitialization sees that work as not done.
		perProcessInitialized = false;
		if (nativeInitializedByModule)
		{
			_cexit();
			__scrt_current_native_startup_state = (__scrt_native_startup_state)0;
			nativeInitializedByModule = false;
		}
		nativeInitialized = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void DomainUnload(object sender, EventArgs e)
	{
		// The Exchange lets only the first caller through when several unload events race, and
		// initialized must be nonzero, so an unload before setup completes does nothing.
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			// The decrement comes before the callbacks. Only the domain whose decrement reaches 0
			// also uninitializes the default domain. Example: with domainCount 2, the first unload
			// leaves 1 and skips that step, and the second leaves 0 and runs it.
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallback();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
	{
		try
		{
			// Same decrement and teardown as DomainUnload, without the once-only flag.
			// InitializeLanguageSupport calls this only after its own increment, which keeps the
			// count balanced.
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallback();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception nestedException)
		{
			// A failure during cleanup is rethrown together with the original load error.
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
	{
		// Allocates the empty message handle at the start of the LanguageSupport object. The other
		// methods reach it through the same cast, so the message handle must be the first member.
		InitMessageText((MessageTextHandle*)self);
		return self;
	}

	[SecurityCritical]
	internal unsafe static void DestructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
	{
		// Frees the message handle; the object must not be used for messages after this.
		FreeMessageText((MessageTextHandle*)self);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
	{
		bool domainCounted = false;
		// The increment sits in the finally block of an empty try inside a constrained region.
		// This means it cannot be split from setting domainCounted by an asynchronous abort.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The message is set before the count is raised, so even the earliest failure has text
			// to report.
			SetMessageText((MessageTextHandle*)self, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				domainCounted = true;
			}
			// The stages run after the count is raised, so any failure in them leads to Cleanup
			// below.
			InitializeStages(self);
		}
		catch (Exception innerException)
		{
			// domainCounted records whether the count was raised, so Cleanup never decrements a
			// count that was not incremented.
			if (domainCounted)
			{
				Cleanup(self, innerException);
			}
			// GetMessageText returns the message of the latest stage, which becomes the text of
			// the thrown load exception.
			ThrowModuleLoadException(GetMessageText((MessageTextHandle*)self), innerException);
		}
		catch
		{
			if (domainCounted)
			{
				Cleanup(self, null);
			}
			ThrowModuleLoadException(GetMessageText((MessageTextHandle*)self), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetMessageText(MessageTextHandle* self)
	{
		// Message text uses the same GCHandle-in-a-word scheme as the worksheet and workbook
		// handles.
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		return (string)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static MessageTextHandle* SetMessageText(MessageTextHandle* self, string value)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Target = value;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeMessageText(MessageTextHandle* self)
	{
		IntPtr ptr = new IntPtr(*(long*)self);
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static MessageTextHandle* InitMessageText(MessageTextHandle* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = intPtr.ToInt64();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		// A null lockHandle means no lock exists yet. Otherwise the raw pointer is turned back
		// into the GCHandle it was made from and returned boxed.
		if (lockHandle != null)
		{
			IntPtr ptr = new IntPtr(lockHandle);
			return GCHandle.FromIntPtr(ptr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		SetLockHandle(value);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool IsLockInitialized()
	{
		int exists;
		// The lock counts as initialized whenever GetLockObject returns an object.
		if (GetLockObject() == null)
		{
			exists = 0;
		}
		else
		{
			exists = 1;
		}
		return exists != 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockReference()
	{
		// The first reference creates the lock object and resets the count, so the increment below
		// starts it at 1. Example: three InitializeLock calls leave 3, and only the third
		// ReleaseLock brings it to 0 and destroys the handle.
		if (!IsLockInitialized())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveLockReference()
	{
		// Each call must pair with an earlier AddLockReference; the handle is destroyed only when
		// the count reaches exactly 0.
		lockRefCount--;
		if (lockRefCount == 0)
		{
			DestroyLockHandle();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		// EnterLock and ExitLock need the lock to exist. TryEnterLock and TryExitLock check first
		// and return false when it does not.
		Monitor.Enter(GetLockObject());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(GetLockObject());
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		// Adds a reference, creating the lock on first use, then reports whether the lock object
		// now exists.
		AddLockReference();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLock()
	{
		RemoveLockReference();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		// Returns 0 and leaves the list untouched when the lock cannot be set up; otherwise the
		// list is ready and the result is 1.
		int result = 0;
		if (InitializeLock())
		{
			// 256 bytes hold 32 entries of 8 bytes each, which matches the size of 32 set below.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			// Begin and end start out equal, which marks the list as empty.
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32uL;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 even when the lock is not initialized; in that case
		// the per-domain list fields keep their previous values.
		if (InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// Finds this module through a type defined in it.
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// The incoming pointer value is treated as a metadata token, resolved to a method in this
		// module, and turned into that method's entry point. A value that is not a method token in
		// this module makes ResolveMethodHandle throw.
		IntPtr intPtr = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		return (delegate*<void*>)intPtr.ToPointer();
	}
}
