/*
 * Checks whether a work plan holds tasks and writes task UIDs back onto the tasks of a plan,
 * through REST calls. Each method builds a fresh RenriVioClient from the stored base URL and
 * cookie container, and passes the stored config ID on every query. The constructor sets these
 * fields, so it runs before any call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;


namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        private readonly string _renriVioInstanceURL;
        private readonly CookieContainer _cookies;
        private readonly string _configID;

        public RenriVioCode(string renriVioInstanceURL, CookieContainer cookies, string configID)
        {
            _renriVioInstanceURL = renriVioInstanceURL.EndsWith("/") ? renriVioInstanceURL : renriVioInstanceURL + "/";
            _cookies = cookies;
            _configID = configID;
        }

        /// <summary>
        /// Keys are task keys used in the URL, values are the UIDs to store. One POST is sent per
        /// entry, so an empty dictionary sends nothing.
        /// </summary>
        public void SaveTaskUIDToRenriVio(Dictionary<string, string> NewlyCreatedTasks, string planId)
        {
            RenriVioClient client = new RenriVioClient(this._renriVioInstanceURL, this._cookies);

            foreach (var myTask in NewlyCreatedTasks)
            {
                var renriviokey = myTask.Key;
                var uid = myTask.Value;


                // Serializes to {"Task":{"Fields":{"taskUID":uid}}}, since Json.NET writes an
                // ExpandoObject's members as object properties.
                Dictionary<string, object> customkey = new Dictionary<string, object>() { { "taskUID", uid } };
                dynamic customAttributes = new ExpandoObject();
                customAttributes.Task = new ExpandoObject();
                customAttributes.Task.Fields = customkey;
                var custdata = JsonConvert.SerializeObject(customAttributes);

                client.ExecuteQuery("workplan/" + planId + "/tasks/" + renriviokey, "POST", custdata, _configID);
            }

        }

        /// <summary>
        /// Returns true only when the plan's task list contains a task whose WorkTypeId equals
        /// workType.WorkTypeId. A null workType gives false even when tasks exist.
        /// </summary>
        public bool DoesPlanHasTasks(string renriVioID, RenriVioWorkType workType)
        {
            RenriVioClient client = new RenriVioClient(this._renriVioInstanceURL, this._cookies);
            var response = client.ExecuteQuery("workplan/" + renriVioID + "/tasks", "GET", null, _configID, false, "application/json", false);


            //Check for 403 Forbidden Error ( Accessing RenriVio API with insufficient Priviledge)
            if ((response.ToString() == "You are unauthorized to access this resource"))
            {
                throw new Exception("You are unathorized to access this recource. Please login with a valid account.");
            }
            else if (response.ToString() == "[]")
            {
                return false;
            }
            else
            {
                if (workType != null)
                {
                    JArray tasks = JArray.Parse(response.ToString());
                    foreach (var task in tasks)
                    {
                        // The first match ends the scan.
                        if (task["WorkTypeId"].ToString() == workType.WorkTypeId)
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }
    }
}
