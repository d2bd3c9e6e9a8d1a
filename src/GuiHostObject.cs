/*
 * Lets page script, where it is registered as "gui", minimize, maximize or restore the WPF window
 * and drag it by an HTML title bar. Every call runs synchronously on the window's dispatcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SpriteSheetGen;

[ComVisible(true)]
public class GuiHostObject
{
    [DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    private const int WM_NCLBUTTONDOWN = 0xA1;
    private const int HTCAPTION = 0x2;

    private readonly Window _window;

    public GuiHostObject(Window window)
    {
        _window = window;
    }

    public void Minimize()
    {
        _window.Dispatcher.Invoke(() => _window.WindowState = WindowState.Minimized);
    }

    public void Maximize()
    {
        _window.Dispatcher.Invoke(() => _window.WindowState = WindowState.Maximized);
    }

    public void Restore()
    {
        _window.Dispatcher.Invoke(() => _window.WindowState = WindowState.Normal);
    }

    public void StartDrag()
    {
        _window.Dispatcher.Invoke(() =>
        {
            var hwnd = new WindowInteropHelper(_window).Handle;
            // Releasing mouse capture and then sending a non-client left-button-down on the
            // caption area makes Windows start its own window-move loop, as if the real title bar
            // had been pressed.
            ReleaseCapture();
            SendMessage(hwnd, WM_NCLBUTTONDOWN, new IntPtr(HTCAPTION), IntPtr.Zero);
        });
    }
}
