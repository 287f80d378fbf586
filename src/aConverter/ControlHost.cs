using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace WPF_Hosting_Win32_Control
{
	/// <summary>
	/// Hosts a plain Win32 child window in WPF; the player draws its video into it. HwndHost keeps
	/// the window at the place and size the layout gives the host.
	/// </summary>
	public class ControlHost : HwndHost
	{
		private const int WS_CHILD = 0x40000000;
		private const int WS_VISIBLE = 0x10000000;

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hWnd);

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			IntPtr hwnd = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE, 0, 0, 0, 0, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			return new HandleRef(this, hwnd);
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			DestroyWindow(hwnd.Handle);
		}
	}
}
