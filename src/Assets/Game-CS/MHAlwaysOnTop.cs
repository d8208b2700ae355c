/*
 * On the Windows player, puts the calling thread's active window above all non-topmost windows and
 * gives it focus; on any other platform the call does nothing.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// 플레이어 창을 항상 맨 위로 올린다 (Windows 플레이어 전용, user32)
/// </summary>
public class MHAlwaysOnTop : SingletonA<MHAlwaysOnTop>
{
    private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_SHOWWINDOW = 0x0040;

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    private MHAlwaysOnTop()
    {
    }

    public void BringWindowToTop()
    {
        // 다른 플랫폼에서는 아무것도 하지 않음
        if (Application.platform != RuntimePlatform.WindowsPlayer)
            return;

        IntPtr hWnd = GetActiveWindow();
        // With SWP_NOMOVE and SWP_NOSIZE the zero position and size arguments are ignored, so only
        // the z-order changes.
        SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
        SetForegroundWindow(hWnd);
    }
}
