/*
 * Maps a field name string to the matching property of a Microsoft Project task, with five static
 * lookups split by kind: dates, costs, work, numbers and durations. Each lookup is one string
 * switch inside a try block. The caller picks the lookup for the kind of field, passes the field's
 * internal name and gets the property value back as object. An unknown name, a null name and any
 * exception thrown while the property is read all give null, so a null result never tells the
 * caller which of these happened. The methods share no state and can be called in any order.
 */
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using System;

namespace Project_and_RenriVio_Synch.Extension
{
    /// <summary>
    /// Holds only static lookups that read no instance state and write none, so callers use the
    /// methods through the class name and nothing needs setting up first.
    /// </summary>
    public class OfficeUtilityFunction
    {
        /// <summary>
        /// Get the date fields object of the task.
        /// </summary>
        /// <param name="fieldName">The internal name of the field</param>
        /// <param name="task"></param>
        /// <returns>The value object. Returns null if there is an error</returns>
        public static object GetTaskDateFieldObject(string fieldName, Task task)
        {
            // The try wraps the whole switch because a property read goes to the Project object
            // model and can throw. Any such failure becomes a null result instead of reaching the
            // caller, and so does the NullReferenceException from a null task when the name is a
            // known one.
            try
            {
                // The switch compares strings exactly and case-sensitively, so "ActualFinish"
                // matches but "actualfinish" falls to default and returns null. A null fieldName
                // matches no case label and also goes to default, where the task is never touched,
                // so a null task with an unknown name returns null without throwing.
                switch (fieldName)
                {
                    // Each case returns the property value boxed as object. Nothing here converts
                    // it to DateTime or checks for an empty date, so the caller must cast or
                    // convert it.
                    case "ActualFinish":
                        return task.ActualFinish;
                    case "ActualStart":
                        return task.ActualStart;
                    case "ConstraintDate":
                        return task.ConstraintDate;
                    // Each baseline slot accepts three names. The Deliverable name reads its own
                    // property, while the Estimated name and the plain name read one and the same
                    // property. For example, "BaselineEstimatedStart" and "BaselineStart" both
                    // return task.BaselineStart and so always give equal values.
                    case "BaselineDeliverableStart":
                        return task.BaselineDeliverableStart;
                    case "BaselineEstimatedStart":
                        return task.BaselineStart;
                    case "BaselineStart":
                        return task.BaselineStart;
                    case "Start":
                        return task.Start;
                    case "Finish":
                        return task.Finish;
                    // The same three-name pattern repeats for baselines 1 through 10, with the
                    // slot number right after "Baseline". For example, "Baseline7EstimatedStart"
                    // and "Baseline7Start" both read task.Baseline7Start, while
                    // "Baseline7DeliverableStart" reads its own property.
                    case "Baseline1DeliverableStart":
                        return task.Baseline1DeliverableStart;
                    case "Baseline1EstimatedStart":
                        return task.Baseline1Start;
                    case "Baseline1Start":
                        return task.Baseline1Start;
                    case "Baseline2DeliverableStart":
                        return task.Baseline2DeliverableStart;
                    case "Baseline2EstimatedStart":
                        return task.Baseline2Start;
                    case "Baseline2Start":
                        return task.Baseline2Start;
                    case "Baseline3DeliverableStart":
                        return task.Baseline3DeliverableStart;
                    case "Baseline3EstimatedStart":
                        return task.Baseline3Start;
                    case "Baseline3Start":
                        return task.Baseline3Start;
                    case "Baseline4DeliverableStart":
                        return task.Baseline4DeliverableStart;
                    case "Baseline4EstimatedStart":
                        return task.Baseline4Start;
                    case "Baseline4Start":
                        return task.Baseline4Start;
                    case "Baseline5DeliverableStart":
                        return task.Baseline5DeliverableStart;
                    case "Baseline5EstimatedStart":
                        return task.Baseline5Start;
                    case "Baseline5Start":
                        return task.Baseline5Start;
                    case "Baseline6DeliverableStart":
                        return task.Baseline6DeliverableStart;
                    case "Baseline6EstimatedStart":
                        return task.Baseline6Start;
                    case "Baseline6Start":
                        return task.Baseline6Start;
                    case "Baseline7DeliverableStart":
                        return task.Baseline7DeliverableStart;
                    case "Baseline7EstimatedStart":
                        return task.Baseline7Start;
                    case "Baseline7Start":
                        return task.Baseline7Start;
                    case "Baseline8DeliverableStart":
                        return task.Baseline8DeliverableStart;
                    case "Baseline8EstimatedStart":
                        return task.Baseline8Start;
                    case "Baseline8Start":
                        return task.Baseline8Start;
                    case "Baseline9DeliverableStart":
                        return task.Baseline9DeliverableStart;
                    case "Baseline9EstimatedStart":
                        return task.Baseline9Start;
                    case "Baseline9Start":
                        return task.Baseline9Start;
                    case "Baseline10DeliverableStart":
                        return task.Baseline10DeliverableStart;
                    case "Baseline10EstimatedStart":
                        return task.Baseline10Start;
                    case "Baseline10Start":
                        return task.Baseline10Start;
                    // The unnumbered deliverable start has no baseline prefix, so it reads the
                    // current value and not a saved baseline slot.
                    case "DeliverableStart":
                        return task.DeliverableStart;
                    // Early, late, preleveled and scheduled start each read the property of the
                    // same name, with no conversion and no fallback to Start when the value is
                    // empty.
                    case "EarlyStart":
                        return task.EarlyStart;
                    case "LateStart":
                        return task.LateStart;
                    case "PreleveledStart":
                        return task.PreleveledStart;
                    case "ScheduledStart":
                        return task.ScheduledStart;
                    case "SprintStart":
                        return null;    //Currently Microsoft does not have support for scrum features
                    // The custom start fields Start1 to Start10 map one to one by number. A name
                    // outside that range, such as "Start11" or "Start0", has no case and returns
                    // null from default.
                    case "Start1":
                        return task.Start1;
                    case "Start2":
                        return task.Start2;
                    case "Start3":
                        return task.Start3;
                    case "Start4":
                        return task.Start4;
                    case "Start5":
                        return task.Start5;
                    case "Start6":
                        return task.Start6;
                    case "Start7":
                        return task.Start7;
                    case "Start8":
                        return task.Start8;
                    case "Start9":
                        return task.Start9;
                    case "Start10":
                        return task.Start10;
                    // The finish block mirrors the start block case by case, including the
                    // Estimated names that read the plain baseline finish property. For example,
                    // "Baseline3EstimatedFinish" returns task.Baseline3Finish, the same value as
                    // "Baseline3Finish".
                    case "BaselineDeliverableFinish":
                        return task.BaselineDeliverableFinish;
                    case "BaselineEstimatedFinish":
                        return task.BaselineFinish;
                    case "BaselineFinish":
                        return task.BaselineFinish;
                    case "Baseline1DeliverableFinish":
                        return task.Baseline1DeliverableFinish;
                    case "Baseline1EstimatedFinish":
                        return task.Baseline1Finish;
                    case "Baseline1Finish":
                        return task.Baseline1Finish;
                    case "Baseline2DeliverableFinish":
                        return task.Baseline2DeliverableFinish;
                    case "Baseline2EstimatedFinish":
                        return task.Baseline2Finish;
                    case "Baseline2Finish":
                        return task.Baseline2Finish;
                    case "Baseline3DeliverableFinish":
                        return task.Baseline3DeliverableFinish;
                    case "Baseline3EstimatedFinish":
                        return task.Baseline3Finish;
                    case "Baseline3Finish":
                        return task.Baseline3Finish;
                    case "Baseline4DeliverableFinish":
                        return task.Baseline4DeliverableFinish;
                    case "Baseline4EstimatedFinish":
                        return task.Baseline4Finish;
                    case "Baseline4Finish":
                        return task.Baseline4Finish;
                    case "Baseline5DeliverableFinish":
                        return task.Baseline5DeliverableFinish;
                    case "Baseline5EstimatedFinish":
                        return task.Baseline5Finish;
                    case "Baseline5Finish":
                        return task.Baseline5Finish;
                    case "Baseline6DeliverableFinish":
                        return task.Baseline6DeliverableFinish;
                    case "Baseline6EstimatedFinish":
                        return task.Baseline6Finish;
                    case "Baseline6Finish":
                        return task.Baseline6Finish;
                    case "Baseline7DeliverableFinish":
                        return task.Baseline7DeliverableFinish;
                    case "Baseline7EstimatedFinish":
                        return task.Baseline7Finish;
                    case "Baseline7Finish":
                        return task.Baseline7Finish;
                    case "Baseline8DeliverableFinish":
                        return task.Baseline8DeliverableFinish;
                    case "Baseline8EstimatedFinish":
                        return task.Baseline8Finish;
                    case "Baseline8Finish":
                        return task.Baseline8Finish;
                    case "Baseline9DeliverableFinish":
                        return task.Baseline9DeliverableFinish;
                    case "Baseline9EstimatedFinish":
                        return task.Baseline9Finish;
                    case "Baseline9Finish":
                        return task.Baseline9Finish;
                    case "Baseline10DeliverableFinish":
                        return task.Baseline10DeliverableFinish;
                    case "Baseline10EstimatedFinish":
                        return task.Baseline10Finish;
                    case "Baseline10Finish":
                        return task.Baseline10Finish;
                    // Deliverable, early, late, preleveled and scheduled finish read their own
                    // properties, in the same order as the start names above, though the order of
                    // distinct case labels has no effect on which one matches.
                    case "DeliverableFinish":
                        return task.DeliverableFinish;
                    case "EarlyFinish":
                        return task.EarlyFinish;
                    case "LateFinish":
                        return task.LateFinish;
                    case "PreleveledFinish":
                        return task.PreleveledFinish;
                    case "ScheduledFinish":
                        return task.ScheduledFinish;
                    case "SprintFinish":
                        return null;    //Currently Microsoft does not have support for scrum features
                    // Finish1 to Finish10 map one to one by number, and so do Date1 to Date10
                    // below. Names such as "Finish11" or "Date0" are not listed and give null.
                    case "Finish1":
                        return task.Finish1;
                    case "Finish2":
                        return task.Finish2;
                    case "Finish3":
                        return task.Finish3;
                    case "Finish4":
                        return task.Finish4;
                    case "Finish5":
                        return task.Finish5;
                    case "Finish6":
                        return task.Finish6;
                    case "Finish7":
                        return task.Finish7;
                    case "Finish8":
                        return task.Finish8;
                    case "Finish9":
                        return task.Finish9;
                    case "Finish10":
                        return task.Finish10;
                    case "Date1":
                        return task.Date1;
                    case "Date2":
                        return task.Date2;
                    case "Date3":
                        return task.Date3;
                    case "Date4":
                        return task.Date4;
                    case "Date5":
                        return task.Date5;
                    case "Date6":
                        return task.Date6;
                    case "Date7":
                        return task.Date7;
                    case "Date8":
                        return task.Date8;
                    case "Date9":
                        return task.Date9;
                    case "Date10":
                        return task.Date10;
                    default:
                        // Reached for any name not listed above, including the empty string and
                        // null. The result is the same null the catch gives, so a misspelled name
                        // and a failed read look alike to the caller.
                        return null;
                }
            }
            catch (Exception)
            {
                // Drops the exception without keeping its type or message, so the caller learns
                // only that no value came back.
                return null;
            }
        }

