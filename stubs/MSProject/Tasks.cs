// Stand-in for Microsoft Project's object model (host): tasks, their fields, links and assignments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    public class Tasks : Items<Task>
    {
        private readonly Project project;

        internal Tasks(Project project, List<Task> list) : base(list)
        {
            this.project = project;
        }

        /// <summary>
        /// Project's Tasks.Add also takes a Before position that says where to insert the task.
        /// This stub has no such argument, so a new task always goes at the end of the list and
        /// gets the next ID.
        /// </summary>
        public Task Add(string Name = "")
        {
            Task task = new Task { Project = project, Guid = ProjectFile.NewGuid() };
            task.Name = Name;
            task.Start = project.DefaultStartTime;
            task.Finish = project.DefaultFinishTime;
            task.Duration = project.HoursPerDay * 60;
            project.TaskList.Add(task);
            return task;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Task
    {
        internal enum Kind { Text = 1, Flag, Number, Percent, Cost, Duration, Work, Date, Constraint }

        [JsonExtensionData] internal IDictionary<string, JToken> Values = new Dictionary<string, JToken>();
        [JsonProperty("Predecessors")] internal List<Link> Links = new List<Link>();
        [JsonProperty("Assignments")] internal List<Assignment> AssignmentList = new List<Assignment>();
        internal Project Project;

        [JsonProperty] public string Guid { get; internal set; }
        [JsonProperty] public short OutlineLevel { get; set; } = 1;
        public int ID => this == Project.Summary ? 0 : Project.TaskList.IndexOf(this) + 1;
        public Assignments Assignments => new Assignments(this);

        // Children are the following tasks one level deeper, up to the next task at this level or above.
        public Tasks OutlineChildren
        {
            get
            {
                List<Task> children = new List<Task>();
                int level = this == Project.Summary ? 0 : OutlineLevel;
                foreach (Task task in Project.TaskList.Skip(ID).Where(t => t != null))
                {
                    if (task.OutlineLevel <= level)
                    {
                        break;
                    }
                    if (task.OutlineLevel == level + 1)
                    {
                        children.Add(task);
                    }
                }
                return new Tasks(Project, children);
            }
        }

        // Both ends of a link list it.
        public TaskDependencies TaskDependencies
        {
            get
            {
                List<TaskDependency> links = Links.Select(l => new TaskDependency(Project.Tasks[l.Task], this, l)).ToList();
                foreach (Task successor in Project.TaskList.Where(t => t != null && t != this))
                {
                    links.AddRange(successor.Links.Where(l => l.Task == ID).Select(l => new TaskDependency(this, successor, l)));
                }
                return new TaskDependencies(links);
            }
        }

        // Text as Project shows it: "2 days", "16 hrs", "$1,200.00", "50%", "Yes", dates in the short date format, "NA" for no date.
        public string GetField(PjField FieldID) => Format(KindOf(FieldID), Read(FieldID.ToString().Substring(6)));

        public void SetField(PjField FieldID, string Value)
        {
            Kind kind = KindOf(FieldID);
            string name = FieldID.ToString().Substring(6);
            Write(name, Parse(kind, name, Value));
        }

        public string Name { get => G(); set => S(value); } public string Notes { get => G(); set => S(value); }
        public string Calendar { get => G(); set => S(value); }
        public string Text1 { get => G(); set => S(value); } public string Text2 { get => G(); set => S(value); }
        public string Text3 { get => G(); set => S(value); } public string Text4 { get => G(); set => S(value); }
        public string Text5 { get => G(); set => S(value); } public string Text6 { get => G(); set => S(value); }
        public string Text7 { get => G(); set => S(value); } public string Text8 { get => G(); set => S(value); }
        public string Text9 { get => G(); set => S(value); } public string Text10 { get => G(); set => S(value); }
        public string Text11 { get => G(); set => S(value); } public string Text12 { get => G(); set => S(value); }
        public string Text13 { get => G(); set => S(value); } public string Text14 { get => G(); set => S(value); }
        public string Text15 { get => G(); set => S(value); } public string Text16 { get => G(); set => S(value); }
        public string Text17 { get => G(); set => S(value); } public string Text18 { get => G(); set => S(value); }
        public string Text19 { get => G(); set => S(value); } public string Text20 { get => G(); set => S(value); }
        public string Text21 { get => G(); set => S(value); } public string Text22 { get => G(); set => S(value); }
        public string Text23 { get => G(); set => S(value); } public string Text24 { get => G(); set => S(value); }
        public string Text25 { get => G(); set => S(value); } public string Text26 { get => G(); set => S(value); }
        public string Text27 { get => G(); set => S(value); } public string Text28 { get => G(); set => S(value); }
        public string Text29 { get => G(); set => S(value); } public string Text30 { get => G(); set => S(value); }
        public dynamic Active { get => G(); set => S((object)value); } public dynamic Milestone { get => G(); set => S((object)value); }
        public dynamic Number1 { get => G(); set => S((object)value); } public dynamic Number2 { get => G(); set => S((object)value); }
        public dynamic Number3 { get => G(); set => S((object)value); } public dynamic Number4 { get => G(); set => S((object)value); }
        public dynamic Number5 { get => G(); set => S((object)value); } public dynamic Number6 { get => G(); set => S((object)value); }
        public dynamic Number7 { get => G(); set => S((object)value); } public dynamic Number8 { get => G(); set => S((object)value); }
        public dynamic Number9 { get => G(); set => S((object)value); } public dynamic Number10 { get => G(); set => S((object)value); }
        public dynamic Number11 { get => G(); set => S((object)value); } public dynamic Number12 { get => G(); set => S((object)value); }
        public dynamic Number13 { get => G(); set => S((object)value); } public dynamic Number14 { get => G(); set => S((object)value); }
        public dynamic Number15 { get => G(); set => S((object)value); } public dynamic Number16 { get => G(); set => S((object)value); }
        public dynamic Number17 { get => G(); set => S((object)value); } public dynamic Number18 { get => G(); set => S((object)value); }
        public dynamic Number19 { get => G(); set => S((object)value); } public dynamic Number20 { get => G(); set => S((object)value); }
        public dynamic PercentComplete { get => G(); set => S((object)value); }
        public dynamic ActualCost { get => G(); set => S((object)value); } public dynamic ActualOvertimeCost { get => G(); set => S((object)value); }
        public dynamic BaselineBudgetCost { get => G(); set => S((object)value); } public dynamic BaselineCost { get => G(); set => S((object)value); }
        public dynamic BaselineFixedCost { get => G(); set => S((object)value); } public dynamic Baseline1BudgetCost { get => G(); set => S((object)value); }
        public dynamic Baseline1Cost { get => G(); set => S((object)value); } public dynamic Baseline1FixedCost { get => G(); set => S((object)value); }
        public dynamic Baseline2BudgetCost { get => G(); set => S((object)value); } public dynamic Baseline2Cost { get => G(); set => S((object)value); }
        public dynamic Baseline2FixedCost { get => G(); set => S((object)value); } public dynamic Baseline3BudgetCost { get => G(); set => S((object)value); }
        public dynamic Baseline3Cost { get => G(); set => S((object)value); } public dynamic Baseline3FixedCost { get => G(); set => S((object)value); }
        public dynamic Baseline4BudgetCost { get => G(); set => S((object)value); } public dynamic Baseline4Cost { get => G(); set => S((object)value); }
        public dynamic Baseline4FixedCost { get => G(); set => S((object)value); } public dynamic Baseline5BudgetCost { get => G(); set => S((object)value); }
        public dynamic Baseline5Cost { get => G(); set => S((object)value); } public dynamic Baseline5FixedCost { get => G(); set => S((object)value); }
        public dynamic Baseline6BudgetCost { get => G(); set => S((object)value); } public dynamic Baseline6Cost { get => G(); set => S((object)value); }
        public dynamic Baseline6FixedCost { get => G(); set => S((object)value); } public dynamic Baseline7BudgetCost { get => G(); set => S((object)value); }
        public dynamic Baseline7Cost { get => G(); set => S((object)value); } public dynamic Baseline7FixedCost { get => G(); set => S((object)value); }
        public dynamic Baseline8BudgetCost { get => G(); set => S((object)value); } public dynamic Baseline8Cost { get => G(); set => S((object)value); }
        public dynamic Baseline8FixedCost { get => G(); set => S((object)value); } public dynamic Baseline9BudgetCost { get => G(); set => S((object)value); }
        public dynamic Baseline9Cost { get => G(); set => S((object)value); } public dynamic Baseline9FixedCost { get => G(); set => S((object)value); }
        public dynamic Baseline10BudgetCost { get => G(); set => S((object)value); } public dynamic Baseline10Cost { get => G(); set => S((object)value); }
        public dynamic Baseline10FixedCost { get => G(); set => S((object)value); } public dynamic CostVariance { get => G(); set => S((object)value); }
        public dynamic Cost { get => G(); set => S((object)value); } public dynamic Cost1 { get => G(); set => S((object)value); }
        public dynamic Cost2 { get => G(); set => S((object)value); } public dynamic Cost3 { get => G(); set => S((object)value); }
        public dynamic Cost4 { get => G(); set => S((object)value); } public dynamic Cost5 { get => G(); set => S((object)value); }
        public dynamic Cost6 { get => G(); set => S((object)value); } public dynamic Cost7 { get => G(); set => S((object)value); }
        public dynamic Cost8 { get => G(); set => S((object)value); } public dynamic Cost9 { get => G(); set => S((object)value); }
        public dynamic Cost10 { get => G(); set => S((object)value); } public dynamic EAC { get => G(); set => S((object)value); }
        public dynamic SV { get => G(); set => S((object)value); } public dynamic VAC { get => G(); set => S((object)value); }
        public dynamic CV { get => G(); set => S((object)value); } public dynamic RemainingCost { get => G(); set => S((object)value); }
        public dynamic RemainingOvertimeCost { get => G(); set => S((object)value); } public dynamic OvertimeCost { get => G(); set => S((object)value); }
        public dynamic FixedCost { get => G(); set => S((object)value); }
        public dynamic Duration { get => G(); set => S((object)value); } public dynamic Duration1 { get => G(); set => S((object)value); }
        public dynamic Duration2 { get => G(); set => S((object)value); } public dynamic Duration3 { get => G(); set => S((object)value); }
        public dynamic Duration4 { get => G(); set => S((object)value); } public dynamic Duration5 { get => G(); set => S((object)value); }
        public dynamic Duration6 { get => G(); set => S((object)value); } public dynamic Duration7 { get => G(); set => S((object)value); }
        public dynamic Duration8 { get => G(); set => S((object)value); } public dynamic Duration9 { get => G(); set => S((object)value); }
        public dynamic Duration10 { get => G(); set => S((object)value); } public dynamic DurationVariance { get => G(); set => S((object)value); }
        public dynamic ActualDuration { get => G(); set => S((object)value); } public dynamic RemainingDuration { get => G(); set => S((object)value); }
        public dynamic ScheduledDuration { get => G(); set => S((object)value); } public dynamic BaselineDuration { get => G(); set => S((object)value); }
        public dynamic Baseline1Duration { get => G(); set => S((object)value); } public dynamic Baseline2Duration { get => G(); set => S((object)value); }
        public dynamic Baseline3Duration { get => G(); set => S((object)value); } public dynamic Baseline4Duration { get => G(); set => S((object)value); }
        public dynamic Baseline5Duration { get => G(); set => S((object)value); } public dynamic Baseline6Duration { get => G(); set => S((object)value); }
        public dynamic Baseline7Duration { get => G(); set => S((object)value); } public dynamic Baseline8Duration { get => G(); set => S((object)value); }
        public dynamic Baseline9Duration { get => G(); set => S((object)value); } public dynamic Baseline10Duration { get => G(); set => S((object)value); }
        public dynamic ActualWork { get => G(); set => S((object)value); } public dynamic ActualOvertimeWork { get => G(); set => S((object)value); }
        public dynamic Work { get => G(); set => S((object)value); } public dynamic BaselineBudgetWork { get => G(); set => S((object)value); }
        public dynamic Baseline1BudgetWork { get => G(); set => S((object)value); } public dynamic Baseline2BudgetWork { get => G(); set => S((object)value); }
        public dynamic Baseline3BudgetWork { get => G(); set => S((object)value); } public dynamic Baseline4BudgetWork { get => G(); set => S((object)value); }
        public dynamic Baseline5BudgetWork { get => G(); set => S((object)value); } public dynamic Baseline6BudgetWork { get => G(); set => S((object)value); }
        public dynamic Baseline7BudgetWork { get => G(); set => S((object)value); } public dynamic Baseline8BudgetWork { get => G(); set => S((object)value); }
        public dynamic Baseline9BudgetWork { get => G(); set => S((object)value); } public dynamic Baseline10BudgetWork { get => G(); set => S((object)value); }
        public dynamic BaselineWork { get => G(); set => S((object)value); } public dynamic Baseline1Work { get => G(); set => S((object)value); }
        public dynamic Baseline2Work { get => G(); set => S((object)value); } public dynamic Baseline3Work { get => G(); set => S((object)value); }
        public dynamic Baseline4Work { get => G(); set => S((object)value); } public dynamic Baseline5Work { get => G(); set => S((object)value); }
        public dynamic Baseline6Work { get => G(); set => S((object)value); } public dynamic Baseline7Work { get => G(); set => S((object)value); }
        public dynamic Baseline8Work { get => G(); set => S((object)value); } public dynamic Baseline9Work { get => G(); set => S((object)value); }
        public dynamic Baseline10Work { get => G(); set => S((object)value); } public dynamic BudgetWork { get => G(); set => S((object)value); }
        public dynamic OvertimeWork { get => G(); set => S((object)value); } public dynamic RegularWork { get => G(); set => S((object)value); }
        public dynamic RemainingOvertimeWork { get => G(); set => S((object)value); } public dynamic RemainingWork { get => G(); set => S((object)value); }
        public dynamic WorkVariance { get => G(); set => S((object)value); }
        public dynamic ActualFinish { get => G(); set => S((object)value); } public dynamic ActualStart { get => G(); set => S((object)value); }
        public dynamic BaselineDeliverableStart { get => G(); set => S((object)value); } public dynamic BaselineStart { get => G(); set => S((object)value); }
        public dynamic Start { get => G(); set => S((object)value); } public dynamic Finish { get => G(); set => S((object)value); }
        public dynamic Baseline1DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline1Start { get => G(); set => S((object)value); }
        public dynamic Baseline2DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline2Start { get => G(); set => S((object)value); }
        public dynamic Baseline3DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline3Start { get => G(); set => S((object)value); }
        public dynamic Baseline4DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline4Start { get => G(); set => S((object)value); }
        public dynamic Baseline5DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline5Start { get => G(); set => S((object)value); }
        public dynamic Baseline6DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline6Start { get => G(); set => S((object)value); }
        public dynamic Baseline7DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline7Start { get => G(); set => S((object)value); }
        public dynamic Baseline8DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline8Start { get => G(); set => S((object)value); }
        public dynamic Baseline9DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline9Start { get => G(); set => S((object)value); }
        public dynamic Baseline10DeliverableStart { get => G(); set => S((object)value); } public dynamic Baseline10Start { get => G(); set => S((object)value); }
        public dynamic DeliverableStart { get => G(); set => S((object)value); } public dynamic EarlyStart { get => G(); set => S((object)value); }
        public dynamic LateStart { get => G(); set => S((object)value); } public dynamic PreleveledStart { get => G(); set => S((object)value); }
        public dynamic ScheduledStart { get => G(); set => S((object)value); } public dynamic Start1 { get => G(); set => S((object)value); }
        public dynamic Start2 { get => G(); set => S((object)value); } public dynamic Start3 { get => G(); set => S((object)value); }
        public dynamic Start4 { get => G(); set => S((object)value); } public dynamic Start5 { get => G(); set => S((object)value); }
        public dynamic Start6 { get => G(); set => S((object)value); } public dynamic Start7 { get => G(); set => S((object)value); }
        public dynamic Start8 { get => G(); set => S((object)value); } public dynamic Start9 { get => G(); set => S((object)value); }
        public dynamic Start10 { get => G(); set => S((object)value); } public dynamic BaselineDeliverableFinish { get => G(); set => S((object)value); }
        public dynamic BaselineFinish { get => G(); set => S((object)value); } public dynamic Baseline1DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline1Finish { get => G(); set => S((object)value); } public dynamic Baseline2DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline2Finish { get => G(); set => S((object)value); } public dynamic Baseline3DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline3Finish { get => G(); set => S((object)value); } public dynamic Baseline4DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline4Finish { get => G(); set => S((object)value); } public dynamic Baseline5DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline5Finish { get => G(); set => S((object)value); } public dynamic Baseline6DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline6Finish { get => G(); set => S((object)value); } public dynamic Baseline7DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline7Finish { get => G(); set => S((object)value); } public dynamic Baseline8DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline8Finish { get => G(); set => S((object)value); } public dynamic Baseline9DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline9Finish { get => G(); set => S((object)value); } public dynamic Baseline10DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic Baseline10Finish { get => G(); set => S((object)value); } public dynamic DeliverableFinish { get => G(); set => S((object)value); }
        public dynamic EarlyFinish { get => G(); set => S((object)value); } public dynamic LateFinish { get => G(); set => S((object)value); }
        public dynamic PreleveledFinish { get => G(); set => S((object)value); } public dynamic ScheduledFinish { get => G(); set => S((object)value); }
        public dynamic Finish1 { get => G(); set => S((object)value); } public dynamic Finish2 { get => G(); set => S((object)value); }
        public dynamic Finish3 { get => G(); set => S((object)value); } public dynamic Finish4 { get => G(); set => S((object)value); }
        public dynamic Finish5 { get => G(); set => S((object)value); } public dynamic Finish6 { get => G(); set => S((object)value); }
        public dynamic Finish7 { get => G(); set => S((object)value); } public dynamic Finish8 { get => G(); set => S((object)value); }
        public dynamic Finish9 { get => G(); set => S((object)value); } public dynamic Finish10 { get => G(); set => S((object)value); }
        public dynamic Date1 { get => G(); set => S((object)value); } public dynamic Date2 { get => G(); set => S((object)value); }
        public dynamic Date3 { get => G(); set => S((object)value); } public dynamic Date4 { get => G(); set => S((object)value); }
        public dynamic Date5 { get => G(); set => S((object)value); } public dynamic Date6 { get => G(); set => S((object)value); }
        public dynamic Date7 { get => G(); set => S((object)value); } public dynamic Date8 { get => G(); set => S((object)value); }
        public dynamic Date9 { get => G(); set => S((object)value); } public dynamic Date10 { get => G(); set => S((object)value); }
        public dynamic ConstraintDate { get => G(); set => S((object)value); }
        public dynamic ConstraintType { get => G(); set => S((object)value); }

        private dynamic G([CallerMemberName] string name = null) => Read(name);

        private void S(object value, [CallerMemberName] string name = null) => Write(name, value);

        private static Kind KindOf(PjField field) => Enum.IsDefined(typeof(PjField), field) ? (Kind)((int)field / 1000) : throw Application.Invalid();

        private static PjField Field(string name) => (PjField)Enum.Parse(typeof(PjField), "pjTask" + name);

        private object Read(string name)
        {
            Kind kind = KindOf(Field(name));
            if (!Values.TryGetValue(name, out JToken token) || token.Type == JTokenType.Null || (kind == Kind.Date && token.ToString() == "NA"))
            {
                return Default(kind, name);
            }
            switch (kind)
            {
                case Kind.Text: return token.ToString();
                case Kind.Flag: return token.ToObject<bool>();
                case Kind.Date: return token.ToObject<DateTime>();
                case Kind.Constraint: return token.ToObject<PjConstraint>();
                default: return token.ToObject<double>();
            }
        }

        // Only values that differ from a new task's are kept.
        private void Write(string name, object value)
        {
            // Setting a field only stores it. Project would reschedule and recalculate other
            // fields, for example Finish after a change to Duration, or Cost and Work from the
            // assignments. This stub updates no other field, and it also lets fields that Project
            // calculates be written directly.
            Kind kind = KindOf(Field(name));
            object coerced = Coerce(kind, name, value);
            if (Equals(coerced, Default(kind, name)))
            {
                Values.Remove(name);
            }
            else
            {
                Values[name] = ProjectFile.ToToken(coerced);
            }
        }

        private static object Default(Kind kind, string name)
        {
            switch (kind)
            {
                case Kind.Text: return name == "Calendar" ? "None" : "";
                case Kind.Flag: return name == "Active";
                case Kind.Date: return "NA";
                case Kind.Constraint: return PjConstraint.pjASAP;
                default: return 0.0;
            }
        }

        // Properties take .NET values (minutes for durations and work) or text as SetField does.
        private object Coerce(Kind kind, string name, object value)
        {
            if (value == null || "NA".Equals(value))
            {
                return Default(kind, name);
            }
            if (value is string text && kind != Kind.Text)
            {
                return Parse(kind, name, text);
            }
            switch (kind)
            {
                case Kind.Text: return value.ToString();
                case Kind.Flag: return Convert.ToBoolean(value);
                case Kind.Date: return DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Unspecified);
                case Kind.Constraint: return (PjConstraint)Convert.ToInt32(value);
                default: return Convert.ToDouble(value);
            }
        }

        private object Parse(Kind kind, string name, string text)
        {
            text = (text ?? "").Trim();
            switch (kind)
            {
                case Kind.Text:
                    return text;
                case Kind.Flag:
                    return Regex.IsMatch(text, "^(yes|true)$", RegexOptions.IgnoreCase) ? true
                        : Regex.IsMatch(text, "^(no|false)$", RegexOptions.IgnoreCase) ? false : throw Application.Invalid();
                case Kind.Date:
                    if (text == "" || text == "NA")
                    {
                        return "NA";
                    }
                    DateTime date = DateTime.Parse(text, CultureInfo.CurrentCulture);
                    DateTime time = name.Contains("Finish") ? Project.DefaultFinishTime : Project.DefaultStartTime;
                    return text.Contains(":") ? date : date.Date + time.TimeOfDay;
                case Kind.Constraint:
                    return Enum.Parse(typeof(PjConstraint), text, true);
                case Kind.Duration:
                    return Minutes(text, (double)Project.HoursPerDay * 60);
                case Kind.Work:
                    return Minutes(text, 60);
                default:
                    return double.Parse(text.Replace(Project.CurrencySymbol, "").TrimEnd('%'), NumberStyles.Any, CultureInfo.CurrentCulture);
            }
        }

        // "3" (default unit), "90 mins", "16 hrs", "2.5 days", "1 wk", "1 mo"; a week is 5 days and a month 20.
        private double Minutes(string text, double defaultUnit)
        {
            // Week and month lengths are fixed here at 5 and 20 working days. Project takes them
            // from the project's MinutesPerWeek and DaysPerMonth settings. A trailing "?" is
            // accepted, but no estimated flag is kept. Elapsed units such as "3 edays" raise an
            // error here, where Project would accept them.
            Match match = Regex.Match(text, @"^([-\d.,]+)\s*([a-z]*)\??$", RegexOptions.IgnoreCase);
            string unit = match.Groups[2].Value.ToLowerInvariant();
            double day = Project.HoursPerDay * 60;
            double factor = !match.Success ? throw Application.Invalid()
                : unit == "" ? defaultUnit
                : unit.StartsWith("mo") ? 20 * day
                : unit[0] == 'm' ? 1 : unit[0] == 'h' ? 60 : unit[0] == 'd' ? day : unit[0] == 'w' ? 5 * day : throw Application.Invalid();
            return double.Parse(match.Groups[1].Value, NumberStyles.Any, CultureInfo.CurrentCulture) * factor;
        }

        private string Format(Kind kind, object value)
        {
            switch (kind)
            {
                case Kind.Flag: return (bool)value ? "Yes" : "No";
                // Project formats a date according to whichever PjDateFormat is chosen. This stub
                // gives the short date for pjDate_mm_dd_yy and the culture's short date with short
                // time for every other choice.
                case Kind.Date: return value is DateTime date ? date.ToString(Project.App.DefaultDateFormat == PjDateFormat.pjDate_mm_dd_yy ? "d" : "g") : "NA";
                case Kind.Duration: return Amount((double)value / ((double)Project.HoursPerDay * 60), "day");
                case Kind.Work: return Amount((double)value / 60, "hr");
                case Kind.Cost: return Project.CurrencySymbol + ((double)value).ToString("N2");
                case Kind.Percent: return value + "%";
                default: return value.ToString();
            }
        }

        private static string Amount(double amount, string unit) => amount + " " + unit + (amount == 1 ? "" : "s");
    }

    internal class Link
    {
        public int Task;
        public PjTaskLinkType Type = PjTaskLinkType.pjFinishToStart;
        public double Lag;
    }

    public class TaskDependencies : Items<TaskDependency>
    {
        internal TaskDependencies(List<TaskDependency> list) : base(list) { }
    }

    public class TaskDependency
    {
        internal TaskDependency(Task from, Task to, Link link)
        {
            From = from;
            To = to;
            Type = link.Type;
            Lag = link.Lag;
        }

        public Task From { get; }
        public Task To { get; }
        public PjTaskLinkType Type { get; }
        public dynamic Lag { get; }
    }

    public class Assignments : Items<Assignment>
    {
        private readonly Task task;

        internal Assignments(Task task) : base(task.AssignmentList)
        {
            this.task = task;
            List.ForEach(a => a.Task = task);
        }

        public Assignment Add(object TaskID = null, object ResourceID = null, object Units = null)
        {
            Task target = Application.Given(TaskID) ? task.Project.Tasks[Convert.ToInt32(TaskID)] : task;
            Resource resource = task.Project.Resources[Convert.ToInt32(ResourceID)];
            if (resource == null || target.AssignmentList.Any(a => a.ResourceID == resource.ID))
            {
                throw Application.Invalid();
            }
            Assignment assignment = new Assignment { Task = target, ResourceID = resource.ID, units = Application.Given(Units) ? Convert.ToDouble(Units) : 1 };
            // Only the new assignment's own work is set, to the target task's Duration times
            // Units. The task's own Work, Duration and Cost stay as they were, whereas Project
            // updates the task when a resource is assigned.
            assignment.work = resource.Type == PjResourceTypes.pjResourceTypeWork ? (double)target.Duration * assignment.units : 0;
            target.AssignmentList.Add(assignment);
            return assignment;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Assignment
    {
        [JsonProperty("Resource")] internal int ResourceID;
        [JsonProperty("Units")] internal double units = 1;
        [JsonProperty("Work")] internal double work;
        [JsonProperty("Cost")] private double cost;
        [JsonProperty("CostRateTable")] private int costRateTable;
        [JsonProperty("Start")] private DateTime? start;
        [JsonProperty("Finish")] private DateTime? finish;
        [JsonProperty("TimeScaled")] private List<TimeScaledDay> timeScaled;
        internal Task Task;

        public Resource Resource => Task.Project.Resources[ResourceID];
        public string ResourceGuid => Resource.Guid;
        public PjResourceTypes ResourceType => Resource.Type;
        public dynamic Units { get => units; set => units = Convert.ToDouble((object)value); }
        public dynamic Work => work;
        public dynamic Cost => cost;
        public dynamic CostRateTable => costRateTable;
        public dynamic Start => start ?? (object)Task.Start;
        public dynamic Finish => finish ?? (object)Task.Finish;

        public void Delete() => Task.AssignmentList.Remove(this);

        // One value a day: the values stored with the assignment, else its work spread evenly over its working days.
        public TimeScaleValues TimeScaleData(DateTime StartDate, DateTime EndDate, PjAssignmentTimescaledData Type, PjTimescaleUnit TimescaleUnit = PjTimescaleUnit.pjTimescaleDays)
        {
            // The TimescaleUnit argument is ignored, so values always come one per day, where
            // Project would group them by the unit asked for. Every Type other than work gives
            // peak units, where Project returns data of that type, such as cost.
            bool isWork = Type == PjAssignmentTimescaledData.pjAssignmentTimescaledWork;
            List<DateTime> working = new List<DateTime>();
            if ((object)Start is DateTime from && (object)Finish is DateTime to)
            {
                for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
                {
                    if (Task.Project.Calendar.IsWorking(day)) { working.Add(day); }
                }
            }
            List<TimeScaleValue> values = new List<TimeScaleValue>();
            for (DateTime day = StartDate.Date; day <= EndDate.Date; day = day.AddDays(1))
            {
                object value = "";
                if (timeScaled != null)
                {
                    TimeScaledDay stored = timeScaled.FirstOrDefault(d => d.Date.Date == day);
                    value = stored == null ? "" : isWork ? stored.Work : (object)stored.PeakUnits;
                }
                else if (working.Contains(day))
                {
                    value = isWork ? work / working.Count : units;
                }
                values.Add(new TimeScaleValue { StartDate = day, Value = value });
            }
            return new TimeScaleValues(values);
        }
    }

    internal class TimeScaledDay
    {
        public DateTime Date;
        public double Work;
        public double PeakUnits;
    }

    public class TimeScaleValues : Items<TimeScaleValue>
    {
        internal TimeScaleValues(List<TimeScaleValue> list) : base(list) { }
    }

    public class TimeScaleValue
    {
        public dynamic StartDate { get; internal set; }
        public dynamic Value { get; internal set; }
    }
}
