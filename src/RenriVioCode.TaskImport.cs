/*
 * Sends task imports to a RenriVio instance, either straight to a work plan's import route or by
 * starting a server-side publish process whose record can later be fetched by id. Each method
 * builds a new client from the shared instance URL and cookies, sends JSON with the shared config
 * id, and returns the response as an untyped deserialized object.
 */
namespace Project_and_RenriVio_Synch
{
    using Newtonsoft.Json;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Net;
    using System.Runtime.CompilerServices;
    using static System.Net.WebRequestMethods;

    internal partial class RenriVioCode
    {
        #region Process 1 RenriVio Synch Code

        public object ImportTask(object tasksImportObject, string planID, Guid workTypeId)
        {
            try
            {
                RenriVioClient renrivioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
                // The route is built by plain concatenation, so planID goes into the path exactly
                // as given.
                return JsonConvert.DeserializeObject(renrivioClient.ExecuteQuery("workplan/" + planID + "/tasks/import", "POST", JsonConvert.SerializeObject(tasksImportObject), _configID));
            }
            catch (Exception e)
            {
                // The rethrown exception keeps only the message, not the original type or inner
                // exception.
                throw new Exception(e.Message);
            }
        }

        #region Process 2 RenriVio Synch Code

        public object ImportTask_ServerSide(object taskImportObject, string planID)
        {
            try
            {
                RenriVioClient renrivioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);

                // The tasks travel as a process value under the key ImportTasks, not as the
                // request body itself.
                var values = new Dictionary<string, object>
                    {
                        { "ImportTasks", taskImportObject }
                    };

                dynamic o = new ExpandoObject();
                // Guid.Parse throws on a malformed planID, and the catch below rewraps that like
                // any other failure.
                o.PlanId = Guid.Parse(planID);
                o.Name = "ProjectPublish";
                o.Values = values;
                o.Overwrite = true;
                o.Priority = 100;
                return JsonConvert.DeserializeObject(renrivioClient.ExecuteQuery("config/process/start", "POST", JsonConvert.SerializeObject(o), _configID));
            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
        }

        public object GetPublishProcessInfoById(string processId)
        {
            try
            {
                RenriVioClient renrivioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
                return JsonConvert.DeserializeObject(renrivioClient.ExecuteQuery("config/process/" + processId, "GET", null, _configID, false, "application/json", false));
            }
            catch (Exception)
            {
                // Any failure yields null instead of an exception, so callers must check for null.
                return null;
            }
        }

        #endregion Process 2 RenriVio Synch Code

        #endregion Process 1 RenriVio Synch Code
    }
}
