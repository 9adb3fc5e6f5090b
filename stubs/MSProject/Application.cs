// Stand-in for Microsoft Project's object model (host): the application, the task field table and the enumerations.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.MSProject
{
    public delegate void _EProjectApp2_ProjectBeforeSaveEventHandler(Project pj, bool SaveAsUi, ref bool Cancel);

    public interface _MSProject
    {
        Project ActiveProject { get; }
        PjField FieldNameToFieldConstant(string FieldName, PjFieldType FieldType = PjFieldType.pjTask);
        string FieldConstantToFieldName(PjField Field);
    }

    public class Application : _MSProject
    {
        /// <summary>
        /// Loads the given file straight away as the active project through ProjectFile.Load.
        /// Project's own application object is not created from a file path and may have no project
        /// open.
        /// </summary>
        public Application(string projectFilePath)
        {
            ActiveProject = ProjectFile.Load(this, projectFilePath);
        }

        public event _EProjectApp2_ProjectBeforeSaveEventHandler ProjectBeforeSave;

        public Project ActiveProject { get; }
        public bool ScreenUpdating { get; set; } = true;
        public PjCalculation Calculation { get; set; } = PjCalculation.pjAutomatic;
        public PjDateFormat DefaultDateFormat { get; set; } = PjDateFormat.pjDate_mm_dd_yy;

        /// <summary>
        /// Writes the project as JSON to its current path through Project.Save. ProjectBeforeSave
        /// is raised with SaveAsUi false, and no .mpp file is written as in Project.
        /// </summary>
        public void FileSave() => ActiveProject.Save(false, null);

        public void CalculateProject() => ActiveProject.Calculate();

        /// <summary>
        /// Project's method also takes a FromName that copies an existing calendar; this stub has
        /// no such argument, so every new calendar starts from the standard week.
        /// </summary>
        public void BaseCalendarCreate(string Name) => ActiveProject.CreateCalendar(Name);

        // The stand-in keeps no undo history, so grouping edits into one undo step has nothing to do.
        public void OpenUndoTransaction(string Label)
        {
        }

        public void CloseUndoTransaction()
        {
        }

        // Names resolve without regard to spaces or case, then through custom field names (aliases).
        public PjField FieldNameToFieldConstant(string FieldName, PjFieldType FieldType = PjFieldType.pjTask)
        {
            string key = (FieldName ?? "").Replace(" ", "");
            if (FieldType == PjFieldType.pjTask && key != "")
            {
                if (Enum.TryParse("pjTask" + key, true, out PjField field) && Enum.IsDefined(typeof(PjField), field))
                {
                    return field;
                }
                CustomField custom = ActiveProject.CustomFields.FirstOrDefault(c => string.Equals((c.Name ?? "").Replace(" ", ""), key, StringComparison.OrdinalIgnoreCase));
                if (custom != null)
                {
                    return FieldNameToFieldConstant(custom.Field);
                }
            }
            throw Invalid();
        }

        public string FieldConstantToFieldName(PjField Field)
        {
            if (!Enum.IsDefined(typeof(PjField), Field))
            {
                throw Invalid();
            }
            // Returns the enum name after its pjTask prefix, such as ActualCost for
            // pjTaskActualCost. Project returns the field's display name with spaces, such as
            // Actual Cost, and FieldNameToFieldConstant strips spaces, so both forms map back.
            return Field.ToString().Substring("pjTask".Length);
        }

        public string CustomFieldGetName(PjCustomField FieldID) => ActiveProject.CustomField(FieldID, false)?.Name ?? "";

        /// <summary>
        /// ProjectName is ignored and the field of the active project is always renamed, whereas
        /// Project renames it in the named project when one is given.
        /// </summary>
        public void CustomFieldRename(PjCustomField FieldID, string NewName, object ProjectName = null) => ActiveProject.CustomField(FieldID, true).Name = NewName;

        public void CustomFieldPropertiesEx(PjCustomField FieldID, PjCustomFieldAttribute Attribute, PjSummaryCalc SummaryCalc = PjSummaryCalc.pjCalcNone,
            bool GraphicalIndicators = false, bool Required = false, bool RolldownToAssignments = false)
        {
            // Only whether the field has a value list is kept. SummaryCalc, GraphicalIndicators,
            // Required and RolldownToAssignments are ignored here, whereas Project applies them to
            // the field.
            ActiveProject.CustomField(FieldID, true).ValueList = Attribute == PjCustomFieldAttribute.pjFieldAttributeValueList;
        }

        public string CustomFieldValueListGetItem(PjCustomField FieldID, PjValueListItem Item, int Index)
        {
            ValueListEntry entry = ActiveProject.CustomField(FieldID, true).Entry(Index);
            return Item == PjValueListItem.pjValueListValue ? entry.Value : entry.Description;
        }

        public void CustomFieldValueListAdd(PjCustomField FieldID, string Value, object Description = null, object Phonetic = null, object Index = null, object ProjectName = null)
        {
            // Phonetic and ProjectName are ignored in this stub, unlike Project, which stores the
            // phonetic text and targets the named project.
            CustomField custom = ActiveProject.CustomField(FieldID, true);
            ValueListEntry entry = new ValueListEntry { Value = Value, Description = Given(Description) ? Description.ToString() : "" };
            if (Given(Index))
            {
                custom.Values.Insert(Convert.ToInt32(Index) - 1, entry);
            }
            else
            {
                custom.Values.Add(entry);
            }
        }

        public bool CustomFieldValueListDelete(PjCustomField FieldID, int Index)
        {
            CustomField custom = ActiveProject.CustomField(FieldID, true);
            return custom.Values.Remove(custom.Entry(Index));
        }

        internal bool BeforeSave(Project pj, bool saveAsUi)
        {
            bool cancel = false;
            ProjectBeforeSave?.Invoke(pj, saveAsUi, ref cancel);
            return !cancel;
        }

        internal static bool Given(object value) => value != null && !(value is System.Reflection.Missing);

        internal static COMException Invalid() => new COMException("The argument value is not valid.");
    }

    // The one table of task fields; each block of a thousand holds one kind of field (see Task.KindOf).
    public enum PjField
    {
        pjTaskName = 1000, pjTaskNotes, pjTaskCalendar, pjTaskDurationText, pjTaskText1, pjTaskText2, pjTaskText3,
        pjTaskText4, pjTaskText5, pjTaskText6, pjTaskText7, pjTaskText8, pjTaskText9, pjTaskText10, pjTaskText11,
        pjTaskText12, pjTaskText13, pjTaskText14, pjTaskText15, pjTaskText16, pjTaskText17, pjTaskText18, pjTaskText19,
        pjTaskText20, pjTaskText21, pjTaskText22, pjTaskText23, pjTaskText24, pjTaskText25, pjTaskText26, pjTaskText27,
        pjTaskText28, pjTaskText29, pjTaskText30,
        pjTaskActive = 2000, pjTaskMilestone,
        pjTaskNumber1 = 3000, pjTaskNumber2, pjTaskNumber3, pjTaskNumber4, pjTaskNumber5, pjTaskNumber6, pjTaskNumber7,
        pjTaskNumber8, pjTaskNumber9, pjTaskNumber10, pjTaskNumber11, pjTaskNumber12, pjTaskNumber13, pjTaskNumber14,
        pjTaskNumber15, pjTaskNumber16, pjTaskNumber17, pjTaskNumber18, pjTaskNumber19, pjTaskNumber20,
        pjTaskPercentComplete = 4000, pjTaskPercentWorkComplete, pjTaskPhysicalPercentComplete,
        pjTaskActualCost = 5000, pjTaskActualOvertimeCost, pjTaskBaselineBudgetCost, pjTaskBaselineCost,
        pjTaskBaselineFixedCost, pjTaskBaseline1BudgetCost, pjTaskBaseline1Cost, pjTaskBaseline1FixedCost,
        pjTaskBaseline2BudgetCost, pjTaskBaseline2Cost, pjTaskBaseline2FixedCost, pjTaskBaseline3BudgetCost,
        pjTaskBaseline3Cost, pjTaskBaseline3FixedCost, pjTaskBaseline4BudgetCost, pjTaskBaseline4Cost,
        pjTaskBaseline4FixedCost, pjTaskBaseline5BudgetCost, pjTaskBaseline5Cost, pjTaskBaseline5FixedCost,
        pjTaskBaseline6BudgetCost, pjTaskBaseline6Cost, pjTaskBaseline6FixedCost, pjTaskBaseline7BudgetCost,
        pjTaskBaseline7Cost, pjTaskBaseline7FixedCost, pjTaskBaseline8BudgetCost, pjTaskBaseline8Cost,
        pjTaskBaseline8FixedCost, pjTaskBaseline9BudgetCost, pjTaskBaseline9Cost, pjTaskBaseline9FixedCost,
        pjTaskBaseline10BudgetCost, pjTaskBaseline10Cost, pjTaskBaseline10FixedCost, pjTaskCostVariance, pjTaskCost,
        pjTaskCost1, pjTaskCost2, pjTaskCost3, pjTaskCost4, pjTaskCost5, pjTaskCost6, pjTaskCost7, pjTaskCost8, pjTaskCost9,
        pjTaskCost10, pjTaskEAC, pjTaskSV, pjTaskVAC, pjTaskCV, pjTaskRemainingCost, pjTaskRemainingOvertimeCost,
        pjTaskOvertimeCost, pjTaskFixedCost,
        pjTaskDuration = 6000, pjTaskDuration1, pjTaskDuration2, pjTaskDuration3, pjTaskDuration4, pjTaskDuration5,
        pjTaskDuration6, pjTaskDuration7, pjTaskDuration8, pjTaskDuration9, pjTaskDuration10, pjTaskDurationVariance,
        pjTaskActualDuration, pjTaskRemainingDuration, pjTaskScheduledDuration, pjTaskBaselineDuration,
        pjTaskBaselineEstimatedDuration, pjTaskBaseline1Duration, pjTaskBaseline1EstimatedDuration, pjTaskBaseline2Duration,
        pjTaskBaseline2EstimatedDuration, pjTaskBaseline3Duration, pjTaskBaseline3EstimatedDuration,
        pjTaskBaseline4Duration, pjTaskBaseline4EstimatedDuration, pjTaskBaseline5Duration,
        pjTaskBaseline5EstimatedDuration, pjTaskBaseline6Duration, pjTaskBaseline6EstimatedDuration,
        pjTaskBaseline7Duration, pjTaskBaseline7EstimatedDuration, pjTaskBaseline8Duration,
        pjTaskBaseline8EstimatedDuration, pjTaskBaseline9Duration, pjTaskBaseline9EstimatedDuration,
        pjTaskBaseline10Duration, pjTaskBaseline10EstimatedDuration,
        pjTaskActualWork = 7000, pjTaskActualOvertimeWork, pjTaskWork, pjTaskBaselineBudgetWork, pjTaskBaseline1BudgetWork,
        pjTaskBaseline2BudgetWork, pjTaskBaseline3BudgetWork, pjTaskBaseline4BudgetWork, pjTaskBaseline5BudgetWork,
        pjTaskBaseline6BudgetWork, pjTaskBaseline7BudgetWork, pjTaskBaseline8BudgetWork, pjTaskBaseline9BudgetWork,
        pjTaskBaseline10BudgetWork, pjTaskBaselineWork, pjTaskBaseline1Work, pjTaskBaseline2Work, pjTaskBaseline3Work,
        pjTaskBaseline4Work, pjTaskBaseline5Work, pjTaskBaseline6Work, pjTaskBaseline7Work, pjTaskBaseline8Work,
        pjTaskBaseline9Work, pjTaskBaseline10Work, pjTaskBudgetWork, pjTaskOvertimeWork, pjTaskRegularWork,
        pjTaskRemainingOvertimeWork, pjTaskRemainingWork, pjTaskWorkVariance,
        pjTaskActualFinish = 8000, pjTaskActualStart, pjTaskBaselineDeliverableStart, pjTaskBaselineEstimatedStart,
        pjTaskBaselineStart, pjTaskStart, pjTaskFinish, pjTaskBaseline1DeliverableStart, pjTaskBaseline1EstimatedStart,
        pjTaskBaseline1Start, pjTaskBaseline2DeliverableStart, pjTaskBaseline2EstimatedStart, pjTaskBaseline2Start,
        pjTaskBaseline3DeliverableStart, pjTaskBaseline3EstimatedStart, pjTaskBaseline3Start,
        pjTaskBaseline4DeliverableStart, pjTaskBaseline4EstimatedStart, pjTaskBaseline4Start,
        pjTaskBaseline5DeliverableStart, pjTaskBaseline5EstimatedStart, pjTaskBaseline5Start,
        pjTaskBaseline6DeliverableStart, pjTaskBaseline6EstimatedStart, pjTaskBaseline6Start,
        pjTaskBaseline7DeliverableStart, pjTaskBaseline7EstimatedStart, pjTaskBaseline7Start,
        pjTaskBaseline8DeliverableStart, pjTaskBaseline8EstimatedStart, pjTaskBaseline8Start,
        pjTaskBaseline9DeliverableStart, pjTaskBaseline9EstimatedStart, pjTaskBaseline9Start,
        pjTaskBaseline10DeliverableStart, pjTaskBaseline10EstimatedStart, pjTaskBaseline10Start, pjTaskDeliverableStart,
        pjTaskEarlyStart, pjTaskLateStart, pjTaskPreleveledStart, pjTaskScheduledStart, pjTaskSprintStart, pjTaskStart1,
        pjTaskStart2, pjTaskStart3, pjTaskStart4, pjTaskStart5, pjTaskStart6, pjTaskStart7, pjTaskStart8, pjTaskStart9,
        pjTaskStart10, pjTaskBaselineDeliverableFinish, pjTaskBaselineEstimatedFinish, pjTaskBaselineFinish,
        pjTaskBaseline1DeliverableFinish, pjTaskBaseline1EstimatedFinish, pjTaskBaseline1Finish,
        pjTaskBaseline2DeliverableFinish, pjTaskBaseline2EstimatedFinish, pjTaskBaseline2Finish,
        pjTaskBaseline3DeliverableFinish, pjTaskBaseline3EstimatedFinish, pjTaskBaseline3Finish,
        pjTaskBaseline4DeliverableFinish, pjTaskBaseline4EstimatedFinish, pjTaskBaseline4Finish,
        pjTaskBaseline5DeliverableFinish, pjTaskBaseline5EstimatedFinish, pjTaskBaseline5Finish,
        pjTaskBaseline6DeliverableFinish, pjTaskBaseline6EstimatedFinish, pjTaskBaseline6Finish,
        pjTaskBaseline7DeliverableFinish, pjTaskBaseline7EstimatedFinish, pjTaskBaseline7Finish,
        pjTaskBaseline8DeliverableFinish, pjTaskBaseline8EstimatedFinish, pjTaskBaseline8Finish,
        pjTaskBaseline9DeliverableFinish, pjTaskBaseline9EstimatedFinish, pjTaskBaseline9Finish,
        pjTaskBaseline10DeliverableFinish, pjTaskBaseline10EstimatedFinish, pjTaskBaseline10Finish, pjTaskDeliverableFinish,
        pjTaskEarlyFinish, pjTaskLateFinish, pjTaskPreleveledFinish, pjTaskScheduledFinish, pjTaskSprintFinish,
        pjTaskFinish1, pjTaskFinish2, pjTaskFinish3, pjTaskFinish4, pjTaskFinish5, pjTaskFinish6, pjTaskFinish7,
        pjTaskFinish8, pjTaskFinish9, pjTaskFinish10, pjTaskDate1, pjTaskDate2, pjTaskDate3, pjTaskDate4, pjTaskDate5,
        pjTaskDate6, pjTaskDate7, pjTaskDate8, pjTaskDate9, pjTaskDate10, pjTaskConstraintDate,
        pjTaskConstraintType = 9000
    }

    public enum PjCustomField { }
    public enum PjFieldType { pjTask }
    public enum PjCustomFieldAttribute { pjFieldAttributeValueList }
    public enum PjSummaryCalc { pjCalcNone }
    public enum PjValueListItem { pjValueListValue, pjValueListDescription }
    public enum PjCalculation { pjManual, pjAutomatic }
    public enum PjFileFormat { pjMPP }
    public enum PjWeekday { pjSunday = 1, pjMonday, pjTuesday, pjWednesday, pjThursday, pjFriday, pjSaturday }
    public enum PjExceptionType { pjDaily = 1 }
    public enum PjResourceTypes { pjResourceTypeWork, pjResourceTypeMaterial, pjResourceTypeCost }
    public enum PjAssignmentTimescaledData { pjAssignmentTimescaledWork, pjAssignmentTimescaledPeakUnits }
    public enum PjTimescaleUnit { pjTimescaleDays }
    public enum PjTaskLinkType { pjFinishToFinish, pjFinishToStart, pjStartToFinish, pjStartToStart }
    public enum PjConstraint { pjASAP, pjALAP, pjMSO, pjMFO, pjSNET, pjSNLT, pjFNET, pjFNLT }

    public enum PjDateFormat
    {
        pjDate_mm_dd_yy, pjDate_mm_dd_yy_hh_mmAM, pjDate_ddd_hh_mmAM, pjDate_ddd_mm_dd_yy_hh_mmAM, pjDate_hh_mmAM,
        pjDate_mmmm_dd_yyyy_hh_mmAM, pjDate_mmm_dd_hh_mmAM, pjDate_Www_dd_yy_hh_mmAM
    }
}