        /// <summary>
        /// Get the Cost Fields of a task
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="task"></param>
        /// <returns>The field object, return null if there is any error</returns>
        public static object GetTaskCostFieldObject(string fieldName, Task task)
        {
            // As in the date lookup, the try turns any failure to read a cost property into a null
            // result, including a null task when the name is a known one.
            try
            {
                // Matching is exact and case-sensitive: "Cost1" returns task.Cost1, but "cost1" or
                // " Cost1" with a leading space returns null.
                switch (fieldName)
                {
                    case "ActualCost":
                        return task.ActualCost;
                    case "ActualOvertimeCost":
                        return task.ActualOvertimeCost;
                    // Each baseline slot, from the unnumbered one through 10, offers three cost
                    // names: BudgetCost, Cost and FixedCost, and each reads its own property.
                    // Unlike the date and duration lookups, there is no Estimated alias here, so
                    // "BaselineEstimatedCost" falls to default and returns null.
                    case "BaselineBudgetCost":
                        return task.BaselineBudgetCost;
                    case "BaselineCost":
                        return task.BaselineCost;
                    case "BaselineFixedCost":
                        return task.BaselineFixedCost;
                    case "Baseline1BudgetCost":
                        return task.Baseline1BudgetCost;
                    case "Baseline1Cost":
                        return task.Baseline1Cost;
                    case "Baseline1FixedCost":
                        return task.Baseline1FixedCost;
                    case "Baseline2BudgetCost":
                        return task.Baseline2BudgetCost;
                    case "Baseline2Cost":
                        return task.Baseline2Cost;
                    case "Baseline2FixedCost":
                        return task.Baseline2FixedCost;
                    case "Baseline3BudgetCost":
                        return task.Baseline3BudgetCost;
                    case "Baseline3Cost":
                        return task.Baseline3Cost;
                    case "Baseline3FixedCost":
                        return task.Baseline3FixedCost;
                    case "Baseline4BudgetCost":
                        return task.Baseline4BudgetCost;
                    case "Baseline4Cost":
                        return task.Baseline4Cost;
                    case "Baseline4FixedCost":
                        return task.Baseline4FixedCost;
                    case "Baseline5BudgetCost":
                        return task.Baseline5BudgetCost;
                    case "Baseline5Cost":
                        return task.Baseline5Cost;
                    case "Baseline5FixedCost":
                        return task.Baseline5FixedCost;
                    case "Baseline6BudgetCost":
                        return task.Baseline6BudgetCost;
                    case "Baseline6Cost":
                        return task.Baseline6Cost;
                    case "Baseline6FixedCost":
                        return task.Baseline6FixedCost;
                    case "Baseline7BudgetCost":
                        return task.Baseline7BudgetCost;
                    case "Baseline7Cost":
                        return task.Baseline7Cost;
                    case "Baseline7FixedCost":
                        return task.Baseline7FixedCost;
                    case "Baseline8BudgetCost":
                        return task.Baseline8BudgetCost;
                    case "Baseline8Cost":
                        return task.Baseline8Cost;
                    case "Baseline8FixedCost":
                        return task.Baseline8FixedCost;
                    case "Baseline9BudgetCost":
                        return task.Baseline9BudgetCost;
                    case "Baseline9Cost":
                        return task.Baseline9Cost;
                    case "Baseline9FixedCost":
                        return task.Baseline9FixedCost;
                    case "Baseline10BudgetCost":
                        return task.Baseline10BudgetCost;
                    case "Baseline10Cost":
                        return task.Baseline10Cost;
                    case "Baseline10FixedCost":
                        return task.Baseline10FixedCost;
                    // These names read the property of the same name directly. The short names
                    // "EAC", "SV", "VAC" and "CV" must be passed in exactly this upper-case
                    // spelling, or they reach default.
                    case "CostVariance":
                        return task.CostVariance;
                    case "Cost":
                        return task.Cost;
                    // Cost1 through Cost10 map one to one by number. "Cost11" is not listed and
                    // returns null.
                    case "Cost1":
                        return task.Cost1;
                    case "Cost2":
                        return task.Cost2;
                    case "Cost3":
                        return task.Cost3;
                    case "Cost4":
                        return task.Cost4;
                    case "Cost5":
                        return task.Cost5;
                    case "Cost6":
                        return task.Cost6;
                    case "Cost7":
                        return task.Cost7;
                    case "Cost8":
                        return task.Cost8;
                    case "Cost9":
                        return task.Cost9;
                    case "Cost10":
                        return task.Cost10;
                    case "EAC":
                        return task.EAC;
                    case "SV":
                        return task.SV;
                    case "VAC":
                        return task.VAC;
                    case "CV":
                        return task.CV;
                    // Remaining, overtime and fixed cost are read as stored on the task, and
                    // nothing here adds or derives one from another.
                    case "RemainingCost":
                        return task.RemainingCost;
                    case "RemainingOvertimeCost":
                        return task.RemainingOvertimeCost;
                    case "OvertimeCost":
                        return task.OvertimeCost;
                    case "FixedCost":
                        return task.FixedCost;
                    // Unlisted names, null and the empty string all return null without the task
                    // being read.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                // Same handling as the other lookups: the exception is dropped and the caller sees
                // only null.
                return null;
            }
        }

