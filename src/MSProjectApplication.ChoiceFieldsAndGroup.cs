/*
 * Mirrors RenriVio task fields into MS Project task custom fields and connects the document to a
 * RenriVio group. The sync method reads the saved "RenriVio Config ID" document property, fetches
 * task fields, choice fields and the field mapping from RenriVio, then renames each mapped custom
 * field and builds or updates its lookup value list, tagging each entry with an "(Id: key)"
 * description so later runs can match entries by choice key. The prompt method writes that
 * property, along with the group name, after the user picks a group, so it has to run before a
 * sync can use the chosen configuration.
 */
using System;
using Microsoft.Office.Core;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using core = Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Newtonsoft.Json.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;

namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication
    {
        /// <summary>
        /// groupIsChanged makes each mapped field's existing value list get emptied before the
        /// choices are re-added; isButtonClick only controls whether completion or warning messages
        /// are shown.
        /// </summary>
        public void SynchMappedChoiceFieldsValuesToMPP(CookieContainer cookies, bool groupIsChanged, bool isButtonClick)
        {
            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, cookies, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString));
            Dictionary<string, JToken> taskFields = renriVioCode.GetRenriVioTaskFieldsList();
            Dictionary<string, string> choiceFields = this.GetRenriVioTaskChoiceFieldsList(taskFields);
            dynamic mappedFields = renriVioCode.GetMPPConnectorFieldsMapping();
            if (mappedFields != null)
            {
                // Each key is a RenriVio field key used to look up taskFields and choiceFields;
                // each value is the MS Project field name.
                Dictionary<string, string> organizedMappedFieldsInDictionary = OrganizedMappedFieldsInDictionary(mappedFields, SynchDirection.AllDirection, IntegratedSystemKey.RenriVio);
                foreach (KeyValuePair<string, string> mappedField in organizedMappedFieldsInDictionary)
                {
                    string fieldName = mappedField.Value;
                    if (MSProjectFields.FieldsNeedingSpaces.Contains(fieldName))
                    {
                        fieldName = AddSpacesToFieldName(fieldName);
                    }
                    // Converts the field name into its task field constant; all value list calls
                    // below address the custom field through this constant.
                    PjCustomField pjCustomField = (PjCustomField)MSProjectApplication._App.FieldNameToFieldConstant(fieldName, PjFieldType.pjTask);
                    try
                    {
                        if (taskFields.ContainsKey(mappedField.Key))
                        {
                            JToken taskField = taskFields[mappedField.Key];
                            string currentName = MSProjectApplication._App.CustomFieldGetName(pjCustomField);
                            // A missing name and a name that differs from the RenriVio DisplayName
                            // both lead to the same rename, so the field label always ends up
                            // matching RenriVio.
                            if (currentName == null)
                            {
                                MSProjectApplication._App.CustomFieldRename(pjCustomField, taskField["DisplayName"].ToString(), Type.Missing);
                            }
                            else if (currentName != taskField["DisplayName"].ToString())
                            {
                                MSProjectApplication._App.CustomFieldRename(pjCustomField, taskField["DisplayName"].ToString(), Type.Missing);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failed rename skips the whole field, so its value list is not touched
                        // either.
                        continue;
                    }
                    if (choiceFields.ContainsKey(mappedField.Key))
                    {
                        string choicesJson = choiceFields[mappedField.Key];
                        if (!String.IsNullOrEmpty(choicesJson))
                        {
                            Dictionary<string, string> choices = JsonConvert.DeserializeObject<Dictionary<string, string>>(choicesJson);
                            if (choices != null)
                            {
                                Dictionary<string, string> existingValues = new Dictionary<string, string>();
                                Dictionary<string, int> existingIndexes = new Dictionary<string, int>();
                                int index = 1;
                                // Walks the value list by 1-based index until the Project call
                                // throws past the end. When groupIsChanged, item 1 is deleted on
                                // every pass, so later items shift down until the list is empty
                                // and the delete throws; for a 3-item list that is three deletes,
                                // then the break. In that case existingValues stays empty, so
                                // every choice is added fresh below.
                                while (true)
                                {
                                    try
                                    {
                                        if (groupIsChanged)
                                        {
                                            MSProjectApplication._App.CustomFieldValueListDelete(pjCustomField, 1);
                                        }
                                        else
                                        {
                                            string id = MSProjectApplication._App.CustomFieldValueListGetItem(pjCustomField, PjValueListItem.pjValueListDescription, index);
                                            string value = MSProjectApplication._App.CustomFieldValueListGetItem(pjCustomField, PjValueListItem.pjValueListValue, index);
                                            // Strips the description tag back to the bare choice
                                            // key, e.g. "(Id: 7)" becomes "7", so it compares with
                                            // the keys from RenriVio.
                                            if (id.StartsWith("(Id: ") && id.EndsWith(")"))
                                            {
                                                id = id.Replace("(Id: ", "");
                                                id = id.Replace(")", "");
                                            }
                                            // If two entries carry the same id, the later one wins
                                            // in both dictionaries, so only the last index is
                                            // updated below.
                                            if (!existingValues.ContainsKey(id))
                                            {
                                                existingValues.Add(id, value);
                                            }
                                            else
                                            {
                                                existingValues[id] = value;
                                            }
                                            if (!existingIndexes.ContainsKey(id))
                                            {
                                                existingIndexes.Add(id, index);
                                            }
                                            else
                                            {
                                                existingIndexes[id] = index;
                                            }
                                            index++;
                                        }
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                // Only when no entries were found (a new field or a list just
                                // cleared) is the field switched to a value-list lookup; a failure
                                // is reported but the choices are still added.
                                if (existingValues.Count <= 0)
                                {
                                    try
                                    {
                                        MSProjectApplication._App.CustomFieldPropertiesEx(pjCustomField, PjCustomFieldAttribute.pjFieldAttributeValueList, PjSummaryCalc.pjCalcNone, false, false, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Error: Could not set this custom field (" + fieldName + ") as a lookup type (" + ex.Message + ")", "RenriVio Mapped Choice Fields");
                                    }
                                }
                                foreach (KeyValuePair<string, string> choice in choices)
                                {
                                    string description = "(Id: " + choice.Key + ")";
                                    // A key already in the list keeps its position: if its label
                                    // changed, the old entry is deleted and the new label re-added
                                    // at the same index. Unchanged labels are left alone, and list
                                    // entries whose keys are no longer in the choices stay in
                                    // place. Errors here are swallowed so one bad entry does not
                                    // stop the rest.
                                    if (existingValues.ContainsKey(choice.Key) && existingIndexes.ContainsKey(choice.Key))
                                    {
                                        string label = choice.Value;
                                        string existingValue = existingValues[choice.Key];
                                        if (existingValue != null && !existingValue.Equals(label))
                                        {
                                            short listIndex = (short)existingIndexes[choice.Key];
                                            try
                                            {
                                                if (MSProjectApplication._App.CustomFieldValueListDelete(pjCustomField, listIndex))
                                                {
                                                    MSProjectApplication._App.CustomFieldValueListAdd(pjCustomField, choice.Value, description, "", listIndex, Type.Missing);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Keys not yet in the list are appended at its end, since
                                        // no index is given.
                                        MSProjectApplication._App.CustomFieldValueListAdd(pjCustomField, choice.Value, description, Type.Missing, Type.Missing, Type.Missing);
                                    }
                                }
                            }
                        }
                    }
                }
                // The completion message is shown only for a manual run; automatic runs finish
                // silently.
                if (isButtonClick)
                {
                    MessageBox.Show("Fields synchronization complete!", "RenriVio Mapped Choice Fields");
                    return;
                }
            }
            else if (isButtonClick)
            {
                MessageBox.Show("Warning: There are no fields mapped!", "RenriVio Mapped Choice Fields");
            }
        }
        /// <summary>
        /// Lets the user choose a RenriVio group and returns true only after a valid id and name
        /// were saved to the document. An empty config id is passed because no group is known yet.
        /// </summary>
        private bool PromptGroupConnection_SavedToMPP(CookieContainer cookies, bool isConnectButton = false)
        {
            RenriVioCode renriVioCode = new RenriVioCode(this._renriVioInstanceURL, cookies, "");

            string selectedConfig = renriVioCode.PromptRenriVioGroup();

            string configId = string.Empty;
            string name = string.Empty;

            // The selection comes back as "<id>+<name>". Only the first '+' splits, so a name
            // that itself contains '+' is kept whole.
            if (selectedConfig.Contains("+"))
            {
                // With limit 2, "id+My+Group" splits into "id" and "My+Group".
                var values = selectedConfig.Split(new[] { '+' }, 2).ToList();
                configId = values[0];
                name = values[1];
            }

            // "NONE" has no '+', so configId is still empty here; this check runs first to give
            // the no-groups message instead of the no-selection one.
            if (selectedConfig == "NONE")
            {
                MessageBox.Show("Warning: There is no group(s) available in RenriVio!", "RenriVio Group Connection");
                return false;
            }

            // The selection is rejected when either part is empty or the id does not parse as a
            // Guid, which also covers a cancelled prompt that returns text without '+'.
            if (String.IsNullOrEmpty(configId) || String.IsNullOrEmpty(name) || !Guid.TryParse(configId, out Guid result))
            {
                MessageBox.Show("Warning: No group is selected!", "RenriVio Group Connection");
                return false;
            }

            // The id is stored in the document, where the sync method reads it back through
            // GetSavedMPPCustomDocumentPropertyValue, and it is also kept in both in-memory config
            // id fields.
            SaveToMPPCustomDocumentProperties("RenriVio Config ID", configId, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
            SaveToMPPCustomDocumentProperties("RenriVio Group Name", name, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
            _sharedConfigID = configId;

            this._configID = configId;

            if (isConnectButton)
            {
                // The message reads the name back from the saved property rather than using the
                // local variable.
                MessageBox.Show(this.GetSavedMPPCustomDocumentPropertyValue("RenriVio Group Name", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString) + " group has been connected.", "RenriVio Group Connection");
            }

            return true;
        }
    }

}
