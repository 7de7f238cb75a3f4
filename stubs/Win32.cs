// Stand-ins for the Win32 and C++ runtime structs that appear only in the module's extern
// signatures. The module never passes one, so they hold no fields.
internal struct _OVERLAPPED
{
}

internal struct _SYSTEMTIME
{
}

internal struct _FILETIME
{
}

internal struct _SECURITY_ATTRIBUTES
{
}

internal struct _BY_HANDLE_FILE_INFORMATION
{
}

internal struct _EXCEPTION_POINTERS
{
}

internal struct _s__ThrowInfo
{
}

internal struct __std_exception_data
{
}

internal struct HWND__
{
}