        /// <summary>
        /// Get the work fields object of the task.
        /// </summary>
        /// <param name="fieldName">The internal name of the field</param>
        /// <param name="task"></param>
        /// <returns>The value object. Returns null if there is an error</returns>
        public static object GetTaskWorkFieldObject(string fieldName, Task task)
        {
            // The try makes a failed read of a work property, or a null task with a known name,
            // give null instead of an exception.
            try
            {
                // Exact, case-sensitive matching again. Only the names listed below are
                // recognised, and there is no Estimated alias for work.
                switch (fieldName)
                {
                    // The value goes back boxed exactly as the task property gives it. Nothing
                    // here converts it into hours or any other unit, so the caller must handle the
                    // unit itself.
                    case "ActualWork":
                        return task.ActualWork;
                    case "ActualOvertimeWork":
                        return task.ActualOvertimeWork;
                    case "Work":
                        return task.Work;
                    // Budget work for the unnumbered baseline and baselines 1 to 10 is listed as
                    // one run, and plain baseline work follows as a second run. Because every
                    // label is distinct, this grouping does not change which case matches.
                    case "BaselineBudgetWork":
                        return task.BaselineBudgetWork;
                    case "Baseline1BudgetWork":
                        return task.Baseline1BudgetWork;
                    case "Baseline2BudgetWork":
                        return task.Baseline2BudgetWork;
                    case "Baseline3BudgetWork":
                        return task.Baseline3BudgetWork;
                    case "Baseline4BudgetWork":
                        return task.Baseline4BudgetWork;
                    case "Baseline5BudgetWork":
                        return task.Baseline5BudgetWork;
                    case "Baseline6BudgetWork":
                        return task.Baseline6BudgetWork;
                    case "Baseline7BudgetWork":
                        return task.Baseline7BudgetWork;
                    case "Baseline8BudgetWork":
                        return task.Baseline8BudgetWork;
                    case "Baseline9BudgetWork":
                        return task.Baseline9BudgetWork;
                    case "Baseline10BudgetWork":
                        return task.Baseline10BudgetWork;
                    // "BaselineWork" through "Baseline10Work" read the work saved in each baseline
                    // slot. Note the different spelling from budget work: "Baseline2Work" matches
                    // here, but "Baseline2BudgetWork" matches only the case above.
                    case "BaselineWork":
                        return task.BaselineWork;
                    case "Baseline1Work":
                        return task.Baseline1Work;
                    case "Baseline2Work":
                        return task.Baseline2Work;
                    case "Baseline3Work":
                        return task.Baseline3Work;
                    case "Baseline4Work":
                        return task.Baseline4Work;
                    case "Baseline5Work":
                        return task.Baseline5Work;
                    case "Baseline6Work":
                        return task.Baseline6Work;
                    case "Baseline7Work":
                        return task.Baseline7Work;
                    case "Baseline8Work":
                        return task.Baseline8Work;
                    case "Baseline9Work":
                        return task.Baseline9Work;
                    case "Baseline10Work":
                        return task.Baseline10Work;
                    // Budget, overtime, regular, remaining and variance work each read the
                    // property of the same name, with no check that the parts add up.
                    case "BudgetWork":
                        return task.BudgetWork;
                    case "OvertimeWork":
                        return task.OvertimeWork;
                    case "RegularWork":
                        return task.RegularWork;
                    case "RemainingOvertimeWork":
                        return task.RemainingOvertimeWork;
                    case "RemainingWork":
                        return task.RemainingWork;
                    case "WorkVariance":
                        return task.WorkVariance;
                    // Any other name, including null and the empty string, returns null without
                    // the task being touched.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                // The exception is dropped, and the caller gets null just as for an unknown name.
                return null;
            }
        }

