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
        /// Copies mapped choice fields from the group saved in this file into task custom fields:
        /// renames each field to the service's display name and fills its lookup list. Each list
        /// entry keeps the service's choice id in its description as "(Id: &lt;id&gt;)", which is
        /// how later runs match entries back to choices.
        /// </summary>
        public void SynchMappedChoiceFieldsValuesToMPP(CookieContainer cookies, bool groupIsChanged, bool isButtonClick)
        {
            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, cookies, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString));
            Dictionary<string, JToken> jtoken = renriVioCode.GetRenriVioTaskFieldsList();
            Dictionary<string, string> dictionary = this.GetRenriVioTaskChoiceFieldsList(jtoken);
            dynamic mappedFields = renriVioCode.GetMPPConnectorFieldsMapping();
            if (mappedFields != null)
            {
                // Each pair maps a service field key to the name of a task custom field.
                Dictionary<string, string> organizedMappedFieldsInDictionary = OrganizedMappedFieldsInDictionary(mappedFields, SynchDirection.AllDirection, IntegratedSystemKey.RenriVio);
                foreach (KeyValuePair<string, string> keyValuePair in organizedMappedFieldsInDictionary)
                {
                    string text = keyValuePair.Value;
                    // Some field names must have spaces added before the app can resolve them to a
                    // field constant.
                    if (MSProjectFields.FieldsNeedingSpaces.Contains(text))
                    {
                        text = AddSpacesToFieldName(text);
                    }
                    PjCustomField pjCustomField = (PjCustomField)MSProjectApplication._App.FieldNameToFieldConstant(text, PjFieldType.pjTask);
                    try
                    {
                        if (jtoken.ContainsKey(keyValuePair.Key))
                        {
                            JToken jtoken2 = jtoken[keyValuePair.Key];
                            string text2 = MSProjectApplication._App.CustomFieldGetName(pjCustomField);
                            // A null name and a name that differs both lead to a rename, so the
                            // field always ends up with the service's display name.
                            if (text2 == null)
                            {
                                MSProjectApplication._App.CustomFieldRename(pjCustomField, jtoken2["DisplayName"].ToString(), Type.Missing);
                            }
                            else if (text2 != jtoken2["DisplayName"].ToString())
                            {
                                MSProjectApplication._App.CustomFieldRename(pjCustomField, jtoken2["DisplayName"].ToString(), Type.Missing);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If the field name cannot be resolved or renamed, this mapping is skipped
                        // entirely, and its lookup list is left untouched too.
                        continue;
                    }
                    if (dictionary.ContainsKey(keyValuePair.Key))
                    {
                        string text3 = dictionary[keyValuePair.Key];
                        if (!String.IsNullOrEmpty(text3))
                        {
                            // The choice field's text is JSON mapping each choice id to its label,
                            // for example {"7":"High"} becomes the entry "High" with the
                            // description "(Id: 7)".
                            Dictionary<string, string> dictionary2 = JsonConvert.DeserializeObject<Dictionary<string, string>>(text3);
                            if (dictionary2 != null)
                            {
                                Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
                                Dictionary<string, int> dictionary4 = new Dictionary<string, int>();
                                int num = 1;
                                while (true)
                                {
                                    try
                                    {
                                        // With a changed group, entry 1 is deleted on every pass
                                        // until the call throws on an empty list, so the old
                                        // group's choices are all removed and the maps stay empty.
                                        // Without a changed group, entries are read from index 1
                                        // upward until reading one throws, which ends the loop.
                                        if (groupIsChanged)
                                        {
                                            MSProjectApplication._App.CustomFieldValueListDelete(pjCustomField, 1);
                                        }
                                        else
                                        {
                                            string key = MSProjectApplication._App.CustomFieldValueListGetItem(pjCustomField, PjValueListItem.pjValueListDescription, num);
                                            string key2 = MSProjectApplication._App.CustomFieldValueListGetItem(pjCustomField, PjValueListItem.pjValueListValue, num);
                                            // Only descriptions in the "(Id: x)" form are reduced
                                            // to the bare id, so "(Id: 42)" becomes "42". Any
                                            // other description is used as it stands and only
                                            // matches a choice whose id equals it.
                                            if (key.StartsWith("(Id: ") && key.EndsWith(")"))
                                            {
                                                key = key.Replace("(Id: ", "");
                                                key = key.Replace(")", "");
                                            }
                                            if (!dictionary3.ContainsKey(key))
                                            {
                                                dictionary3.Add(key, key2);
                                            }
                                            else
                                            {
                                                // If two entries carry the same id, the later one
                                                // wins, for both its value and its index.
                                                dictionary3[key] = key2;
                                            }
                                            if (!dictionary4.ContainsKey(key))
                                            {
                                                dictionary4.Add(key, num);
                                            }
                                            else
                                            {
                                                dictionary4[key] = num;
                                            }
                                            num++;
                                        }
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                // No existing entries were found, so the field is set up as a
                                // value-list field before choices are added. A failure is shown to
                                // the user, but adding the choices is still attempted.
                                if (dictionary3.Count <= 0)
                                {
                                    try
                                    {
                                        MSProjectApplication._App.CustomFieldPropertiesEx(pjCustomField, PjCustomFieldAttribute.pjFieldAttributeValueList, PjSummaryCalc.pjCalcNone, false, false, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Error: Could not set this custom field (" + text + ") as a lookup type (" + ex.Message + ")", "RenriVio Mapped Choice Fields");
                                    }
                                }
                                foreach (KeyValuePair<string, string> keyValuePair2 in dictionary2)
                                {
                                    string text4 = "(Id: " + keyValuePair2.Key + ")";
                                    if (dictionary3.ContainsKey(keyValuePair2.Key) && dictionary4.ContainsKey(keyValuePair2.Key))
                                    {
                                        string text5 = keyValuePair2.Value;
                                        string text6 = dictionary3[keyValuePair2.Key];
                                        // Only an entry whose text differs from the choice's label
                                        // is replaced, at its old index, so entry order is kept.
                                        // If the delete fails or throws, the old entry stays as it
                                        // is.
                                        if (text6 != null && !text6.Equals(text5))
                                        {
                                            // The cast to short overflows silently if a list ever
                                            // holds more than 32767 entries.
                                            short num2 = (short)dictionary4[keyValuePair2.Key];
                                            try
                                            {
                                                if (MSProjectApplication._App.CustomFieldValueListDelete(pjCustomField, num2))
                                                {
                                                    MSProjectApplication._App.CustomFieldValueListAdd(pjCustomField, keyValuePair2.Value, (object)text4, (object)"", (object)num2, Type.Missing);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Choices with no matching entry are appended at the end
                                        // of the list. Existing entries whose ids are no longer
                                        // among the choices are not removed here.
                                        MSProjectApplication._App.CustomFieldValueListAdd(pjCustomField, keyValuePair2.Value, (object)text4, Type.Missing, Type.Missing, Type.Missing);
                                    }
                                }
                            }
                        }
                    }
                }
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
        /// Lets the user pick a group and stores its id and name in the file's document properties.
        /// Returns false, and saves nothing, when no group exists or nothing valid was picked.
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
                var values = selectedConfig.Split(new[] { '+' }, 2).ToList();
                configId = values[0];
                name = values[1];
            }

            // "NONE" means there are no groups available, which is different from the user not
            // choosing one.
            if (selectedConfig == "NONE")
            {
                MessageBox.Show("Warning: There is no group(s) available in RenriVio!", "RenriVio Group Connection");
                return false;
            }

            // The id must parse as a GUID, so a malformed or cancelled selection is treated as no
            // selection.
            if (String.IsNullOrEmpty(configId) || String.IsNullOrEmpty(name) || !Guid.TryParse(configId, out Guid result))
            {
                MessageBox.Show("Warning: No group is selected!", "RenriVio Group Connection");
                return false;
            }

            SaveToMPPCustomDocumentProperties("RenriVio Config ID", configId, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
            SaveToMPPCustomDocumentProperties("RenriVio Group Name", name, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
            _sharedConfigID = configId;

            this._configID = configId;

            if (isConnectButton)
            {
                MessageBox.Show(this.GetSavedMPPCustomDocumentPropertyValue("RenriVio Group Name", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString) + " group has been connected.", "RenriVio Group Connection");
            }

            return true;
        }
    }

}
