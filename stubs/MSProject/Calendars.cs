// Stand-in for Microsoft Project's object model (host): base calendars, their weekdays, shifts and exceptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Microsoft.Office.Interop.MSProject
{
    public class Calendars : Items<Calendar>
    {
        internal Calendars(List<Calendar> list) : base(list) { }

        public Calendar this[string Name] => List.FirstOrDefault(c => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase)) ?? throw Application.Invalid();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Calendar
    {
        [JsonProperty("Name")] private string name = "Standard";
        // Days missing from the file keep the standard week: Monday to Friday 08:00-12:00 and 13:00-17:00.
        [JsonProperty("WeekDays")] private Dictionary<DayOfWeek, Day> days = Enumerable.Range(0, 7).ToDictionary(d => (DayOfWeek)d, d => new Day(d > 0 && d < 6));
        [JsonProperty("Exceptions")] internal List<Exception> ExceptionList = new List<Exception>();
        internal Project Project;

        public string Name
        {
            get => name;
            set
            {
                Project.CalendarRenamed(name, value);
                name = value;
            }
        }

        public WeekDays WeekDays => new WeekDays(days);
        public Exceptions Exceptions => new Exceptions(ExceptionList);

        internal void Rename(string newName) => name = newName;

        internal bool IsWorking(DateTime day) => days[day.DayOfWeek].get_Working() && !ExceptionList.Any(e => e.From.Date <= day && day <= e.To.Date);
    }

    public class WeekDays
    {
        private readonly Dictionary<DayOfWeek, Day> days;

        internal WeekDays(Dictionary<DayOfWeek, Day> days)
        {
            this.days = days;
        }

        public WeekDay this[PjWeekday Index] => days[(DayOfWeek)((int)Index - 1)];
    }

    public interface _WeekDay
    {
        bool Working { get; set; }
        Shift Shift1 { get; }
        Shift Shift2 { get; }
        Shift Shift3 { get; }
        Shift Shift4 { get; }
        Shift Shift5 { get; }
    }

    public interface WeekDay : _WeekDay
    {
        bool get_Working();
        void set_Working(bool Working);
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class Day : WeekDay
    {
        private readonly Shift[] shifts = { new Shift(), new Shift(), new Shift(), new Shift(), new Shift() };
        [JsonProperty("Working")] private bool working;

        public Day(bool standardWorkday)
        {
            working = standardWorkday;
            Shifts = standardWorkday ? new[] { "08:00-12:00", "13:00-17:00" } : new string[0];
        }

        // Shifts are kept in the file as "08:00-12:00".
        [JsonProperty("Shifts")]
        private string[] Shifts
        {
            get => shifts.Where(s => s.Start != null).Select(s => $"{s.Start}-{s.Finish}").ToArray();
            set
            {
                for (int i = 0; i < shifts.Length; i++)
                {
                    string[] times = i < value.Length ? value[i].Split('-') : new string[] { null, null };
                    shifts[i].Start = times[0];
                    shifts[i].Finish = times[1];
                }
            }
        }

        bool _WeekDay.Working { get => working; set => working = value; }
        public Shift Shift1 => shifts[0];
        public Shift Shift2 => shifts[1];
        public Shift Shift3 => shifts[2];
        public Shift Shift4 => shifts[3];
        public Shift Shift5 => shifts[4];
        public bool get_Working() => working;
        public void set_Working(bool Working) => working = Working;
    }

    // Start and Finish read as "HH:mm" (null when the shift is unused) and take a time, a DateTime or a time text.
    public class Shift
    {
        private TimeSpan? start, finish;

        public dynamic Start { get => Text(start); set => start = Time((object)value); }
        public dynamic Finish { get => Text(finish); set => finish = Time((object)value); }

        public void Clear()
        {
            start = null;
            finish = null;
        }

        private static string Text(TimeSpan? time) => time?.ToString(@"hh\:mm");

        private static TimeSpan? Time(object value) => value == null ? (TimeSpan?)null
            : value is DateTime date ? date.TimeOfDay : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture).TimeOfDay;
    }

    public class Exceptions : Items<Exception>
    {
        internal Exceptions(List<Exception> list) : base(list)
        {
            List.ForEach(e => e.Owner = list);
        }

        // Exceptions are non-working days and may not overlap.
        public Exception Add(PjExceptionType Type, object Start, object Finish = null, object Occurrences = null, object Name = null)
        {
            DateTime from = Convert.ToDateTime(Start).Date;
            DateTime to = Application.Given(Finish) ? Convert.ToDateTime(Finish).Date : from;
            if (to < from || List.Any(e => e.From <= to && from <= e.To))
            {
                throw Application.Invalid();
            }
            Exception exception = new Exception { Owner = List, From = from, To = to, Name = Application.Given(Name) ? Name.ToString() : "" };
            List.Add(exception);
            return exception;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Exception
    {
        [JsonProperty("Start")] internal DateTime From;
        [JsonProperty("Finish")] internal DateTime To;
        internal List<Exception> Owner;

        [JsonProperty] public string Name { get; set; } = "";
        public dynamic Start => From;
        public dynamic Finish => To;

        public void Delete() => Owner.Remove(this);
    }
}