        /// <summary>
        /// Get the number fields object of the task.
        /// </summary>
        /// <param name="fieldName">The internal name of the field</param>
        /// <param name="task"></param>
        /// <returns>The value object. Returns null if there is an error</returns>
        public static object GetTaskNumberFieldObject(string fieldName, Task task)
        {
            // A failed read, or a null task with a recognised name, gives null here just as in the
            // other lookups.
            try
            {
                // Only Number1 through Number20 are recognised. "Number0", "Number21" and a bare
                // "Number" all fall to default and return null.
                switch (fieldName)
                {
                    // Each name reads the custom number property with the same index and returns
                    // it boxed as object. The caller converts it to a numeric type if needed.
                    case "Number1":
                        return task.Number1;
                    case "Number2":
                        return task.Number2;
                    case "Number3":
                        return task.Number3;
                    case "Number4":
                        return task.Number4;
                    case "Number5":
                        return task.Number5;
                    case "Number6":
                        return task.Number6;
                    case "Number7":
                        return task.Number7;
                    case "Number8":
                        return task.Number8;
                    case "Number9":
                        return task.Number9;
                    case "Number10":
                        return task.Number10;
                    case "Number11":
                        return task.Number11;
                    case "Number12":
                        return task.Number12;
                    case "Number13":
                        return task.Number13;
                    case "Number14":
                        return task.Number14;
                    case "Number15":
                        return task.Number15;
                    case "Number16":
                        return task.Number16;
                    case "Number17":
                        return task.Number17;
                    case "Number18":
                        return task.Number18;
                    case "Number19":
                        return task.Number19;
                    case "Number20":
                        return task.Number20;
                    // Reached for every name outside the twenty listed, and for null.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                // The exception is dropped, so the caller cannot tell a failed read from an
                // unknown name.
                return null;
            }
        }

