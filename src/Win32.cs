/*
 * Win32 and COM interop declarations for the Windows Forms code: window message and notification
 * codes, the NMHDR header, SendMessage, word-splitting helpers for message parameters and wininet
 * cookie lookup, plus the IOleCommandTarget interface with its OLECMD structures.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal class Win32
{
	// winuser.h
	public enum WM
	{
		WM_NULL =                       0x0000,
		WM_PAINT =                      0x000F,
		WM_ERASEBKGND =                 0x0014,
		WM_SIZE =                       0x0005,
        WM_DRAWITEM =                   0x002B,
		WM_NOTIFY =                     0x004E,
		WM_LBUTTONDOWN =                0x0201,
		WM_LBUTTONUP =                  0x0202,
		WM_USER =                       0x0400,
		/// <summary>
		/// WM_USER + 0x1C00 gives 0x2000; adding a message number to this base gives its reflected
		/// form.
		/// </summary>
		WM_REFLECT =					WM_USER + 0x1C00, // CommCtrl.h
	}

	public enum OCM
	{
		OCM__BASE =                     ((int)WM.WM_USER+0x1c00),
		/// <summary>
		/// Evaluates to 0x2000 + 0x4E = 0x204E, the reflected WM_NOTIFY that Windows Forms passes
		/// back to the control that sent the notification.
		/// </summary>
		OCM_NOTIFY =                    ((int)WM.WM_REFLECT+(int)WM.WM_NOTIFY)
	}

	public enum NM
	{
		/// <summary>
		/// Notification codes are negative offsets from zero, so they must be compared with
		/// NMHDR.code as signed ints.
		/// </summary>
		NM_FIRST =			    		(0-  0), // (0U-  0U)
		NM_CUSTOMDRAW =					(0- 12), // (NM_FIRST-12)
		NM_CLICK =						(0-  2), // (NM_FIRST-2)
	}


	public enum TVN
	{
		TVN_FIRST =						(0-400),	// treeview
		TVN_BEGINDRAGA =				(0-407), // TVN_FIRST - 7
		TVN_BEGINDRAGW =				(0-456), // TVN_FIRST - 56
	}

	/// <summary>
	/// Sequential layout keeps the field order the same as the native header, so a notification
	/// lParam can be marshalled onto this struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR
	{
		public IntPtr  hwndFrom;
		public IntPtr idFrom;
		public int code;
	}

	[DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true)]
	public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    // LPARAMから下位ワードを取得します。
    public static uint GetLoword(uint param)
    {
        // Example: 0x00030002 gives 0x0002 here and 0x0003 from GetHiword.
        return param & 0xFFFF;
    }

    // LPARAMから上位ワードを取得します。
    public static uint GetHiword(uint param)
    {
        return (param >> 16) & 0xFFFF;
    }

    /// <summary>
    /// size is passed both ways: it carries the buffer capacity in and the length written or
    /// required back out.
    /// </summary>
    [DllImport("wininet.dll")]
    public static extern bool
    InternetGetCookie(string url, string name, System.Text.StringBuilder data,
                      ref uint size);
}


/// <summary>
/// COM calls go through the vtable by position, so the methods here must stay in the native
/// interface's order.
/// </summary>
[ComImport, Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IOleCommandTarget
{
	void QueryStatus(ref Guid pguidCmdGroup, uint cCmds,
		[MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] OLECMD[] prgCmds,
		ref OLECMDTEXT CmdText);
	void Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdExecOpt,
		ref object pvaIn, ref object pvaOut);
}

[StructLayout(LayoutKind.Sequential)]
public struct OLECMD
{
	public uint cmdID;
	public uint cmdf;
}

[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
public struct OLECMDTEXT
{
	public uint cmdtextf;
	public uint cwActual;
	public uint cwBuf;
	/// <summary>
	/// Marshalled inline as a fixed 100-character buffer, not as a pointer, so the struct size
	/// matches the native layout.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=100)]
	public string rgwz;
}
