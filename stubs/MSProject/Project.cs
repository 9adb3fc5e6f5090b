// Stand-in for Microsoft Project's object model (host): the project, its collections, resources and custom fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Newtonsoft.Json;

namespace Microsoft.Office.Interop.MSProject
{
    // Project collections count from 1 and may be changed while they are enumerated.
    public class Items<T> : IEnumerable<T>
    {
        internal readonly List<T> List;

        internal Items(List<T> list)
        {
            List = list;
        }

        public int Count => List.Count;
        public T this[int Index] => List[Index - 1];
        public IEnumerator<T> GetEnumerator() => List.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Resources : Items<Resource>
    {
        internal Resources(List<Resource> list) : base(list) { }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Project
    {
        [JsonProperty("Calendar")] internal string CalendarName = "Standard";
        [JsonProperty("HoursPerDay")] private double hoursPerDay = 8;
        [JsonProperty("LastSaveDate")] internal DateTime? SaveDate;
        [JsonProperty("Summary")] internal Task Summary;
        [JsonProperty("Tasks")] internal List<Task> TaskList = new List<Task>();
        [JsonProperty("Resources")] internal List<Resource> ResourceList = new List<Resource>();
        [JsonProperty("Calendars")] internal List<Calendar> CalendarList = new List<Calendar>();
        [JsonProperty("DocumentProperties")] internal List<DocumentProperty> DocumentPropertyList = new List<DocumentProperty>();
        [JsonProperty("CustomFields")] internal List<CustomField> CustomFields = new List<CustomField>();
        internal Application App;
        internal string FullName;
        private string savedJson;

        public string Name => Path.GetFileName(FullName);
        public Tasks Tasks => new Tasks(this, TaskList);
        public Resources Resources => new Resources(ResourceList);
        public Calendars BaseCalendars => new Calendars(CalendarList);
        public Calendar Calendar => BaseCalendars[CalendarName];
        public Task ProjectSummaryTask => Summary;
        public dynamic CustomDocumentProperties => new DocumentProperties(DocumentPropertyList);
        /// <summary>
        /// Read-only in this stub; in Project the hours per day can also be set.
        /// </summary>
        public dynamic HoursPerDay => hoursPerDay;
        /// <summary>
        /// Always $ in this stub; Project returns the currency symbol set in the project's options.
        /// </summary>
        public string CurrencySymbol => "$";
        /// <summary>
        /// This and DefaultFinishTime are fixed at 08:00 and 17:00 of the current day, whereas
        /// Project takes them from the project's calendar options.
        /// </summary>
        public dynamic DefaultStartTime => DateTime.Today.AddHours(8);
        public dynamic DefaultFinishTime => DateTime.Today.AddHours(17);
        public dynamic LastSaveDate => SaveDate;

        // Saved means the project equals what was last loaded or written.
        public bool Saved
        {
            get => savedJson == ProjectFile.ToJson(this);
            set => savedJson = value ? ProjectFile.ToJson(this) : null;
        }

        /// <summary>
        /// Format and Options are ignored and the file is written as JSON, unlike Project, which
        /// writes the requested file format.
        /// </summary>
        public void SaveAs(object Name, PjFileFormat Format = PjFileFormat.pjMPP, params object[] Options) => Save(true, Name as string);

        internal void Save(bool saveAsUi, string path)
        {
            if (!App.BeforeSave(this, saveAsUi))
            {
                return;
            }
            FullName = path != null ? Path.GetFullPath(path) : FullName;
            SaveDate = DateTime.Now;
            File.WriteAllText(FullName, ProjectFile.ToJson(this));
            Saved = true;
        }

        // Rolls dates, work and cost of outline children up into their summary tasks.
        internal void Calculate()
        {
            // Nothing else is scheduled: unlike Project, task dates are not derived from
            // durations, links or constraints, and only summary values are rolled up.
            foreach (Task parent in TaskList.Where(t => t != null).Reverse().Concat(new[] { Summary }))
            {
                List<Task> children = parent.OutlineChildren.Where(t => t != null).ToList();
                if (children.Count == 0)
                {
                    continue;
                }
                List<DateTime> starts = children.Select(t => (object)t.Start).OfType<DateTime>().ToList();
                List<DateTime> finishes = children.Select(t => (object)t.Finish).OfType<DateTime>().ToList();
                if (starts.Count > 0) { parent.Start = starts.Min(); }
                if (finishes.Count > 0) { parent.Finish = finishes.Max(); }
                parent.Work = children.Sum(t => (double)t.Work);
                parent.Cost = children.Sum(t => (double)t.Cost);
            }
        }

        // A new base calendar has the standard week.
        internal void CreateCalendar(string name)
        {
            if (CalendarList.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw Application.Invalid();
            }
            Calendar calendar = new Calendar { Project = this };
            calendar.Rename(name);
            CalendarList.Add(calendar);
        }

        // A renamed calendar stays the calendar of the project, resources and tasks that used it.
        internal void CalendarRenamed(string oldName, string newName)
        {
            CalendarName = CalendarName == oldName ? newName : CalendarName;
            foreach (Resource resource in ResourceList.Where(r => r != null && r.BaseCalendar == oldName))
            {
                resource.BaseCalendar = newName;
            }
            foreach (Task task in TaskList.Where(t => t != null && t.Calendar == oldName))
            {
                task.Calendar = newName;
            }
        }

        // Only the numbered custom fields (Text1, Number2, Start3, ...) take names and value lists.
        internal CustomField CustomField(PjCustomField fieldID, bool create)
        {
            string field = App.FieldConstantToFieldName((PjField)fieldID);
            if (!Regex.IsMatch(field, @"^(Text|Number|Cost|Duration|Date|Start|Finish)\d+$"))
            {
                throw Application.Invalid();
            }
            CustomField custom = CustomFields.FirstOrDefault(c => c.Field == field);
            if (custom == null && create)
            {
                CustomFields.Add(custom = new CustomField { Field = field });
            }
            return custom;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Resource
    {
        internal Project Project;

        [JsonProperty] public string Guid { get; internal set; }
        [JsonProperty] public string Name { get; set; } = "";
        [JsonProperty] public string EMailAddress { get; set; } = "";
        [JsonProperty] public PjResourceTypes Type { get; set; }
        [JsonProperty] public string BaseCalendar { get; set; } = "Standard";
        [JsonProperty] public string Text30 { get; set; } = "";
        public int ID => Project.ResourceList.IndexOf(this) + 1;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class CustomField
    {
        [JsonProperty] public string Field;
        [JsonProperty] public string Name;
        [JsonProperty] public bool ValueList;
        [JsonProperty] public List<ValueListEntry> Values = new List<ValueListEntry>();

        public ValueListEntry Entry(int index) => index >= 1 && index <= Values.Count ? Values[index - 1] : throw Application.Invalid();
    }

    internal class ValueListEntry
    {
        public string Value;
        public string Description;
    }
}
