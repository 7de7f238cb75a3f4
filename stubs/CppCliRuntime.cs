// Stand-in for the C++/CLI runtime support that a mixed module is linked with: the staged start
// (InitializeStages), the per-process and per-app-domain exit lists, the lock that guards them,
// the exceptions a failed start throws and the uninitializer that runs the module's exit work when
// the domain unloads or the process ends. Written from what Module1.cs calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
	/// <summary>0 not started, 1 started, 2 finished.</summary>
	internal enum Progress
	{
	}

	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message)
			: base(message)
		{
		}

		internal ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// A start that failed, then failed again while cleaning up: keeps both exceptions.
	/// </summary>
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		internal Exception NestedException { get; }
	}

	/// <summary>
	/// Keeps the modules' exit handlers and runs them, last registered first, when the domain
	/// unloads or the process ends.
	/// </summary>
	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.DomainUnload += RunHandlers;
			AppDomain.CurrentDomain.ProcessExit += RunHandlers;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (handlers)
			{
				handlers.Push(handler);
			}
		}

		private void RunHandlers(object sender, EventArgs e)
		{
			lock (handlers)
			{
				while (handlers.Count > 0)
				{
					handlers.Pop()(sender, e);
				}
			}
		}
	}

	/// <summary>
	/// The start's state on the stack: its first field is the text of the stage under way.
	/// </summary>
	internal struct LanguageSupport
	{
		internal MessageTextHandle _messageText;
	}

	internal class ThisModule
	{
	}
}

/// <summary>Holds a GCHandle to the start's message text.</summary>
internal struct MessageTextHandle
{
	internal long _handle;
}

internal enum __scrt_native_startup_state
{
}

internal partial class Module1
{
	/// <summary>The DLL-main reason seen last; uint.MaxValue is no reason.</summary>
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>The per-process part is initialised.</summary>
	internal static bool perProcessInitialized;

	/// <summary>The native part is initialised.</summary>
	internal static bool nativeInitialized;

	/// <summary>The native part was initialised by this module's own start.</summary>
	internal static bool nativeInitializedByModule;

	/// <summary>The default domain was entered.</summary>
	internal static bool defaultDomainEntered;

	/// <summary>The count of domains the module has started in.</summary>
	internal static int domainCount;

	/// <summary>
	/// Begin and end of the per-process exit list, both encoded, each entry an encoded
	/// delegate*&lt;void&gt;. Like the app-domain list's they are typed void*: Mono 6.8 can't load a
	/// pointer to a function-pointer type.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitbegin_m;

	[FixedAddressValueType]
	internal unsafe static void* __onexitend_m;

	/// <summary>The capacity of the per-process exit list, in entries.</summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size;

	/// <summary>The module has per-process initialisers: the exporter registry.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasPerProcessInitializers()
	{
		return true;
	}

	/// <summary>The module has no native initialisers.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasNativeInitializers()
	{
		return false;
	}

	/// <summary>
	/// The staged start. Each stage names itself in the message text, so that a failure reports
	/// where the start stopped, and marks its progress as started, then finished.
	/// </summary>
	internal unsafe static void InitializeStages(CrtImplementationDetails.LanguageSupport* self)
	{
		isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load during vtable initialization.\n");
		initializedVtables = (CrtImplementationDetails.Progress)1;
		initializedVtables = (CrtImplementationDetails.Progress)2;
		InitializeDefaultAppDomain(self);
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load during native initialization.\n");
		initializedNative = (CrtImplementationDetails.Progress)1;
		initializedNative = (CrtImplementationDetails.Progress)2;
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load during process initialization.\n");
		initializedPerProcess = (CrtImplementationDetails.Progress)1;
		if (NeedsNativeInitialization())
		{
			_initatexit_m();
			InitExporterFactory();
			RegisterExporterFactoryCleanup();
			perProcessInitialized = true;
		}
		defaultDomainEntered = true;
		initializedPerProcess = (CrtImplementationDetails.Progress)2;
		SetMessageText((MessageTextHandle*)self, "The C++ module failed to load during appdomain initialization.\n");
		initializedPerAppDomain = (CrtImplementationDetails.Progress)1;
		_initatexit_app_domain();
		initializedPerAppDomain = (CrtImplementationDetails.Progress)2;
		initialized = 1;
		InitializeUninitializer(self);
	}

	/// <summary>Runs the keep-alive in the default domain, here the only one.</summary>
	internal unsafe static void KeepAliveInDefaultDomain()
	{
		DefaultDomainKeepAlive(null);
	}

	internal unsafe static void UninitializeDefaultDomain()
	{
		if (NeedsUninitialization())
		{
			DefaultDomainExitCallback(null);
		}
	}

	/// <summary>
	/// Appends func to the per-process exit list under the lock, doubling the list when it is
	/// full. 0 on success, -1 when there is no list.
	/// </summary>
	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		if (__exit_list_size == 0 || !TryEnterLock())
		{
			return -1;
		}
		try
		{
			void** begin = (void**)DecodePointer(__onexitbegin_m);
			void** end = (void**)DecodePointer(__onexitend_m);
			ulong count = (ulong)(end - begin);
			if (count == __exit_list_size)
			{
				__exit_list_size *= 2;
				begin = (void**)Marshal.ReAllocHGlobal((IntPtr)begin, (IntPtr)(long)(__exit_list_size * 8)).ToPointer();
				end = begin + count;
			}
			*end = EncodePointer(func);
			__onexitbegin_m = EncodePointer(begin);
			__onexitend_m = EncodePointer(end + 1);
			return 0;
		}
		finally
		{
			ExitLock();
		}
	}

	/// <summary>Runs the per-process exit list, last entry first, and frees it.</summary>
	internal unsafe static void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
	}

	/// <summary>Runs the per-app-domain exit list, last entry first, and frees it.</summary>
	internal unsafe static void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
	}

	internal unsafe static void RunExitList(ref void* encodedBegin, ref void* encodedEnd, ref ulong capacity)
	{
		if (capacity == 0)
		{
			return;
		}
		void** begin = (void**)DecodePointer(encodedBegin);
		void** end = (void**)DecodePointer(encodedEnd);
		while (end > begin)
		{
			end--;
			delegate*<void> func = (delegate*<void>)DecodePointer(*end);
			func();
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		encodedBegin = null;
		encodedEnd = null;
		capacity = 0uL;
		ReleaseLock();
	}

	/// <summary>Keeps value as the lock object, through a GCHandle in lockHandle.</summary>
	internal unsafe static void SetLockHandle(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	/// <summary>The lock object, or null when there is none.</summary>
	internal static object GetLockObject()
	{
		ValueType handle = GetLockHandle();
		return handle == null ? null : ((GCHandle)handle).Target;
	}

	/// <summary>Frees the lock object's handle.</summary>
	internal unsafe static void DestroyLockHandle()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
			lockHandle = null;
		}
	}
}
