using System.IO;
using Microsoft.Web.WebView2.Core;

namespace PelneVel.Services;

/// <summary>One WebView2 environment shared by the reading pane, the ads and the compose preview.</summary>
public static class AppWeb
{
    private static readonly object Gate = new();
    private static Task<CoreWebView2Environment>? _env;

    public static Task<CoreWebView2Environment> EnvAsync()
    {
        lock (Gate)
        {
            if (_env != null) return _env;
            // A failed start stays failed; the callers then hide what needs the browser.
            try
            {
                _env = CoreWebView2Environment.CreateAsync(null, Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelneVel", "WebView2"));
            }
            catch (Exception ex) { _env = Task.FromException<CoreWebView2Environment>(ex); }
            return _env;
        }
    }
}
