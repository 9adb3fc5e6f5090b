/*
 * Shows the service's sign-in page in an embedded WebView2 browser. When the browser starts to
 * navigate to a home/signinaddin path whose query has no code=, it copies that address's cookies
 * into the public _cookies container and closes the form. The constructor normalizes the address,
 * picks a user-data folder and starts browser setup without waiting for it, and the navigation
 * handler then does the capture. Callers read _cookies after the form closes, and null there means
 * nothing was captured.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch.Forms
{
    public class FormRenriVioAuth_WebView2 : Form
    {
        /// <summary>
        /// Stays null until the redirect is seen and at least one cookie exists for that address.
        /// Closing the window before then leaves it null.
        /// </summary>
        public CookieContainer _cookies;
        string _renrivioInstanceUrl;
        string _tempPathWebView;
        string _userLocalPathWebView;

        public FormRenriVioAuth_WebView2(string renrivioInstanceUrl)
        {
            // Adds a trailing slash only when it is missing. A base path ending in "app" becomes
            // "app/", giving "app/account/signinaddin" and not "appaccount/signinaddin".
            if (renrivioInstanceUrl.EndsWith("/"))
            {
                _renrivioInstanceUrl = renrivioInstanceUrl;
            }
            else
            {
                _renrivioInstanceUrl = renrivioInstanceUrl + "/";
            }

            _tempPathWebView = Path.GetTempPath();

            try
            {
                // Browser profile data, including cookies from earlier sign-ins, is kept in a
                // per-user folder. If building or creating that folder throws, the temp folder is
                // used instead, and a failure there is not caught.
                _userLocalPathWebView = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenriVioForProject", "WebView2");

                Directory.CreateDirectory(_userLocalPathWebView);
            }
            catch (Exception)
            {
                _userLocalPathWebView = _tempPathWebView;
                Directory.CreateDirectory(_userLocalPathWebView);
            }


            InitializeComponent();
            // This is declared async void, so the constructor returns before the browser exists,
            // and an exception thrown inside it does not reach this caller.
            InitializeWebView2Async();
        }

        /// <summary>
        /// 初始化webview2
        /// </summary>
        public async void InitializeWebView2Async()
        {
            var envOptions = new CoreWebView2EnvironmentOptions
            {
                AllowSingleSignOnUsingOSPrimaryAccount = true
            };

            var env = await CoreWebView2Environment.CreateAsync(
               null,
               _userLocalPathWebView,
               envOptions
               );

            // Binds the control to the custom environment, which must finish before CoreWebView2
            // is used, because it is null until then.
            await RenriVioSignInWebView.EnsureCoreWebView2Async(env);

            RenriVioSignInWebView.CoreWebView2.Navigate(_renrivioInstanceUrl + "account/signinaddin");
        }

        /// <summary>
        /// 监听跳转，用于截取重定向到 home/signinaddin 的信息中的 Cookies (.AspNetCore.Session) 信息
        /// 这些信息将在登录完成后，跳转到 home/signinaddin 页面时，进行记录
        /// 后续所有的请求都把这些 cookies 放到请求头里，这样才可以获得连接权限
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="evt"></param>
        private async void RenriVioSignInWebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs evt)
        {
            var uri = new Uri(evt.Uri);

            // The path test ignores case and matches part of the path, so "/Home/SignInAddin"
            // counts. A navigation to that path whose query contains "code=" is skipped, and the
            // form stays open.
            if (uri.AbsolutePath.ToLower().Contains("home/signinaddin") && !uri.Query.ToLower().Contains("code="))
            {
                _cookies = await GetUriCookieContainerWebView2(evt.Uri);
                // _cookies is assigned by the awaited copy before Close is called, so code that
                // runs once the form has closed sees the result.
                Close();
            }
        }

        private void FormRenriVioAuth_WebView2_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private async Task ClearWebView2BrowserData()
        {
            if (RenriVioSignInWebView.CoreWebView2 != null)
            {
                await RenriVioSignInWebView.CoreWebView2.Profile.ClearBrowsingDataAsync();
            }
        }

        /// <summary>
        /// Returns null when the browser is not ready or no cookies match the address; otherwise a
        /// container holding those cookies with the domain, path and flags the service set.
        /// </summary>
        private async Task<System.Net.CookieContainer> GetUriCookieContainerWebView2(string uri)
        {
            // Null, not an empty container, is what tells the caller that nothing was captured.
            CookieContainer cookiesContainer = null;

            if (RenriVioSignInWebView == null || RenriVioSignInWebView.CoreWebView2 == null)
            {
                return cookiesContainer;
            }

            System.Collections.Generic.List<CoreWebView2Cookie> cookies = await RenriVioSignInWebView.CoreWebView2.CookieManager.GetCookiesAsync(uri);

            var cookiesToCopy = new List<Cookie>();

            foreach (var coreCookieToCopy in cookies)
            {
                cookiesToCopy.Add(coreCookieToCopy.ToSystemNetCookie());
            }

            if (cookiesToCopy.Count > 0)
            {
                // Each cookie is copied whole, so later requests to any path of the service carry it.
                cookiesContainer = new CookieContainer();
                cookiesToCopy.ForEach(cookiesContainer.Add);
            }

            return cookiesContainer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRenriVioAuth_WebView2));
            this.RenriVioSignInWebView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.RenriVioSignInWebView)).BeginInit();
            this.SuspendLayout();
            // 
            // RenriVioSignInWebView
            // 
            this.RenriVioSignInWebView.AllowExternalDrop = true;
            this.RenriVioSignInWebView.CreationProperties = null;
            this.RenriVioSignInWebView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.RenriVioSignInWebView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RenriVioSignInWebView.Location = new System.Drawing.Point(0, 0);
            this.RenriVioSignInWebView.Name = "RenriVioSignInWebView";
            this.RenriVioSignInWebView.Size = new System.Drawing.Size(579, 603);
            this.RenriVioSignInWebView.TabIndex = 0;
            this.RenriVioSignInWebView.ZoomFactor = 1D;
            this.RenriVioSignInWebView.NavigationStarting += RenriVioSignInWebView_NavigationStarting;
            // 
            // FormRenriVioAuth_WebView2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(579, 603);
            this.Controls.Add(this.RenriVioSignInWebView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormRenriVioAuth_WebView2";
            this.Text = "RenriVio Sign In";
            this.FormClosed += new FormClosedEventHandler(this.FormRenriVioAuth_WebView2_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.RenriVioSignInWebView)).EndInit();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 RenriVioSignInWebView;
    }
}
