/*
 * Asks the RenriVio instance for a work plan by id and reports whether it is still usable, meaning
 * it came back and is not marked archived.
 */
using System;
using System.Windows.Forms;
using RestSharp;
using RestSharp.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace Project_and_RenriVio_Synch
{
    internal partial class RenriVioCode
    {
        public bool IsPlanStillValid(string planId)
        {
            var client = new RenriVioClient(_renriVioInstanceURL, _cookies);
            dynamic response = client.ExecuteQuery("workplan/" + planId, "GET", null, _configID, false, "application/json", false);
            // A missing reply or the literal text null counts as no plan, so it falls through to
            // false.
            if (response != null && response.ToString() != "null")
            {
                dynamic plan = JsonConvert.DeserializeObject(response.ToString());
                if (plan.Archived != null)
                {
                    if (!Convert.ToBoolean(plan.Archived.ToString()))
                        return true;
                }
                else
                {
                    // A plan with no Archived field is treated as active.
                    return true;
                }
            }
            return false;
        }
    }
}