        /// <summary>
        /// Get the duration fields object of the task.
        /// </summary>
        /// <param name="fieldName">The internal name of the field</param>
        /// <param name="task"></param>
        /// <returns>The value object. Returns null if there is an error</returns>
        public static object GetTaskDurationFieldObject(string fieldName, Task task)
        {
            // The try turns a failed read of a duration property, or a null task with a known
            // name, into null.
            try
            {
                // Matching is exact and case-sensitive; "duration" in lower case returns null.
                switch (fieldName)
                {
                    // Duration and the custom fields Duration1 to Duration10 map one to one by
                    // number and return the raw property value. No unit conversion is done here.
                    case "Duration":
                        return task.Duration;
                    case "Duration1":
                        return task.Duration1;
                    case "Duration2":
                        return task.Duration2;
                    case "Duration3":
                        return task.Duration3;
                    case "Duration4":
                        return task.Duration4;
                    case "Duration5":
                        return task.Duration5;
                    case "Duration6":
                        return task.Duration6;
                    case "Duration7":
                        return task.Duration7;
                    case "Duration8":
                        return task.Duration8;
                    case "Duration9":
                        return task.Duration9;
                    case "Duration10":
                        return task.Duration10;
                    // Variance, actual, remaining and scheduled duration read the properties of
                    // the same name.
                    case "DurationVariance":
                        return task.DurationVariance;
                    case "ActualDuration":
                        return task.ActualDuration;
                    case "RemainingDuration":
                        return task.RemainingDuration;
                    case "ScheduledDuration":
                        return task.ScheduledDuration;
                    // Here the Estimated alias uses stacked case labels, so "BaselineDuration" and
                    // "BaselineEstimatedDuration" share one return and both give
                    // task.BaselineDuration. The date lookup reaches the same kind of result with
                    // separate returns per name.
                    case "BaselineDuration":
                    case "BaselineEstimatedDuration":
                        return task.BaselineDuration;
                    // The paired labels repeat for slots 1 to 10; for example,
                    // "Baseline10EstimatedDuration" returns task.Baseline10Duration.
                    case "Baseline1Duration":
                    case "Baseline1EstimatedDuration":
                        return task.Baseline1Duration;
                    case "Baseline2Duration":
                    case "Baseline2EstimatedDuration":
                        return task.Baseline2Duration;
                    case "Baseline3Duration":
                    case "Baseline3EstimatedDuration":
                        return task.Baseline3Duration;
                    case "Baseline4Duration":
                    case "Baseline4EstimatedDuration":
                        return task.Baseline4Duration;
                    case "Baseline5Duration":
                    case "Baseline5EstimatedDuration":
                        return task.Baseline5Duration;
                    case "Baseline6Duration":
                    case "Baseline6EstimatedDuration":
                        return task.Baseline6Duration;
                    case "Baseline7Duration":
                    case "Baseline7EstimatedDuration":
                        return task.Baseline7Duration;
                    case "Baseline8Duration":
                    case "Baseline8EstimatedDuration":
                        return task.Baseline8Duration;
                    case "Baseline9Duration":
                    case "Baseline9EstimatedDuration":
                        return task.Baseline9Duration;
                    case "Baseline10Duration":
                    case "Baseline10EstimatedDuration":
                        return task.Baseline10Duration;
                    // Unlisted names, null and the empty string return null without the task being
                    // read.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                // As in every lookup, the exception is dropped and null is returned.
                return null;
            }
        }
    }
}
