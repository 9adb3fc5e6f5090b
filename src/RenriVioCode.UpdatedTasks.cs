/*
 * Reports whether any task-type work item in a RenriVio plan has pending status updates. It looks
 * up the work type whose list type is Task, fetches the plan's task list as JSON, and keeps only
 * items of that work type. It then returns true at the first kept item that has updates and either
 * carries no taskUID or maps to a non-null Project task.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;

using Microsoft.Office.Interop.MSProject;
using System.Linq;
using RestSharp;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using Newtonsoft.Json.Serialization;

namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        public bool AreThereTasksUpdated(
    string planID,
    Dictionary<string, Microsoft.Office.Interop.MSProject.Task> taskDict)
        {
            // Find the work type ID for 'Task'
            var workType = GetRenriVioWorkTypes().FirstOrDefault(x => x.ListType == ListType.Task);

            // Get the task list
            dynamic taskList = GetRenriVioTasks(planID);
            if (taskList != null)
            {
                // Get the work items from the task list
                List<dynamic> tasks = new List<dynamic>();
                foreach (var workItem in JsonConvert.DeserializeObject(taskList))
                {
                    // With no Task work type, the right side is null, so no item matches and the
                    // method returns false.
                    if (workItem.WorkTypeId != null && workItem.WorkTypeId.ToString() == workType?.WorkTypeId.ToString())
                    {
                        tasks.Add(workItem);
                    }
                }
                // Only check to see if work has been updated in RenriVio
                foreach (var task in tasks)
                {
                    // Only an explicit false skips an item; a null HasUpdates still counts as
                    // updated.
                    if (task.StatusUpdate != null && !(task.StatusUpdate.HasUpdates == false))
                    {
                        if (task.Fields.ContainsKey("taskUID"))
                        {
                            string taskUID = task.Fields["taskUID"].ToString();
                            // UIDs are lowercased before lookup, so "ABC" is found under the key
                            // "abc".
                            if (!taskDict.ContainsKey(taskUID.ToLower()) || taskDict[taskUID.ToLower()] == null)
                            {
                                continue;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
