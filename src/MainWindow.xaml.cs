/*
 * Hosts a WebView2 page that provides the sprite-sheet UI and links it to native features. On
 * Loaded it creates a WebView2 environment with a per-user data folder and disables browser
 * extras. It then writes the embedded index.html to a temp folder mapped to a virtual https host,
 * registers both host objects and navigates there. Event handlers keep navigation on that host,
 * and zoom and window-state changes are pushed into the page as script. SavePng and OpenUrl are
 * reached from script through AppCtrlHostObject.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.Json;

namespace SpriteSheetGen;

public partial class MainWindow : Window
{
    private const string VirtualHost = "ahk.localhost";
    private const string IndexResourceName = "SpriteSheetGen.Pages.index.html";

    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
        StateChanged += MainWindow_StateChanged;
    }

    /// <summary>
    /// Navigate is called only after the folder mapping and host objects are in place, so the first
    /// load can resolve the virtual host and reach gui and appCtrl.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SpriteSheetGen", "WebView2");
        var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
        await WebView.EnsureCoreWebView2Async(env);
        var core = WebView.CoreWebView2;
        core.Settings.AreDevToolsEnabled = false;
        core.Settings.AreDefaultContextMenusEnabled = false;
        core.Settings.AreBrowserAcceleratorKeysEnabled = false;
        core.Settings.IsStatusBarEnabled = false;
        core.Settings.IsSwipeNavigationEnabled = false;

        var webRoot = ExtractWebRoot();
        core.SetVirtualHostNameToFolderMapping(
            VirtualHost, webRoot,
            CoreWebView2HostResourceAccessKind.Allow);

        core.AddHostObjectToScript("gui", new GuiHostObject(this));
        core.AddHostObjectToScript("appCtrl", new AppCtrlHostObject(this));

        core.NavigationStarting += Core_NavigationStarting;
        core.NewWindowRequested += Core_NewWindowRequested;
        core.PermissionRequested += Core_PermissionRequested;

        WebView.ZoomFactorChanged += WebView_ZoomFactorChanged;

        core.Navigate($"https://{VirtualHost}/index.html");
    }

    // Extracts the embedded web page resource into a single file under %TEMP% and
    // returns the folder used as the virtual host root.
    private static string ExtractWebRoot()
    {
        // File.Create truncates, so the page on disk is rewritten on every start and matches the
        // embedded resource.
        var webRoot = Path.Combine(Path.GetTempPath(), "SpriteSheetGen", "WebRoot");
        Directory.CreateDirectory(webRoot);

        using (var resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(IndexResourceName)
            ?? throw new InvalidOperationException($"Embedded resource '{IndexResourceName}' not found."))
        using (var fileStream = File.Create(Path.Combine(webRoot, "index.html")))
        {
            resStream.CopyTo(fileStream);
        }

        // Copy icon.png alongside the page so the HTML title bar can show it.
        var iconSrc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon.png");
        if (File.Exists(iconSrc))
            File.Copy(iconSrc, Path.Combine(webRoot, "icon.png"), overwrite: true);

        return webRoot;
    }

    private void Core_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var uri = e.Uri;
        if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            if (!uri.StartsWith($"https://{VirtualHost}/", StringComparison.OrdinalIgnoreCase))
                e.Cancel = true;
        }
    }

    private void Core_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Marking the request handled without supplying a new window suppresses every popup,
        // including target=_blank links.
        e.Handled = true;
    }

    private void Core_PermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
    {
        // Only clipboard reading is granted. Other permission kinds keep their default state.
        if (e.PermissionKind == CoreWebView2PermissionKind.ClipboardRead)
            e.State = CoreWebView2PermissionState.Allow;
    }

    private void WebView_ZoomFactorChanged(object sender, EventArgs e)
    {
        // For example, a ZoomFactor of 1.25 gives pct 125, which is passed as a plain number to
        // the page's showZoomHint function.
        var pct = Math.Round(WebView.ZoomFactor * 100);
        WebView.CoreWebView2.ExecuteScriptAsync($"showZoomHint({pct})");
    }

    private void MainWindow_StateChanged(object sender, EventArgs e)
    {
        // StateChanged can fire before Loaded has created the core, so script is sent only once
        // the core exists.
        if (WebView.CoreWebView2 == null) return;
        var script = WindowState == WindowState.Maximized
            ? "document.body.classList.add('ahk-maximized')"
            : "document.body.classList.remove('ahk-maximized')";
        WebView.CoreWebView2.ExecuteScriptAsync(script);
    }

    public void SavePng(string base64)
    {
        var dlg = new SaveFileDialog
        {
            FileName = "spritesheet.png",
            DefaultExt = ".png",
            Filter = "PNG Image (*.png)|*.png"
        };
        // Cancelling the dialog returns without writing a file or reporting a status.
        if (dlg.ShowDialog(this) != true) return;

        var bytes = Convert.FromBase64String(base64);
        File.WriteAllBytes(dlg.FileName, bytes);

        // Serializing yields a quoted, escaped JavaScript string literal, so paths containing
        // quotes or backslashes cannot break the injected setStatus call.
        var msg = JsonSerializer.Serialize($"✔ Saved: {dlg.FileName}");
        WebView.CoreWebView2.ExecuteScriptAsync($"setStatus({msg}, \"ok\")");
    }

    public void OpenUrl(string url)
    {
        // Only absolute http or https URLs are handed to the shell, which opens them in the
        // default browser. Anything else is dropped silently.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return;

        try { Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }); }
        catch { /* best effort — ignore failures */ }
    }
}
