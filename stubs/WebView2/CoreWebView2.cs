// Stand-in for the WebView2 browser control's core (the served package needs Edge's native runtime, which Linux
// and Mono lack): navigation is plain HTTP that follows redirects itself and keeps the cookies servers set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public bool AllowSingleSignOnUsingOSPrimaryAccount { get; set; }
    }

    public class CoreWebView2Environment
    {
        internal CookieContainer Cookies = new CookieContainer();

        /// <summary>
        /// Ignores all three arguments, unlike WebView2, which uses them for the runtime folder,
        /// the user data folder and the browser options.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return Later(() => new CoreWebView2Environment());
        }

        // Completes through the calling thread's message loop, as the real control's asynchronous calls do.
        internal static Task<T> Later<T>(Func<T> result)
        {
            var done = new TaskCompletionSource<T>();
            (SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext()).Post(_ =>
            {
                try
                {
                    done.SetResult(result());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }
    }

    public class CoreWebView2
    {
        readonly WinForms.WebView2 _view;
        readonly CoreWebView2Environment _environment;
        CancellationTokenSource _navigation;

        internal CoreWebView2(WinForms.WebView2 view, CoreWebView2Environment environment)
        {
            _view = view;
            _environment = environment;
            CookieManager = new CoreWebView2CookieManager(environment);
            Profile = new CoreWebView2Profile(environment);
        }

        public CoreWebView2CookieManager CookieManager { get; }

        public CoreWebView2Profile Profile { get; }

        /// <summary>
        /// Navigation here fetches pages without rendering them or running script, and raises no
        /// NavigationCompleted, unlike WebView2.
        /// </summary>
        public void Navigate(string uri)
        {
            Stop();
            _navigation = new CancellationTokenSource();
            Browse(new Uri(uri), _navigation.Token);
        }

        internal void Stop()
        {
            _navigation?.Cancel();
        }

        private async void Browse(Uri uri, CancellationToken cancel)
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = _environment.Cookies }))
            {
                try
                {
                    await CoreWebView2Environment.Later(() => uri);
                    for (var redirects = 0; !cancel.IsCancellationRequested; redirects++)
                    {
                        if (redirects > 20)
                        {
                            throw new HttpRequestException("Too many redirects.");
                        }
                        _view.Text = uri.AbsoluteUri;
                        _view.OnNavigationStarting(new CoreWebView2NavigationStartingEventArgs(uri.AbsoluteUri));
                        using (var response = await http.GetAsync(uri, cancel))
                        {
                            if ((int)response.StatusCode / 100 != 3 || response.Headers.Location == null)
                            {
                                return;
                            }
                            uri = new Uri(uri, response.Headers.Location);
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
                {
                    if (!cancel.IsCancellationRequested)
                    {
                        _view.Text = uri.AbsoluteUri + Environment.NewLine + ex.Message;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds only the URI, whereas WebView2's arguments also let a handler cancel the navigation
    /// through Cancel.
    /// </summary>
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public class CoreWebView2CookieManager
    {
        readonly CoreWebView2Environment _environment;

        internal CoreWebView2CookieManager(CoreWebView2Environment environment)
        {
            _environment = environment;
        }

        public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
        {
            // A null or empty uri fails the task here, whereas WebView2 then returns every cookie
            // of the profile.
            return CoreWebView2Environment.Later(() => _environment.Cookies.GetCookies(new Uri(uri)).Cast<Cookie>().Select(c => new CoreWebView2Cookie(c)).ToList());
        }
    }

    public class CoreWebView2Cookie
    {
        readonly Cookie _cookie;

        internal CoreWebView2Cookie(Cookie cookie)
        {
            _cookie = cookie;
        }

        public string Name => _cookie.Name;

        public string Value => _cookie.Value;

        // A copy that keeps the domain, path and flags the server set.
        public Cookie ToSystemNetCookie() => new Cookie(_cookie.Name, _cookie.Value, _cookie.Path, _cookie.Domain) { Secure = _cookie.Secure, HttpOnly = _cookie.HttpOnly };
    }

    public class CoreWebView2Profile
    {
        readonly CoreWebView2Environment _environment;

        internal CoreWebView2Profile(CoreWebView2Environment environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// Only drops the cookies, unlike WebView2, which also clears the cache, history and other
        /// browsing data.
        /// </summary>
        public Task ClearBrowsingDataAsync()
        {
            return CoreWebView2Environment.Later(() => _environment.Cookies = new CookieContainer());
        }
    }
}
