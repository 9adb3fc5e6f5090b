/*
 * Question dialog, built entirely from the shared question form, that asks before publishing
 * whether tasks changed elsewhere should first be updated back into Microsoft Project.
 */
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public class FormUpdatePromptOnPublish : FormQuestion
    {
        public FormUpdatePromptOnPublish()
            : base("RenriVio Update",
                "Some tasks of this plan have been updated in RenriVio. Do you want to update these tasks back to Microsoft Project first? Choose No to publish without updating.",
                "No", DialogResult.None)
        {
        }
    }
}
