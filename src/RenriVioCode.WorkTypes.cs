/*
 * Fetches the configuration record named by _configID from the RenriVio instance with a GET and
 * turns its WorkTypes array into a list of work type objects. The reply is first checked against a
 * fixed unauthorized message, then parsed as JSON. Each entry's Name and Id are copied as strings,
 * and its numeric ListType code is mapped to the ListType enum.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        public List<Extension.RenriVioObject.RenriVioWorkType> GetRenriVioWorkTypes()
        {
            var workTypesReturned = new List<Extension.RenriVioObject.RenriVioWorkType>();
            var client = new RenriVioClient(_renriVioInstanceURL, _cookies);

            // The client is built from the class's stored instance URL and cookies.
            dynamic result = client.ExecuteQuery("config", "GET", null, _configID);

            // A null reply or the literal text "null" skips parsing and returns an empty list.
            if (result != null && result.ToString() != "null")
            {
                // The unauthorized reply is plain text, not JSON, so it is caught here before
                // DeserializeObject would fail on it.
                if (result.ToString() == "You are unauthorized to access this resource")
                {
                    throw new Exception("You are unathorized to access this recource. Please login with a valid account.");
                }

                dynamic obj = JsonConvert.DeserializeObject(result.ToString());
                // An empty reply deserializes to null and gives the empty list.
                if (obj != null && obj.WorkTypes != null)
                {
                    foreach (var workType in obj.WorkTypes)
                    {
                        var newWorkType = new Extension.RenriVioObject.RenriVioWorkType();
                        newWorkType.Name = workType.Name.ToString();
                        newWorkType.WorkTypeId = workType.Id.ToString();
                        // The code is compared as text, so a JSON number 3 becomes "3".
                        string type = workType.ListType.ToString();
                        if (type != null)
                        {
                            // For example, code "3" gives CustomList; a code outside 0–3 leaves
                            // ListType at its default value.
                            switch (type) {
                                case "0":
                                    newWorkType.ListType = Extension.RenriVioObject.ListType.Task;
                                    break;
                                case "1":
                                    newWorkType.ListType = Extension.RenriVioObject.ListType.Backlog;
                                    break;
                                case "2":
                                    newWorkType.ListType = Extension.RenriVioObject.ListType.Unknown;
                                    break;
                                case "3":
                                    newWorkType.ListType = Extension.RenriVioObject.ListType.CustomList;
                                    break;
                            }
                        }
                        // Entries are added in the order the reply lists them.
                        workTypesReturned.Add(newWorkType);
                    }
                }
            }

            return workTypesReturned;
        }
    }
}
