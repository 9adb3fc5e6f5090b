/*
 * Checks a RenriVio configuration by fetching it and comparing its id, and creates a named work
 * plan, returning the id the server assigns. Each method builds its own client from the stored
 * instance URL and cookies.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Project_and_RenriVio_Synch
{
    internal partial class RenriVioCode
    {
        public bool IsGroupValid(string configId)
        {
            RenriVioClient oc = new RenriVioClient(_renriVioInstanceURL, _cookies);
            // The request uses the stored _configID; the configId argument is only used in the id
            // comparison below.
            dynamic configResult = oc.ExecuteQuery("config", "GET", null, _configID);
            if (configResult != null && configResult.ToString() != "null")
            {
                // This plain-text reply is caught before deserializing, which expects JSON.
                if (configResult.ToString() == "You are unauthorized to access this resource")
                {
                    return false;
                }
                var config = JsonConvert.DeserializeObject(configResult.ToString());
                if (config.id.ToString() == configId)
                {
                    return true;
                }
            }
            return false;
        }

        public string CreatePlanByName(string planName)
        {
            RenriVioClient oc = new RenriVioClient(_renriVioInstanceURL, _cookies);
            // Serializes as {"WorkPlan":{"Name":planName}}.
            dynamic newPlan = new ExpandoObject();
            newPlan.WorkPlan = new ExpandoObject();
            newPlan.WorkPlan.Name = planName;

            //Execute the POST workplan query on RenriVio
            dynamic result = oc.ExecuteQuery("workplan", "POST", JsonConvert.SerializeObject(newPlan), _configID);
            var parsedResult = JObject.Parse(result);
            return parsedResult.id.ToString();
        }

    }
}
