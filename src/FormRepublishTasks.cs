/*
 * Asks whether to republish accepted task updates; the second button reads No, returns
 * DialogResult.No and is pressed by Esc.
 */
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public class FormRepublishTasks : FormQuestion
    {
        public FormRepublishTasks()
            : base("Republish Tasks",
                "The accepted task updates are now in this project. Do you want to republish the tasks to RenriVio?",
                "No", DialogResult.No)
        {
        }
    }
}
