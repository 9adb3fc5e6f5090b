/*
 * Static methods that get, save and delete a custom document property by name as a string value.
 * Each call builds a new instance through the private constructor and forwards to the instance
 * method of the same name with msoPropertyTypeString, so no state carries over between calls.
 */
using Microsoft.Office.Core;

namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication
    {
        // Lets the forms use the document-property helpers without the instance prompt of the main constructor.
        private MSProjectApplication(bool propertiesOnly)
        {
        }

        public static string GetSavedMPPCustomDocumentPropertyValue(string propertyName)
        {
            return new MSProjectApplication(true).GetSavedMPPCustomDocumentPropertyValue(propertyName, MsoDocProperties.msoPropertyTypeString);
        }

        public static void SaveToMPPCustomDocumentProperties(string propertyName, string value)
        {
            new MSProjectApplication(true).SaveToMPPCustomDocumentProperties(propertyName, value, MsoDocProperties.msoPropertyTypeString);
        }

        public static void DeleteSavedMPPCustomDocumentProperty(string propertyName)
        {
            new MSProjectApplication(true).DeleteSavedMPPCustomDocumentProperty(propertyName, MsoDocProperties.msoPropertyTypeString);
        }
    }
}
