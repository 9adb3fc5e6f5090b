/*
 * Wraps calls to a RenriVio REST service for plan task assignments, task and resource fields, app
 * subscription data, the subscription trial flag, a licence check, resources, cost categories,
 * tasks, status updates and approvals. Each method builds a new RenriVioClient from the shared
 * _renriVioInstanceURL and _cookies and sends a relative path, an HTTP verb, an optional JSON body
 * and _configID through ExecuteQuery. Replies arrive as text and are returned raw, parsed with
 * Json.NET into dictionaries or arrays, or reduced to a boolean. Error handling differs by method:
 * some return null on any exception, while others throw a new Exception that carries only the
 * message.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        /// <summary>
        /// Posts with no body, passing the user in the query string, and deserializes the reply
        /// into a dynamic JSON value. Any exception, from the request or from parsing, is swallowed
        /// and gives null, so callers must check for null.
        /// </summary>
        public dynamic CreateAssignment(string planID, string taskID, string userID)
        {
            try
            {
                var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
                return Newtonsoft.Json.JsonConvert.DeserializeObject(opClient.ExecuteQuery("workplan/" + planID + "/tasks/" + taskID + "/assignments?UserId=" + userID, "POST", null, _configID, true, "application/json", false));
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Maps each task field's InternalName to that field's full JSON token, so callers can read
        /// any property of a field by its internal name.
        /// </summary>
        public Dictionary<string, JToken> GetRenriVioTaskFieldsList()
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            Dictionary<string, JToken> groupTaskFieldsList = new Dictionary<string, JToken>();
            string fieldsList = opClient.ExecuteQuery("tasks/fields", "GET", null, _configID, false, "application/json", false);
            // The service reports an authorization failure with this exact text instead of JSON,
            // so it is thrown as the message before JArray.Parse is tried on it.
            if (fieldsList == "You are unauthorized to access this resource") throw new Exception(fieldsList);
            // An empty reply or the literal text "null" yields an empty dictionary rather than an
            // error.
            if (!String.IsNullOrEmpty(fieldsList) && fieldsList != "null")
            {
                foreach (JToken result in JArray.Parse(fieldsList))
                {
                    // For a duplicate InternalName, the first entry is kept and later ones are
                    // ignored. If an element has no InternalName, the indexer gives null and
                    // ToString throws.
                    if (!groupTaskFieldsList.ContainsKey(result["InternalName"].ToString())) groupTaskFieldsList.Add(result["InternalName"].ToString(), result);
                }
            }
            return groupTaskFieldsList;
        }
        /// <summary>
        /// Reads the subscription record for a fixed app identifier and returns its FieldMapping as
        /// a JArray. It returns null when the reply is empty or "null", when AppProperties is
        /// missing, or when FieldMapping is missing.
        /// </summary>
        public dynamic GetMPPConnectorFieldsMapping()
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            string connectorAppGuid = "298869b2-8622-49fc-9c95-75392ad84fba";
            string groupAppData = opClient.ExecuteQuery("apps/subs/" + connectorAppGuid, "GET", null, _configID, false, "application/json", false);
            if (!String.IsNullOrEmpty(groupAppData) && groupAppData != "null")
            {
                JObject connectorAppData = JObject.Parse(groupAppData);
                if (connectorAppData["AppProperties"] != null) // Project Connect for SharePoint installed
                {
                    // FieldMapping is turned into text and then parsed again. This works if the
                    // service stores it as a JSON array or as a string holding array JSON, because
                    // ToString yields array text in both cases.
                    if (connectorAppData["AppProperties"]["FieldMapping"] == null) return null; // Project Connect for SharePoint is not configured for any group
                    else return JArray.Parse(connectorAppData["AppProperties"]["FieldMapping"].ToString());
                }
            }
            return null; //Project Connect for SharePoint is not installed
        }
        /// <summary>
        /// Returns the bTrial flag from config/subscription. Convert.ToBoolean accepts "True" or
        /// "false" in any letter case, and any other text throws FormatException.
        /// </summary>
        public Boolean IsGroupInTrialMode()
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                string groupSubscriptionTrialData = ((dynamic)opClient.ExecuteQuery("config/subscription", "GET", null, _configID, false, "application/json", false));
                if (!String.IsNullOrEmpty(groupSubscriptionTrialData) && groupSubscriptionTrialData != "null")
                {
                    JObject groupSubscriptionTrialDataObject = JObject.Parse(groupSubscriptionTrialData);
                    if (groupSubscriptionTrialDataObject["bTrial"] != null && !String.IsNullOrEmpty((groupSubscriptionTrialDataObject["bTrial"]).ToString()))
                    {
                        return Convert.ToBoolean(groupSubscriptionTrialDataObject["bTrial"].ToString());
                    }
                }
                // This throw is inside the try, so the catch below replaces it. A missing flag, a
                // parse error and a failed request all reach callers with the same request-error
                // message.
                throw new Exception("Could not determine RenriVio group trial mode!");
            }
            catch
            {
                throw new Exception("Request error when checking renrivio config subscription!");
            }
        }
        /// <summary>
        /// Has no try, so exceptions from ExecuteQuery reach the caller unchanged.
        /// </summary>
        public Boolean DoesAccountHasPJOLicense()
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            // Only a reply of "true", in any letter case, yields true; "false", "yes" or "1" all
            // yield false. A null reply or the text "null" throws.
            string licenseResult = ((dynamic)opClient.ExecuteQuery("apps/checkpol", "GET", null, _configID, false, "application/json", false));
            if (licenseResult == null || licenseResult == "null") throw new Exception("Null Request while checking for Project Online license.");
            else return licenseResult.ToLower() == "true" ? true : false;
        }
        /// <summary>
        /// Sends the same request as GetMPPConnectorFieldsMapping but only checks that the reply
        /// has content. A reply without AppProperties still counts as installed here, while the
        /// mapping method returns null for it.
        /// </summary>
        public bool IsProjectConnectAppInstalled()
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            string connectorAppGuid = "298869b2-8622-49fc-9c95-75392ad84fba";
            string groupAppData = opClient.ExecuteQuery("apps/subs/" + connectorAppGuid, "GET", null, _configID, false, "application/json", false);
            // An empty reply counts as not installed, as the literal reply "null" does.
            return (!String.IsNullOrEmpty(groupAppData) && groupAppData != "null");
        }
        /// <summary>
        /// Returns the raw reply text for all group resources.
        /// </summary>
        public dynamic GetRenriVioResources()
        {
            //Get group resources
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                var groupResourcesResult = opClient.ExecuteQuery("resources", "GET", null, _configID, false, "application/json", false);

                // A null reply makes ToString throw NullReferenceException, which the catch below
                // wraps into a plain Exception.
                if(groupResourcesResult.ToString() == "You are unauthorized to access this resource")
                {
                    throw new Exception(string.Format("{0}! Please check your login account!", groupResourcesResult.ToString()));
                }
                return groupResourcesResult;
            }
            catch(Exception ex)
            {
                // Both the unauthorized case and request failures reach callers as a plain
                // Exception that keeps only the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Works like GetRenriVioResources: it returns raw text, turns the unauthorized reply into
        /// an exception with a login hint and rethrows only the message.
        /// </summary>
        public dynamic GetRenriVioCostCategories()
        {
            //Get Cost Categories
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                var costCategoriesResult = opClient.ExecuteQuery("cost/categories", "GET", null, _configID, false, "application/json", false);

                if(costCategoriesResult.ToString() == "You are unauthorized to access this resource")
                {
                    throw new Exception(string.Format("{0}! Please check your login account!", costCategoriesResult.ToString()));
                }
                return costCategoriesResult;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Has three modes, and getChoices wins over getFieldsType. Take a field with InternalName
        /// "Dept", DisplayName "Department", ColumnType 5 and some Choices. With getChoices it maps
        /// "Dept" to the Choices JSON text, with getFieldsType to "CHOICE", and otherwise to
        /// "Department". There is no unauthorized check, so that reply fails in JArray.Parse and is
        /// rethrown as a parse message.
        /// </summary>
        public Dictionary<string, string> GetRenriVioResourcesCustomFields(bool getChoices = false, bool getFieldsType = false)
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                Dictionary<string, string> resourceFieldsList = new Dictionary<string, string>();
                //get group resources fields
                var groupResourcesFieldsResult = opClient.ExecuteQuery("resources/fields", "GET", null, _configID, false, "application/json", false);
                foreach (JToken resourceField in JArray.Parse(groupResourcesFieldsResult))
                {
                    string resourceFieldInternalName = resourceField["InternalName"].ToString();
                    string resourceFieldDisplayName = resourceField["DisplayName"].ToString();
                    // ColumnType is compared as text, such as "5". A missing DisplayName or
                    // ColumnType throws in every mode, even one that does not use that value.
                    string resourceFieldColumnType = resourceField["ColumnType"].ToString();

                    if (getChoices)
                    {
                        // In choices mode only choice fields are kept, and a choice field without
                        // Choices maps to an empty string.
                        if (resourceFieldColumnType == "5")
                        {
                            if (!resourceFieldsList.ContainsKey(resourceFieldInternalName))
                            {
                                if (resourceField["Choices"] != null)
                                {
                                    resourceFieldsList.Add(resourceFieldInternalName, resourceField["Choices"].ToString());
                                }
                                else
                                {
                                    resourceFieldsList.Add(resourceFieldInternalName, String.Empty);
                                }
                            }
                        }
                    }
                    else if (getFieldsType)
                    {
                        // A ColumnType code the switch does not list, such as "9", leaves this
                        // empty, so the field is still added with an empty type.
                        string resourcefieldColumnType = String.Empty;
                        switch(resourceFieldColumnType)
                        {
                            //0-Text; 1-DateTime; 2-Number; 3-Cost; 4-YesNo; 5-Choice; 6-User; 7-MultiChoice; 8-MultiLine
                            case "0": resourcefieldColumnType = "TEXT"; break;
                            case "1": resourcefieldColumnType = "DATETIME"; break;
                            case "2": resourcefieldColumnType = "NUMBER"; break;
                            case "3": resourcefieldColumnType = "COST"; break;
                            case "4": resourcefieldColumnType = "YESNO"; break;
                            case "5": resourcefieldColumnType = "CHOICE"; break;
                            case "6": resourcefieldColumnType = "USER"; break;
                            case "7": resourcefieldColumnType = "MULTICHOICE"; break;
                            case "8": resourcefieldColumnType = "MULTILINE"; break;
                        }
                        if (!resourceFieldsList.ContainsKey(resourceFieldInternalName)) resourceFieldsList.Add(resourceFieldInternalName, resourcefieldColumnType); 
                    }
                    else 
                    {
                        // For a duplicate InternalName, the display name of the first entry is
                        // kept in every mode.
                        if (!resourceFieldsList.ContainsKey(resourceFieldInternalName)) resourceFieldsList.Add(resourceFieldInternalName, resourceFieldDisplayName);
                    }

                }
                return resourceFieldsList;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw reply for one resource, and any exception gives null.
        /// </summary>
        public dynamic GetSpecificRenriVioResource(string userid)
        {
            //Get group resources
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                return opClient.ExecuteQuery("resources/" + userid, "GET", null, _configID, false, "application/json", false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks for the plan's tasks with HasUpdates=true in the query string and returns the raw
        /// reply. Failures are rethrown with only their message.
        /// </summary>
        public dynamic GetRenriVioTasks(string planID)
        {
            //Get full infor of tasks within group plan
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                return opClient.ExecuteQuery("workplan/" + planID + "/tasks?HasUpdates=true", "GET", null, _configID, true, "application/json", false);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Serializes tasksForStatusUpdate to JSON as the POST body. The remaining ExecuteQuery
        /// arguments keep their default values. Any exception gives null.
        /// </summary>
        public dynamic SetTaskHasUpdateValue(string planID, dynamic tasksForStatusUpdate)
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                return (opClient.ExecuteQuery("workplan/" + planID + "/tasks/setstatusupdates", "POST", Newtonsoft.Json.JsonConvert.SerializeObject(tasksForStatusUpdate), _configID));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds state to the query string as decimal text, so 2 becomes "?State=2", and posts the
        /// serialized tasksForApproval. Any exception gives null.
        /// </summary>
        public dynamic SetTasksApproval (string planID, int state, dynamic tasksForApproval)
        {
            var opClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            try
            {
                return (opClient.ExecuteQuery("workplan/" + planID + "/tasks/approve?State=" + state.ToString(), "POST", Newtonsoft.Json.JsonConvert.SerializeObject(tasksForApproval), _configID, true));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
