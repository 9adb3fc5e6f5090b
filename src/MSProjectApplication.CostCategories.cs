/*
 * Turns JSON text describing cost categories into a list of RenriVioCostCategory objects,
 * stripping commas and square brackets from each name and reading an optional boolean flag. It
 * also copies a Task's component-model properties into a string-keyed dictionary. The two methods
 * share no state.
 */
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {

        /// <summary>
        /// Parses a JSON array of cost categories into RenriVioCostCategory entries, returned as
        /// objects in input order. A null argument returns null rather than an empty list.
        /// </summary>
        private List<object> ConstructCostCategories(dynamic opCostCategories)
        {
            if (opCostCategories == null)
            {
                return null;
            }
            else
            {
                List<object> opCostCategoriesList = new List<object>();
                foreach (dynamic item in JsonConvert.DeserializeObject(opCostCategories))
                {
                    RenriVioCostCategory opcostCategory = new RenriVioCostCategory();
                    // Matches commas, '[' and ']' so they are removed from names, e.g. "[Travel,
                    // Hotel]" becomes "Travel Hotel".
                    string expression = "(,|\\[|\\])";

                    string costCategoryName = String.IsNullOrWhiteSpace(item.Name.ToString()) ? "" : Regex.Replace(item.Name.ToString(), expression, string.Empty);
                    opcostCategory.Name = costCategoryName;
                    opcostCategory.Id = item.Id.ToString();


                    // A missing flag counts as false; text that doesn't parse leaves NonLaborType
                    // unassigned.
                    if(item.NonLaborType == null)
                    {
                        opcostCategory.NonLaborType = false;
                    }
                    else
                    {
                        bool result;
                        // TryParse ignores case, so a JSON true, which ToString renders as "True",
                        // parses.
                        if(Boolean.TryParse(item.NonLaborType.ToString(), out result))
                        {
                            opcostCategory.NonLaborType = result;
                        }
                    }
                    opCostCategoriesList.Add(opcostCategory);

                }
                return opCostCategoriesList;
            }
        }

        private static IDictionary<string, object> ToExpandoObject(Task obj)
        {
            // Backed by ExpandoObject, so each added key also works as a dynamic member; values
            // are read once, so later changes to the Task don't show here.
            IDictionary<string, object> expando = new ExpandoObject();

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(obj))
            {
                expando.Add(property.Name, property.GetValue(obj));
            }
            return expando;
        }
    }

}
