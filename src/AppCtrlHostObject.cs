/*
 * Exposed to page script as "appCtrl"; each call is marshalled onto the window's dispatcher to
 * shut down the app, save a PNG or open a URL through MainWindow.
 */
using System.Windows;

namespace SpriteSheetGen;

[System.Runtime.InteropServices.ComVisible(true)]
public class AppCtrlHostObject
{
    private readonly MainWindow _window;

    public AppCtrlHostObject(MainWindow window)
    {
        _window = window;
    }

    public void close()
    {
        _window.Dispatcher.Invoke(() => Application.Current.Shutdown());
    }

    public void savePng(string base64)
    {
        _window.Dispatcher.Invoke(() => _window.SavePng(base64));
    }

    public void openUrl(string url)
    {
        _window.Dispatcher.Invoke(() => _window.OpenUrl(url));
    }
}
