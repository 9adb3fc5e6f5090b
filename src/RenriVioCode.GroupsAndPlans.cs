/*
 * Talks to a RenriVio service through RenriVioClient to delete one work type's tasks from a plan,
 * list the users a plan is shared with, and let the user pick a group or a plan from a sorted
 * list. Each method builds a new client from the shared instance URL and cookies, sends the same
 * config ID, and parses the JSON text reply with Json.NET. The two pickers fill a DataTable whose
 * hidden id column travels beside the display name and pass it to ChooseRenriVioListObjects. They
 * return "NONE" when nothing qualifies and an empty string when the reply is empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        #region <<< Task Sync Methods >>>

        /// <summary>
        /// Remove the tasks of the given work type on the plan
        /// </summary>
        public bool DeleteCurrentPlanTasks(string renriVioID, RenriVioWorkType workType)
        {
            // Fetches every task of the plan, then sends one DELETE request per task whose
            // WorkTypeId equals the given work type's. When workType is null no task matches, so
            // nothing is deleted and the method still returns true.
            RenriVioClient renriVioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            var result = renriVioClient.ExecuteQuery("workplan/" + renriVioID + "/tasks", "GET", null, _configID);

            if (!string.IsNullOrEmpty(result.ToString()))
            {
                try
                {
                    var jsonResult = JArray.Parse(result.ToString());

                    foreach (JToken taskToken in jsonResult)
                    {
                        // A task missing either key throws here and lands in the catch below.
                        string id = taskToken["id"].ToString();
                        string workTypeId = taskToken["WorkTypeId"].ToString();

                        if (workType != null && workTypeId == workType.WorkTypeId)
                        {
                            renriVioClient.ExecuteQuery("workplan/" + renriVioID + "/tasks/" + id, "DELETE", null, _configID);
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    // Any failure while parsing or deleting returns false, but DELETE requests
                    // already sent before the failure are not undone.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region <<< Sharing Methods >>
        public List<string> GetPlanSharedWithUserId(string planId)
        {
            List<string> userIdsSharedWithPlan = new List<string>();
            RenriVioClient renriVioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            var result = renriVioClient.ExecuteQuery("workplan/" + planId + "/user", "GET", null, _configID);
            try
            {
                // If the reply is not a JSON array, parsing throws and the catch below rethrows
                // it.
                var jsonResult = JArray.Parse(result.ToString());

                foreach (JToken userToken in jsonResult)
                {
                    string upn = userToken["upn"].ToString();
                    // Keeps each upn once, in reply order; a reply listing a, b, a yields [a, b].
                    if (!userIdsSharedWithPlan.Contains(upn))
                    {
                        userIdsSharedWithPlan.Add(upn);
                    }
                }

                return userIdsSharedWithPlan;
            }
            catch (WebException ex)
            {
                // Both handlers rethrow a new exception of the same base type carrying only the
                // original message.
                throw new WebException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region <<< Pick list Methods >>>

        /// <summary>
        /// Prompt group selection form
        /// </summary>
        public string PromptRenriVioGroup()
        {
            var renriVioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            string selectedGroup = string.Empty;
            string result = renriVioClient.ExecuteQuery("config/groups", "GET", null, _configID);

            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    DataTable dataTable = new DataTable("Plans");
                    dataTable.Columns.Add("GroupId_Hidden");
                    dataTable.Columns.Add("Group Name");

                    // Groups with an empty Id or AccountName are left out of the picker.
                    foreach (JToken group in JArray.Parse(result))
                    {
                        string groupName = group["AccountName"].ToString();
                        string groupId = group["Id"].ToString();

                        if (!string.IsNullOrEmpty(groupId) && !String.IsNullOrEmpty(groupName))
                        {
                            DataRow row = dataTable.NewRow();
                            row["Group Name"] = groupName;
                            row["GroupId_Hidden"] = groupId;
                            dataTable.Rows.Add(row);
                        }
                    }

                    if (dataTable.Rows.Count > 0)
                    {
                        dataTable.DefaultView.Sort = "Group Name ASC";
                        // ToTable copies the rows in the view's sorted order, so the picker
                        // receives them alphabetically.
                        dataTable = dataTable.DefaultView.ToTable();
                        selectedGroup = ChooseRenriVioListObjects(dataTable, "group", "Groups", "Ok");
                    }
                    else
                    {
                        // "NONE" tells the caller the service returned no usable groups, unlike
                        // the empty string left for an empty reply or a parse failure.
                        selectedGroup = "NONE";
                    }
                }
                catch
                {
                    // On a parse failure the raw reply is shown to the user and selectedGroup
                    // stays empty.
                    MessageBox.Show(result, "RenriVio Connection", MessageBoxButtons.OK);
                }
            }

            return selectedGroup;
        }

        /// <summary>
        /// Returns RenriVio group name 
        /// </summary>
        public string GetRenriVioGroupName(string groupID)
        {
            var renriVioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            string result = renriVioClient.ExecuteQuery("config/groups", "GET", null, _configID);

            // Only this exact reply text is treated as a login problem; any other non-JSON reply
            // makes JArray.Parse throw to the caller.
            if (result == "You are unauthorized to access this resource")
            {
                throw new Exception(result + "! Please check your login account!");
            }

            if (!string.IsNullOrEmpty(result))
            {
                // Returns the name of the first group whose Id matches, or falls through to an
                // empty string when none does.
                foreach (JToken group in JArray.Parse(result))
                {
                    string groupName = group["AccountName"].ToString();
                    string groupId = group["Id"].ToString();
                    if (groupId == groupID)
                    {
                        return groupName;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Prompt plan selection form
        /// </summary>
        public string PromptRenriVioPlan(string okButtonText, string fileName)
        {
            var renriVioClient = new RenriVioClient(_renriVioInstanceURL, _cookies);
            string selectedPlan = string.Empty;

            // Create post search body
            var body = new
            {
                rows = 99999,
                sidx = "Name",
                sord = "ASC",
                enableUserdCase = 3
            };

            // The body asks for up to 99999 plans sorted by Name ascending, so one request is
            // meant to return the whole list.
            string result = renriVioClient.ExecuteQuery("workplan/find", "POST", JsonConvert.SerializeObject(body), _configID);

            if (!string.IsNullOrEmpty(result))
            {

                JObject findResult = JsonConvert.DeserializeObject<JObject>(result);

                // If the response has no "Items" array, plans is null and the foreach below throws a
                // NullReferenceException.
                var plans = findResult["Items"] as JArray;

                DataTable dataTable = new DataTable("Plans");
                dataTable.Columns.Add("PlanId_Hidden");
                dataTable.Columns.Add("Plan Name");

                foreach (JToken plan in plans)
                {
                    // A plan without an Archived key counts as active; otherwise its text is
                    // converted to a bool, so "False" keeps the plan and "True" skips it.
                    if (plan["Archived"] == null || !Convert.ToBoolean(plan["Archived"].ToString()))
                    {
                        string planName = plan["Name"].ToString();
                        string planId = plan["id"].ToString();

                        // On Yes the method returns "id+name" at once without showing the picker;
                        // on No the plan is still added as a normal row and the loop continues, so
                        // a later plan with the same name prompts again.
                        if (!string.IsNullOrEmpty(fileName) && fileName == planName)
                        {
                            if (MessageBox.Show("There is matching plan name (" + planName + ") in RenriVio. Would you like to connect to this plan?", "RenriVio Plan Connection", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                return planId + "+" + planName;
                            }
                        }

                        // Plans with an empty id or name are not offered in the list, though they
                        // can still be matched by file name above.
                        if (!string.IsNullOrEmpty(planId) && !string.IsNullOrEmpty(planName))
                        {
                            DataRow row = dataTable.NewRow();
                            row["Plan Name"] = planName;
                            row["PlanId_Hidden"] = planId;
                            dataTable.Rows.Add(row);
                        }
                    }
                }

                if (dataTable.Rows.Count > 0)
                {
                    dataTable.DefaultView.Sort = "Plan Name ASC";
                    dataTable = dataTable.DefaultView.ToTable();
                    // okButtonText lets the caller label the picker's confirm button.
                    selectedPlan = ChooseRenriVioListObjects(dataTable, "plan", "Plans", okButtonText);
                }
                else
                {
                    selectedPlan = "NONE";
                }
            }

            return selectedPlan;
        }

        #endregion
    }
}
