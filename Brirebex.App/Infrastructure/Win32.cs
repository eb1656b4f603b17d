using System.Runtime.InteropServices;

namespace Brirebex.App.Infrastructure;

internal static class Win32
{
    private const int GwlExStyle = -20;
    private const long WsExTransparent = 0x00000020;
    private const long WsExLayered = 0x00080000;

    /// <summary>
    /// Lets clicks pass through the overlay to the game below. Only Windows handles are Win32
    /// windows, so elsewhere this does nothing.
    /// </summary>
    public static void MakeOverlayClickThrough(IntPtr handle)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        var style = GetWindowLongPtr(handle, GwlExStyle).ToInt64();
        SetWindowLongPtr(handle, GwlExStyle, new IntPtr(style | WsExLayered | WsExTransparent));
    }

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
}
