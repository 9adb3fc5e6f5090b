/*
 * Hosts the instance's add-in sign-in page in an embedded browser. When navigation reaches a URL
 * containing home/signinaddin, it copies that URL's cookies from the WinINet store into _cookies
 * and closes. Callers read _cookies after the form closes. It stays null if the form closes
 * earlier or no cookies come back.
 */
using System;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public partial class FormRenriVioAuth: Form
    {

        /// <summary>
        /// Flag that makes InternetGetCookieEx include HttpOnly cookies in its result.
        /// </summary>
        private const int InternetCookieHttponly = 0x00002000;
        private string _renriVioInstanceURL;
        public System.Net.CookieContainer _cookies;

        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookieEx(
            string url,
            string cookieName,
            System.Text.StringBuilder cookieData,
            ref int size,
            Int32 dwFlags,
            IntPtr lpReserved);


        public FormRenriVioAuth(string RenriVioInstanceURL)
        {
            // A trailing slash is ensured so that the designer's appended account/signinaddin
            // lands under the base path, e.g. base .../app becomes .../app/account/signinaddin.
            if (RenriVioInstanceURL.EndsWith("/")) { _renriVioInstanceURL = RenriVioInstanceURL; }
            else { RenriVioInstanceURL = RenriVioInstanceURL + "/"; _renriVioInstanceURL = RenriVioInstanceURL; }
            InitializeComponent(_renriVioInstanceURL);
        }
        //this is main function for getting the Uri cookies

        public static System.Net.CookieContainer GetUriCookieContainer(Uri uri)
        {
            System.Net.CookieContainer cookies = null;
            // Determine the size of the cookie
            int datasize = 8192 * 16;
            System.Text.StringBuilder cookieData = new System.Text.StringBuilder(datasize);
            // On failure the call writes back a needed size. A negative size gives up; otherwise
            // one retry is made with a buffer of that size.
            if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
            {
                if (datasize < 0)
                    return null;
                // Allocate stringbuilder large enough to hold the cookie
                cookieData = new System.Text.StringBuilder(datasize);
                if (!InternetGetCookieEx(
                    uri.ToString(),
                    null, cookieData,
                    ref datasize,
                    InternetCookieHttponly,
                    IntPtr.Zero))
                    return null;
            }
            
            if (cookieData.Length > 0)
            {
                cookies = new System.Net.CookieContainer();
                // WinINet returns name=value pairs separated by semicolons, while SetCookies
                // expects a comma-separated header, hence the replacement.
                cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
            }
            return cookies;
        }
        
        private void RenriVioAuthSignIn_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            RenriVioAuthSignIn.ScriptErrorsSuppressed = true;
            // The match is case-insensitive, so the redirect after sign-in is detected whatever
            // casing the URL has.
            if (e.Url.ToString().ToLower().Contains("home/signinaddin"))
            {
                _cookies = GetUriCookieContainer(e.Url);
                Close();
            }
        }

        private void RenriVioAuthSignIn_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            
        }

    }
}
