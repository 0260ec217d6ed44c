/*
 * Wraps Win32 window and monitor calls for the popup. GetForeground captures the window that had
 * focus so Restore can hand focus back later, BringToFront raises a WPF window, and
 * GetCursorMonitor reports the bounds of the monitor under the mouse pointer in WPF units.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Cliply.App.Interop;

/// <summary>
/// 팝업을 띄우기 전의 포그라운드 창을 기억했다가, 붙여넣기 전에 되돌립니다.
/// </summary>
public static class ForegroundWindowHelper
{
    private const uint MonitorDefaultToNearest = 2;

    public static nint GetForeground() => NativeMethods.GetForegroundWindow();

    public static void Restore(nint hwnd)
    {
        // Skips a zero handle or one whose window has since closed, so a stale handle captured
        // earlier is ignored.
        if (hwnd != nint.Zero && NativeMethods.IsWindow(hwnd))
        {
            NativeMethods.SetForegroundWindow(hwnd);
        }
    }

    public static void BringToFront(Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        // Handle stays zero until the WPF window's native window exists, so an unshown window is
        // left alone.
        if (hwnd != nint.Zero)
        {
            NativeMethods.SetForegroundWindow(hwnd);
        }
    }

    /// <summary>DIP 단위가 아니라 픽셀 단위이므로 WPF 창 배치에 쓰려면 DPI 배율로 환산해 줍니다.</summary>
    public static (Rect VirtualScreen, Rect WorkArea) GetCursorMonitor(double dpiScale)
    {
        // Divides pixels by the scale. At 1.5, a left edge of 2880 px becomes 1920 DIP.
        Rect ToDip(NativeMethods.RECT r, double scale) => new(r.Left / scale, r.Top / scale, r.Width / scale, r.Height / scale);

        NativeMethods.GetCursorPos(out var point);
        var monitor = NativeMethods.MonitorFromPoint(point, MonitorDefaultToNearest);

        var info = new NativeMethods.MONITORINFO { Size = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        // If the monitor query fails, SystemParameters.WorkArea is used for both rectangles; it is
        // already in DIPs, so it is not divided.
        if (!NativeMethods.GetMonitorInfo(monitor, ref info))
        {
            var fallback = SystemParameters.WorkArea;
            return (fallback, fallback);
        }

        return (ToDip(info.Monitor, dpiScale), ToDip(info.Work, dpiScale));
    }
}
