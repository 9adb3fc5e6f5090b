using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using Project_and_RenriVio_Synch.Properties;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RestSharp.Serialization.Json;
using RestSharp.Authenticators;
using RestSharp.Deserializers;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {
        /// <summary>
        ///  as opposed to options window, which maps sourec to translated, this maps translated to source
        /// </summary>
        private Dictionary<string, string> OrganizedMappedFieldsInDictionary(dynamic fieldsMappedCollection, SynchDirection synchDir, IntegratedSystemKey system)
        {
            string keyFieldName = "";
            string valueFieldName = "";
            List<string> directionStringList = new List<string>();
            Dictionary<string, string> returnDic = new Dictionary<string, string>();

            // Code "2" is accepted in every direction, and BothOnly accepts only "2". Any other
            // direction leaves the list empty, so the result is an empty dictionary.
            if (synchDir == SynchDirection.BothOnly)
            {
                directionStringList = new List<string> { "2" };
            }
            else if (synchDir == SynchDirection.MPP)
            {
                directionStringList = new List<string> { "1", "2" };
            }
            else if(synchDir == SynchDirection.RenriVio)
            {
                directionStringList = new List<string> { "0", "2" };
            }
            else if (synchDir == SynchDirection.AllDirection)
            {
                directionStringList = new List<string> { "0",
                                                         "1",
                                                         "2" };
            }

            // The key comes from the side named by system and the value from the opposite side.
            if (system == IntegratedSystemKey.RenriVio)
            {
                keyFieldName = "RenriVioField";
                valueFieldName = "MPPField";
            }
            else if (system == IntegratedSystemKey.MPP)
            {
                keyFieldName = "MPPField";
                valueFieldName = "RenriVioField";
            }

            foreach (dynamic availableField in fieldsMappedCollection)
            {
                // Direction is compared as text, so its ToString must give exactly "0", "1" or
                // "2".
                if (directionStringList.Contains(availableField.Direction.ToString()))
                {
                    // The first mapping seen for a key wins and later duplicates are skipped, so
                    // Add never throws on a repeated field name.
                    if (!returnDic.ContainsKey(availableField[keyFieldName].ToString()))
                    {
                        returnDic.Add(availableField[keyFieldName].ToString(), availableField[valueFieldName].ToString());
                    }
                }
            }

            return returnDic;
        }

        /// <summary>
        /// Cannot have special characters in field name for resources or if used as DataTable column name.
        /// i.e. Cannot have: (,[,]) in the name = (i.e. Field1[Option 1], ((() etc.)
        /// This function removes the special characters for use in creating program readable objects.
        /// </summary>
        static string ReplaceResourceNameSpecialCharacter(string name)
        {
            // Only commas and square brackets are removed, so "Field1[Option 1]" becomes
            // "Field1Option 1".
            Regex regex = new Regex("(,|\\[|\\])");
            string replacedString = string.Empty;

            // Null or whitespace input gives an empty string, never null.
            if (!string.IsNullOrWhiteSpace(name))
            {
                replacedString = regex.Replace(name, string.Empty);
            }

            return replacedString;
        }

        /// <summary>
        /// Adds spaces between words when there are Camel casing or number to text to Camel casing on the same string.
        /// This is used to make Field names more readable.
        /// </summary>
        static string AddSpacesToFieldName(string fieldName)
        {
            // Null or empty input is returned unchanged. A space goes between lower and upper
            // case, before the last capital of a capital run followed by lower case, and between a
            // digit and a capital, so "HTMLPage2Start" becomes "HTML Page2 Start".
            if (string.IsNullOrEmpty(fieldName))
                return fieldName;
            else
                return Regex.Replace(fieldName, "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[0-9])(?=[A-Z])", " ");
        }
    }
}
