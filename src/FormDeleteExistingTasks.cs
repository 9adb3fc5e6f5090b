/*
 * Confirmation dialog built on FormQuestion that warns that publishing overwrites the selected
 * RenriVio plan's existing tasks, with Cancel as its fixed result.
 */
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public class FormDeleteExistingTasks : FormQuestion
    {
        public FormDeleteExistingTasks()
            : base("Overwrite RenriVio Tasks",
                "The selected RenriVio plan already has tasks. Publishing will overwrite the existing tasks of this plan. Do you want to continue?",
                "Cancel", DialogResult.Cancel)
        {
        }
    }
}
