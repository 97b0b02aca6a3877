/*
 * Holds the load, unload and locking logic of a module that mixes managed code with native
 * imports, along with entry points for isometric runs, linked drawings and Isogen information
 * dialogs. Initialize raises a shared reference count and stores a per-stage failure message
 * through a GCHandle kept inside the caller's LanguageSupport block. On any failure it runs
 * Cleanup and then throws a module-load error. DomainUnload and Cleanup both lower the same count,
 * and whichever caller brings it to zero also runs the process-wide teardown. A reference-counted
 * lock must be set up before _initatexit_m or _initatexit_app_domain will allocate their exit
 * lists. The remaining members forward to native string, array, data-link and dialog helpers
 * declared as extern.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using System.Runtime.CompilerServices;

using System.Runtime.ConstrainedExecution;

using System.Security;

using System.Threading;

using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.ZenlaTro.PnP3dIsoUI;

internal partial class Module1 {
	/// <summary>
	/// FixedAddressValueType keeps each of these static value-type fields at one address for its
	/// whole lifetime, so native code holding a pointer to one keeps seeing the live value.
	/// </summary>
	[FixedAddressValueType]
	internal static b.Progress.State vtablesProgress;
	[FixedAddressValueType]
	internal static bool initializedFlag;
	[FixedAddressValueType]
	internal static b.Progress.State perAppDomainProgress;
	[FixedAddressValueType]
	internal static b.Progress.State nativeProgress;
	/// <summary>
	/// DomainUnload swaps this from 0 to 1 so its teardown runs once; ResetUninitializeStarted sets
	/// it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitializeStarted;
	/// <summary>
	/// DomainUnload does nothing while this is 0; ResetEntered puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int entered;
	[FixedAddressValueType]
	internal static b.Progress.State perProcessProgress;
	/// <summary>
	/// Capacity of the app-domain exit list in entries, set to 32 by _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;
	/// <summary>
	/// Encoded start of the app-domain exit list; the end pointer below is given the same value,
	/// which marks the list as empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Number of AddLockRef calls not yet matched by ReleaseLockRef; the lock is let go when this
	/// drops back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;
	/// <summary>
	/// Raw GCHandle value for the lock; GetLockHandle treats null as no handle, and AddLockRef
	/// clears it before the lock object is passed to il.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Externs marked MethodImplOptions.Unmanaged without DllImport are bound as native methods;
	/// PreserveSig keeps their signatures exactly as written, with no HRESULT rewriting.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static unsafe extern void* _getFiberPtrId();

	/// <summary>
	/// The DllImport declarations use the Cdecl convention and set SetLastError, so
	/// Marshal.GetLastWin32Error can read the native error code right after a call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void Sleep(uint p0);

	/// <summary>
	/// Initialize calls this with the stage message from the handle target and the exception that
	/// stopped the load, or null for a non-Exception throw.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public static extern void ThrowModuleLoadException(string p0);

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadFailure();

	/// <summary>
	/// Cleanup passes the original load error first and the teardown error second.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	/// <summary>
	/// RegisterUnloadEvents passes DomainUnload here.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	/// <summary>
	/// NativeExitCallback calls this only while br is set.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public static extern void terminate();

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.i* ConstructNarrowString(std.i* p0, std.i* p1);

	/// <summary>
	/// Paired with the ConstructNarrowString overloads and takes the same storage pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void DestroyNarrowString(std.i* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* NarrowStringData(std.i* p0);

	/// <summary>
	/// The @ prefix lets the C# keyword new serve as a method name; memory from it pairs with
	/// delete.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(ulong p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void DeleteArray(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.exception* ConstructException(std.exception* p0, std.exception* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyException(std.exception* p0);

	/// <summary>
	/// Both exit-list initialisers store their list start only in the form this returns;
	/// _decode_pointer is the matching reverse call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void* _encoded_null();

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.i* ConstructNarrowString(std.i* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.w* ConstructWideString(std.w* p0, char* p1);

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyWideString(std.w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.w* AssignWideString(std.w* p0, std.w* p1);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern char* WideStringData(std.w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern AcPp3dAppServices* AcPp3dGetAppServices();

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* QueryDataLinksManager(AcPpDataLinksManager* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void _invalid_parameter_noinfo();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public unsafe static extern AcPpStringArray* InitializeStringArray(AcPpStringArray* p0, int p1, char* p2);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* ConstructException(std.exception* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern sbyte* ExceptionMessage(std.exception* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.w* ConstructWideString(std.w* p0);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.w* ConstructWideString(std.w* p0, std.w* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.w* AssignWideString(std.w* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.w* AppendWideString(std.w* p0, std.w* p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.w* AppendWideString(std.w* p0, char* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.ad* WideStringBegin(std.w* p0, std.ad* p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.ae* WideStringBegin(std.w* p0, std.ae* p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.ae* WideStringEnd(std.w* p0, std.ae* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* WideStringBuffer(std.w* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void ProcessWideString(std.w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void RunQuickIso();

	/// <summary>
	/// The U1 attributes marshal each bool as a single byte, so only that byte decides the true or
	/// false value passed across.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool CompareStringArrays(AcPpStringArray* p0, AcPpStringArray* p1, AcPpStringArray* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void FillStringArrays(std.w* p0, AcPpStringArray* p1, AcPpStringArray* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ProcessStringArray(AcPpStringArray* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void SetFirstOption([MarshalAs(UnmanagedType.U1)] bool p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void SetSecondOption([MarshalAs(UnmanagedType.U1)] bool p0);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void SetThirdOption([MarshalAs(UnmanagedType.U1)] bool p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void HandleWideString(std.w* p0);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ShowIsogenMessage(std.w* p0, PnP3dIsogenMessageEnclosure p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ShowIsogenMessageForObject(AcDbObjectId p0, std.w* p1, PnP3dIsogenMessageEnclosure p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// ShowIsogenInformation calls this only after its dialog closes with OK.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool AddIsogenInformation(PnP3dIsogenInformationItemType p0);

	/// <summary>
	/// Object-specific form called by ShowIsogenInformationForObject with the id it was given.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool AddIsogenInformationToObject(AcDbObjectId p0, PnP3dIsogenInformationItemType p1);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern _EPpDataLinksStatus GetDataLinksProperties(AcPpDataLinksManager* p0, int* p1, AcPpStringArray* p2, AcPpStringArray* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern ushort towupper(ushort p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	/// <summary>
	/// Like the standard _wtoi64, this returns 0 when the text holds no number that can be
	/// converted.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern long _wtoi64(char* p0);

	/// <summary>
	/// As in the C runtime, p1 is the buffer size in wide characters, and the result is the count
	/// written, or 0 when the formatted text does not fit.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern ulong wcsftime(char* p0, ulong p1, char* p2, tm* p3);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// As in Win32, p2 is the buffer size in characters, and a path longer than the buffer is cut
	/// short rather than reported through the result alone.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern AcPpStringArray* ConstructStringArray(AcPpStringArray* p0, AcPpStringArray* p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern AcPpStringArray* ConstructStringArray(AcPpStringArray* p0, int p1, int p2);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void DestroyStringArray(AcPpStringArray* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool FindInStringArray(AcPpStringArray* p0, char* p1, int* p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public unsafe static extern AcPpStringArray* RemoveStringArrayItem(AcPpStringArray* p0, int p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// As in the C runtime, a return of 0 means the time in p1 was converted into p0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _localtime64_s(tm* p0, long* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern AcString* ConstructAcString(AcString* p0, char* p1);

	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern AcString* ConstructAcString(AcString* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyAcString(AcString* p0);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern char* AcStringPointer(AcString* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern AcString* AssignAcString(AcString* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int CompareAcString(AcString* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged), DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.w* ConcatenateWideStrings(std.w* p0, std.w* p1, char* p2);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.w* ConcatenateWideStrings(std.w* p0, char* p1, std.w* p2);

	[SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.w* ConcatenateWideStrings(std.w* p0, std.w* p1, std.w* p2);

	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool WideStringEquals(std.w* p0, char* p1);

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeStartupStateValid() {
		int num;
		// uint.MaxValue marks a reason that was never set; if the DllMain reason is unset the
		// state counts as valid.
		if (__native_dllmain_reason == uint.MaxValue) {
			num = 0;
		} else {
			num = 1;
		}

		// The byte cast only tests num for zero, and num is 0 only when the DllMain reason equals
		// uint.MaxValue.
		if ((byte)num == 0) {
			return true;
		}
		bool result;
		// Reached only with a DllMain reason set; any set vcclrit reason then makes the state
		// valid without looking at the DllMain value.
		if (__native_vcclrit_reason == uint.MaxValue) {
			result = false;
		} else {
			result = true;
		}

		if (result) {
			return true;
		}

		// Otherwise the state is valid only when the DllMain reason is neither 0 nor 1.
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// The cookie is ignored and 0 is always returned.
	/// </summary>
	internal static unsafe int KeepAliveCallback(void* cookie) {
		// A boxed constant is kept alive so the callback has observable work and is not optimised
		// away.
		GC.KeepAlive((object)int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization() {
		// For example, if gx() is false, gy() is true, bn is false and the native startup state is
		// 0, the second clause holds and the result is true; a nonzero startup state in that case
		// gives false.
		bool result;
		// Setup is needed when a stage has not been marked done and, for the second stage, native
		// startup has not begun.
		if (gx() && !bk || gy() && !bn && (0 == (int)__native_startup_state)) {
			result = true;
		} else {
			result = false;
		}

		return result;
	}

	/// <summary>
	/// Each Reset method writes zero or false to a single static, and none of them touches the lock
	/// or the exit lists.
	/// </summary>
	internal static void ResetEntered() {
		entered = 0;
	}

	internal static void ResetUninitializeStarted() {
		uninitializeStarted = 0;
	}

	internal static void ResetInitializedFlag() {
		initializedFlag = false;
	}

	internal static void ResetVtablesProgress() {
		vtablesProgress = (b.Progress.State)0;
	}

	internal static void ResetNativeProgress() {
		nativeProgress = (b.Progress.State)0;
	}

	internal static void ResetPerProcessProgress() {
		perProcessProgress = (b.Progress.State)0;
	}

	internal static void ResetPerAppDomainProgress() {
		perAppDomainProgress = (b.Progress.State)0;
	}

	/// <summary>
	/// The stage message is set before ha runs, so any failure reported afterwards through
	/// GetHandleTarget carries this text.
	/// </summary>
	internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* s) {
		SetHandleTarget((d*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ha();
	}

	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(b.LanguageSupport* s) {
		SetHandleTarget((d*)s, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	/// <summary>
	/// Wrapper that Cleanup uses; DomainUnload calls _app_exit_callback directly.
	/// </summary>
	internal static void InvokeAppExitCallback() {
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback first, then sets bk and bn to false whether or not the C runtime was
	/// started here, and always returns 0.
	/// </summary>
	internal static unsafe int NativeExitCallback(void* cookie) {
		_exit_callback();
		bk = false;
		// The C runtime is shut down and the startup state reset only if this module started it.
		if (br) {
			_cexit();
			__native_startup_state = (__enative_startup_state)0;
			br = false;
		}
		bn = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments) {
		// Teardown runs at most once: only after entry, and only for the first caller to swap
		// uninitializeStarted from 0 to 1.
		if (entered != 0 && 0 == Interlocked.Exchange(ref uninitializeStarted, 1)) {
			// The shared count is read at the decrement itself, so only the caller that takes it
			// to zero runs the process-wide teardown, and it does so after the app-domain exit
			// callbacks.
			bool num = Interlocked.Decrement(ref bo) == 0;
			_app_exit_callback();
			if (num) {
				hr();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
	internal unsafe static void Cleanup(b.LanguageSupport* s, Exception innerException) {
		try {
			// This undoes the increment made in Initialize; when it reaches zero, process-wide
			// teardown follows the app-domain exit callbacks.
			bool num = Interlocked.Decrement(ref bo) == 0;
			InvokeAppExitCallback();
			if (num) {
				hr();
			}
		} catch (Exception ex) {
			// The teardown error is wrapped together with the original load error, so neither is
			// lost.
			ThrowNestedModuleLoadException(innerException, ex);
		} catch {
			// A non-Exception throw during teardown is passed on as null next to the original
			// error.
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
	internal static unsafe void Initialize(b.LanguageSupport* s) {
		bool flag = false;
		// PrepareConstrainedRegions must come directly before the try it marks as a constrained
		// execution region, which is why it is repeated before the inner try.
		RuntimeHelpers.PrepareConstrainedRegions();
		try {
			// Each stage stores its own message in the handle target, so a failure reports the
			// stage that was reached.
			SetHandleTarget((d*)s, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in a finally block of a constrained region, so it cannot be cut
			// short by a thread abort; flag then tells the catch whether a matching decrement is
			// owed.
			try {
			} finally {
				Interlocked.Increment(ref bo);
				flag = true;
			}
			// Any exception from ho reaches the handlers below with flag already true, so Cleanup
			// lowers the count again before the error is thrown.
			ho(s);
		} catch (Exception ex) {
			if (flag) {
				Cleanup(s, ex);
			}
			// Whatever caused the failure, the load is always reported as a module-load error
			// carrying the last stage message.
			ThrowModuleLoadException(GetHandleTarget((d*)s), ex);
		} catch {
			if (flag) {
				Cleanup(s, null);
			}
			// The bare catch handles throws not caught as System.Exception and reports them with
			// no inner exception, still after Cleanup when flag is set.
			ThrowModuleLoadException(GetHandleTarget((d*)s), null);
		}
	}

	/// <summary>
	/// The handle is written into the block s points to and s is returned, so the block needs at
	/// least 8 writable bytes; DestructLanguageSupport frees the handle again.
	/// </summary>
	internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* s) {
		AllocateHandle((d*)s);
		return s;
	}

	internal static unsafe void DestructLanguageSupport(b.LanguageSupport* s) {
		FreeHandle((d*)s);
	}

	[DebuggerStepThrough]
	internal static unsafe d* AllocateHandle(d* s) {
		// The handle is allocated empty and its raw value is written into the first 8 bytes of s;
		// SetHandleTarget and GetHandleTarget read it back from there.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)s = (long)intPtr;
		return s;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeHandle(d* s) {
		IntPtr value = new IntPtr(*(long*)s);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Free();
		*(long*)s = 0L;
	}

	[DebuggerStepThrough]
	internal static unsafe d* SetHandleTarget(d* s, string message) {
		IntPtr value = new IntPtr(*(long*)s);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Target = message;
		return s;
	}

	/// <summary>
	/// Returns null if no message has been set since AllocateHandle, because the handle is
	/// allocated with an empty target.
	/// </summary>
	internal static unsafe string GetHandleTarget(d* s) {
		IntPtr value = new IntPtr(*(long*)s);
		GCHandle gCHandle = (GCHandle)value;
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	internal static unsafe ValueType GetLockHandle() {
		// With no lock handle, null is returned instead of a boxed GCHandle.
		if (lockHandle != null) {
			IntPtr value = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized() {
		if (im() == null) {
			return false;
		}
		return true;
	}

	[DebuggerStepThrough]
	internal unsafe static void AddLockRef() {
		// The first reference creates the lock object and resets the count, so the count starts at
		// 1 after this call.
		if (!IsLockInitialized()) {
			object value = new object();
			lockHandle = (void*)0;
			il(value);
			lockRefCount = 0;
		}
		// For example, two calls with no lock yet leave lockRefCount at 1 after the first and 2
		// after the second, because only the first resets it.
		lockRefCount++;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnterLock() {
		bool result = false;
		if (IsLockInitialized()) {
			System.Threading.Monitor.Enter(im());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ExitLock() {
		bool result = false;
		if (IsLockInitialized()) {
			System.Threading.Monitor.Exit(im());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock() {
		AddLockRef();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockRef() {
		// When the last reference is dropped the lock is released; calling this more often than
		// AddLockRef drives the count below zero.
		lockRefCount--;
		if (lockRefCount == 0) {
			// io runs only when the count goes from 1 to 0.
			io();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m() {
		bool flag = true;
		int result = 0;
		if (InitializeLock() == flag) {
			// 256 bytes hold 32 eight-byte function pointers, which is why the list size is set to
			// 32; the begin and end pointers start equal, marking an empty list.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			// The list start is kept only in encoded form, and dd starts as the same encoded
			// value, so begin and end match.
			dc = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			dd = dc;
			db = 32uL;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain() {
		bool flag = true;
		if (InitializeLock() == flag) {
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		// Unlike _initatexit_m, this always reports success, even when the lock could not be set
		// up.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle() {
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken) {
		ModuleHandle moduleHandle = GetThisModuleHandle();
		// The pointer value is a metadata method token, which is resolved in this module to a
		// callable address.
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
		// GetFunctionPointer gives a native-callable address for the resolved method, which is
		// then cast to the returned function-pointer type.
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Both accessors call the same AcStringPointer import, so the const form returns the same
	/// pointer.
	/// </summary>
	internal unsafe static char* GetAcStringPointer(AcString* s) {
		return AcStringPointer(s);
	}

	internal unsafe static char* GetAcStringConstPointer(AcString* s) {
		return AcStringPointer(s);
	}

	/// <summary>
	/// Returns whatever AssignAcString returns and passes pwsz through unchanged.
	/// </summary>
	internal unsafe static AcString* AssignAcStringValue(AcString* s, char* pwsz) {
		return AssignAcString(s, pwsz);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool OpenLinkedDrawing() {
		bool opened = false;
		bool wasReadOnly = false;
		// The arguments turn off the default drawing and tie the database to no document, so it
		// starts empty and ReadDwgFile fills it.
		Database database = new Database(false, true);
		try {
			string drawingPath = IsometricResultsDetail.drawing2open_;
			// A read-only drawing would make the SaveAs below fail, so the flag is cleared first
			// and restored after the save; if any step throws, the attribute is restored and the
			// drawing is not opened.
			if ((File.GetAttributes(drawingPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
				wasReadOnly = true;
				File.SetAttributes(drawingPath, FileAttributes.Normal);
			}
			// The file is opened for reading with sharing allowed, so the drawing can be loaded
			// even when another handle to it is already open.
			database.ReadDwgFile(drawingPath, FileShare.ReadWrite, true, null);
			// Each run gives the drawing a fresh fingerprint in braced "B" form, for example
			// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, so it is treated as a new file rather than a
			// copy of an earlier one.
			Guid guid = Guid.NewGuid();
			string fingerprintGuid = guid.ToString("B");
			database.FingerprintGuid = fingerprintGuid;
			// The existing thumbnail is kept, because this side database has no view from which to
			// draw a new preview.
			database.RetainOriginalThumbnailBitmap = true;
			// The drawing is saved back to the same path in the AC1024 format, so the reopened
			// file is always in that format whatever it was before.
			database.SaveAs(drawingPath, DwgVersion.AC1024);
			if (wasReadOnly) {
				File.SetAttributes(drawingPath, FileAttributes.ReadOnly);
			}
		} catch (Exception) {
			// Putting the attribute back is itself guarded, so a failure there is ignored and
			// false is still returned.
			if (wasReadOnly) {
				try {
					File.SetAttributes(IsometricResultsDetail.drawing2open_, FileAttributes.ReadOnly);
				} catch (Exception) {
				}
			}
			// Returning from the catch still runs the finally, so the side database is disposed on
			// failure too.
			return opened;
		} finally {
			// The side database must be disposed before Open below, or its handle on the file
			// could clash with the editor's open.
			database.Dispose();
		}
		try {
			// The check uses Commands.DWG2open_ while the path opened is
			// IsometricResultsDetail.drawing2open_; both must be set for a drawing to be opened.
			if (Commands.DWG2open_ != "") {
				string drawingPath = IsometricResultsDetail.drawing2open_;
				// The false argument opens the drawing for editing, not read-only.
				Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Open(drawingPath, false);
				// True is returned only when the opened document has become the active one; a
				// failed or inactive open gives false.
				if (document.IsActive) {
					opened = true;
				}
			}
		} catch (Exception) {
		}
		// opened stays false when Open or the IsActive check throws, or when the document does not
		// become active.
		return opened;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShowIsogenInformation() {
		IsogenInformationDlg isogenInformationDlg = new IsogenInformationDlg();
		// The object is added only when the user confirms with OK; cancelling returns false and
		// adds nothing.
		if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(isogenInformationDlg) == DialogResult.OK) {
			return AddIsogenInformation((PnP3dIsogenInformationItemType)isogenInformationDlg.InformationType);
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShowIsogenInformationForObject(AcDbObjectId id, int type) {
		IsogenInformationDlg isogenInformationDlg = new IsogenInformationDlg();
		// The dialog starts on the caller's type, and the type chosen by the user is read back
		// after it closes.
		isogenInformationDlg.InformationType = (PnPIsogenInformationType)type;
		DialogResult dialogResult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(isogenInformationDlg);
		// The choice is read even after Cancel, but it is used only when the result is OK.
		int informationType = (int)isogenInformationDlg.InformationType;
		if (dialogResult == DialogResult.OK) {
			return AddIsogenInformationToObject(id, (PnP3dIsogenInformationItemType)informationType);
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool UnlockIsogen() {
		return Commands.unLockIsogen();
	}

	/// <summary>
	/// isQuick is passed to ky as it is.
	/// </summary>
	internal static void startIsoRun([MarshalAs(UnmanagedType.U1)] bool isQuick) {
		ky(isQuick);
	}

	/// <summary>
	/// The result of OpenLinkedDrawing is dropped, so callers of this command cannot tell whether
	/// the drawing opened.
	/// </summary>
	internal static void openDWGLink() {
		OpenLinkedDrawing();
	}

	/// <summary>
	/// Calls the native quick run directly, not through startIsoRun.
	/// </summary>
	internal static void plantQuickIso() {
		RunQuickIso();
	}

	internal static void plantProductionIso() {
		// A production run is started by passing false, the same flag startIsoRun uses for
		// non-quick runs.
		kq(false);
	}
}
