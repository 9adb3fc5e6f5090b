/*
 * Sends authenticated HTTP requests to an instance, reusing the cookies captured at sign-in.
 * ExecuteQuery builds a RestSharp request per call against the base address, and pingOP posts to
 * planner/ping with HttpWebRequest. Both return the response body as text.
 */
using RestSharp;
using System;

namespace Project_and_RenriVio_Synch
{
    
    class RenriVioClient 
    {
        private readonly string _renriVioInstanceURL;

        private readonly System.Net.CookieContainer _cookies;

        /// <summary>
        /// The cookie container must be non-null, since every request enumerates it. The base
        /// address gets a trailing slash so relative paths append cleanly.
        /// </summary>
        public RenriVioClient(string renriVioInstanceURL, System.Net.CookieContainer cookies)
        {
            
            if (renriVioInstanceURL.EndsWith("/")) { _renriVioInstanceURL = renriVioInstanceURL; }
            else { renriVioInstanceURL = renriVioInstanceURL + "/"; _renriVioInstanceURL = renriVioInstanceURL; }
            _cookies = cookies;
        }

        public string ExecuteQuery(string query, string verb, string body, string configID, bool hasParam=false, string contentType="application/json", bool isPing = false)
        {

            var request = new RestRequest();
            // Verbs are compared case-insensitively. Only get, post and delete are mapped; any
            // other verb leaves the request's method as constructed.
            if (verb.ToLower() == "get") { request.Method = RestSharp.Method.GET; }
            if (verb.ToLower() == "post") { request.Method = RestSharp.Method.POST; }
            if (verb.ToLower() == "delete") { request.Method = RestSharp.Method.DELETE; }
            
            
            // Cookies are looked up for the Home/SignInAddIn URL, the page whose cookies the
            // sign-in form captured, so cookies scoped to that path are included.
            foreach (System.Net.Cookie cookie in _cookies.GetCookies(new Uri(_renriVioInstanceURL + "Home/SignInAddIn?")))
            {
                request.AddCookie(cookie.Name, cookie.Value);
            }


            request.AddHeader("Content-Type", contentType);
            if (!String.IsNullOrEmpty(body))
            {
                // The body is sent as the raw request body. With no body, an explicit
                // Content-Length of zero is set instead.
                request.AddParameter("application/json", body, RestSharp.ParameterType.RequestBody);
            }
            else { request.AddHeader("Content-Length", "0"); }

            string url=string.Empty;
            if (isPing) 
            {
                url = _renriVioInstanceURL + query;
            }
            else
            {
                url = _renriVioInstanceURL + "api/" + query;
                if (!String.IsNullOrEmpty(configID))
                {
                    // ConfigId joins with ? or & depending on whether the query already carries
                    // parameters. Query items with configID 5 gives api/items?ConfigId=5, while
                    // items?x=1 with hasParam true gives api/items?x=1&ConfigId=5.
                    if (!hasParam)
                        url = _renriVioInstanceURL + "api/" + query + "?ConfigId=" + configID;
                    else
                        url = _renriVioInstanceURL + "api/" + query + "&ConfigId=" + configID;
                }
            }

            // A fresh RestClient is created for each call, bound to the full URL built above.
            var client = new RestClient(url);
            
            var response = client.Execute(request);

            return response.Content;
        }

        public string pingOP()
        {
            var httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(_renriVioInstanceURL + "planner/ping");
            httpWebRequest.CookieContainer = new System.Net.CookieContainer();
            // The cookies are copied into the new container so the ping carries the signed-in
            // session.
            foreach (System.Net.Cookie cookie in _cookies.GetCookies(new Uri(_renriVioInstanceURL + "Home/SignInAddIn?")))
            {
                httpWebRequest.CookieContainer.Add(cookie);
                
            }
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentLength = 0;
            try
            {
                // GetResponse throws a WebException for error statuses, which reaches the caller.
                using (System.IO.Stream webStream = httpWebRequest.GetResponse().GetResponseStream())
                {
                    if (webStream == null)
                        throw new Exception("Null webStream");

                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(webStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;

            }
        }

    }
}
