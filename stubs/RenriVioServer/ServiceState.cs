// Stand-in for the RenriVio planning service: its in-memory state (users, groups with work types, calendars,
// task and resource fields, connector field mapping, resources, cost categories, plans and tasks) and the
// api/ calls the add-in makes on it. Every call holds one lock, as requests arrive concurrently.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenriVioServer
{
    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public string Text;
        public string Location;
        public string Cookie;

        public static Reply Json(JToken value) => new Reply { Text = value == null ? "null" : value.ToString(Formatting.None) };

        public static Reply Plain(int status, string text) => new Reply { Status = status, ContentType = "text/plain", Text = text };

        public static Reply Html(string text) => new Reply { ContentType = "text/html", Text = "<html><body><p>" + text + "</p></body></html>" };

        public static Reply Redirect(string location, string cookie) => new Reply { Status = 302, ContentType = "text/plain", Location = location, Cookie = cookie };
    }

    internal sealed class ServiceState
    {
        public const string Unauthorized = "You are unauthorized to access this resource";
        private const string ConnectorAppId = "298869b2-8622-49fc-9c95-75392ad84fba";
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly object _lock = new object();
        private readonly JObject _data;
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly HashSet<string> _trialGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ServiceState(JObject data)
        {
            _data = data;
            foreach (JObject group in Groups())
            {
                foreach (JObject resource in Arr(group, "Resources"))
                {
                    resource["Inactive"] = resource["Inactive"] ?? false;
                    resource["Generic"] = resource["Generic"] ?? false;
                    Obj(resource, "Fields");
                }
                foreach (JObject task in Arr(group, "Plans").SelectMany(p => Arr((JObject)p, "Tasks")))
                {
                    Obj(task, "Fields");
                    Arr(task, "Assignments");
                    if (task["StatusUpdate"] is JObject update)
                    {
                        Obj(update, "Fields");
                        Obj(update, "CalcFields");
                    }
                }
            }
        }

        public TimeSpan StepDelay { get; set; } = TimeSpan.FromMilliseconds(200);

        public static JToken Parse(string json) => JsonConvert.DeserializeObject<JToken>(json, Settings);

        public static bool Same(JToken token, string value) => string.Equals((string)token, value, StringComparison.OrdinalIgnoreCase);

        public JObject Snapshot()
        {
            lock (_lock)
            {
                return (JObject)_data.DeepClone();
            }
        }

        public void SetTrial(string groupId, bool inTrial)
        {
            lock (_lock)
            {
                if (inTrial) _trialGroups.Add(groupId); else _trialGroups.Remove(groupId);
            }
        }

        public JObject Installer()
        {
            lock (_lock)
            {
                return (JObject)(_data["Installer"] ?? new JObject { ["Version"] = new JObject { ["Major"] = 1, ["Minor"] = 0, ["Update"] = 0 } }).DeepClone();
            }
        }

        /// <summary>
        /// Opens a session and a one-time code; returns { session token, code }.
        /// </summary>
        public string[] BeginSignIn()
        {
            lock (_lock)
            {
                string token = Guid.NewGuid().ToString("N"), code = Guid.NewGuid().ToString("N");
                _codes[code] = token;
                return new[] { token, code };
            }
        }

        /// <summary>
        /// Redeeming the code signs the session in as the data's first user.
        /// </summary>
        public bool CompleteSignIn(string code)
        {
            lock (_lock)
            {
                string user = (string)Arr(_data, "Users").FirstOrDefault()?["userid"];
                if (!_codes.TryGetValue(code, out string token) || user == null) return false;
                _codes.Remove(code);
                _sessions[token] = user;
                return true;
            }
        }

        public Reply Api(string session, string verb, string[] p, NameValueCollection query, string body)
        {
            lock (_lock)
            {
                if (session == null || !_sessions.TryGetValue(session, out string user)) return Reply.Plain(401, Unauthorized);
                string route = string.Join("/", p);
                if (verb == "GET" && route == "config/groups")
                {
                    return Reply.Json(new JArray(Groups().Where(g => IsMember(g, user)).Select(g => new JObject { ["Id"] = g["Id"], ["AccountName"] = g["AccountName"] })));
                }
                JObject group = Groups().FirstOrDefault(g => Same(g["Id"], query["ConfigId"]) && IsMember(g, user));
                if (group == null) return Reply.Plain(403, Unauthorized);

                if (verb == "GET" && route == "config")
                    return Reply.Json(new JObject { ["id"] = group["Id"], ["WorkTypes"] = Arr(group, "WorkTypes"), ["Calendars"] = Arr(group, "Calendars") });
                if (verb == "GET" && route == "config/subscription")
                    return Reply.Json(new JObject { ["bTrial"] = _trialGroups.Contains((string)group["Id"]) });
                if (verb == "POST" && route == "config/process/start")
                    return StartPublish(group, Parse(body));
                if (verb == "GET" && p.Length == 3 && route.StartsWith("config/process/"))
                    return Reply.Json(Arr(_data, "Processes").FirstOrDefault(x => Same(x["id"], p[2]) && Same(x["GroupId"], (string)group["Id"])));
                if (verb == "GET" && route == "apps/checkpol")
                    return Reply.Json(false);
                if (verb == "GET" && p.Length == 3 && route.StartsWith("apps/subs/"))
                    return Reply.Json(p[2] == ConnectorAppId && group["ConnectorApp"] is JObject app ? new JObject { ["AppProperties"] = app } : null);
                if (verb == "GET" && route == "tasks/fields")
                    return Reply.Json(Arr(group, "TaskFields"));
                if (verb == "GET" && route == "resources")
                    return Reply.Json(Arr(group, "Resources"));
                if (verb == "GET" && route == "resources/fields")
                    return Reply.Json(Arr(group, "ResourceFields"));
                if (verb == "GET" && p.Length == 2 && p[0] == "resources")
                    return Reply.Json(Arr(group, "Resources").FirstOrDefault(r => Same(r["userid"], p[1])));
                if (verb == "GET" && route == "cost/categories")
                    return Reply.Json(Arr(group, "CostCategories"));
                if (verb == "POST" && route == "workplan/find")
                    return FindPlans(group, Parse(body));
                if (p[0] == "workplan" && p.Length > 1)
                    return Plan(group, Arr(group, "Plans").OfType<JObject>().FirstOrDefault(x => Same(x["id"], p[1])), verb, p, query, body);
                return Reply.Plain(404, "Not found");
            }
        }

        private Reply FindPlans(JObject group, JToken search)
        {
            string sortBy = (string)search?["sidx"] ?? "Name";
            var plans = Arr(group, "Plans").Select(x => new JObject { ["id"] = x["id"], ["Name"] = x["Name"], ["Archived"] = x["Archived"] ?? false });
            plans = "DESC".Equals((string)search?["sord"], StringComparison.OrdinalIgnoreCase)
                ? plans.OrderByDescending(x => (string)x[sortBy], StringComparer.OrdinalIgnoreCase)
                : plans.OrderBy(x => (string)x[sortBy], StringComparer.OrdinalIgnoreCase);
            return Reply.Json(new JObject { ["Items"] = new JArray(plans.Take((int?)search?["rows"] ?? int.MaxValue)) });
        }

        private Reply Plan(JObject group, JObject plan, string verb, string[] p, NameValueCollection query, string body)
        {
            if (plan == null) return Reply.Json(null);
            JArray tasks = Arr(plan, "Tasks");
            if (verb == "GET" && p.Length == 2)
                return Reply.Json(new JObject { ["Archived"] = plan["Archived"] ?? false });
            if (verb == "GET" && p.Length == 3 && p[2] == "user")
                return Reply.Json(new JArray(Arr(plan, "SharedWith").Select(u => new JObject { ["upn"] = u })));
            if (verb == "GET" && p.Length == 3 && p[2] == "tasks")
                return Reply.Json(new JArray(tasks.Where(t => !Same(query["HasUpdates"], "true") || HasUpdate(t))));
            if (verb == "POST" && p.Length == 4 && p[2] == "tasks" && p[3] == "approve")
            {
                string state = query["State"];
                if (state != "1" && state != "2") return Reply.Plain(400, "State must be 1 (accept) or 2 (reject)");
                foreach (JToken id in (JArray)Parse(body))
                {
                    JObject task = tasks.OfType<JObject>().FirstOrDefault(t => Same(t["id"], (string)id));
                    if (task?["StatusUpdate"] is JObject update)
                    {
                        if (state == "1")
                        {
                            Merge(Obj(task, "Fields"), update["Fields"]);
                            Merge(Obj(task, "Fields"), update["CalcFields"]);
                        }
                        task.Remove("StatusUpdate");
                    }
                }
                return Reply.Json("Update Successful");
            }
            if (p.Length == 4 && p[2] == "tasks")
            {
                JObject task = tasks.OfType<JObject>().FirstOrDefault(t => Same(t["id"], p[3]));
                if (task == null) return Reply.Json(null);
                if (verb == "DELETE")
                {
                    RemoveTask(plan, task);
                    return Reply.Json(true);
                }
                if (verb == "POST")
                {
                    JToken change = Parse(body)?["Task"];
                    if (change?["Name"] != null) task["Name"] = change["Name"];
                    Merge(Obj(task, "Fields"), change?["Fields"]);
                    return Reply.Json(task);
                }
            }
            return Reply.Plain(404, "Not found");
        }

        /// <summary>
        /// Queues a publish run of ImportTasks into the plan; one run per plan at a time.
        /// </summary>
        private Reply StartPublish(JObject group, JToken request)
        {
            JObject plan = Arr(group, "Plans").OfType<JObject>().FirstOrDefault(x => Same(x["id"], (string)request?["PlanId"]));
            JObject import = request?["Values"]?["ImportTasks"] as JObject;
            if (plan == null || import == null)
                return Reply.Json(new JObject { ["Success"] = false, ["Message"] = "Publish error: the plan does not exist or nothing was sent to import." });
            if (Arr(_data, "Processes").Any(x => Same(x["PlanId"], (string)plan["id"]) && (int)x["PercentComplete"] < 100))
                return Reply.Json(new JObject { ["Success"] = false, ["Message"] = "" });
            var process = new JObject { ["id"] = Guid.NewGuid().ToString(), ["GroupId"] = group["Id"], ["PlanId"] = plan["id"], ["PercentComplete"] = 0, ["Message"] = "Publish queued" };
            Arr(_data, "Processes").Add(process);
            Task.Run(() => RunPublish(group, plan, import, process));
            return Reply.Json(new JObject { ["Success"] = true, ["Message"] = "Publish queued", ["ProcessInfo"] = process });
        }

        private void RunPublish(JObject group, JObject plan, JObject import, JObject process)
        {
            try
            {
                List<JObject> items;
                lock (_lock)
                {
                    items = (import["Tasks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                    if ((bool?)import["DeleteExistingTasks"] == true)
                    {
                        foreach (JObject task in Arr(plan, "Tasks").OfType<JObject>().Where(t => Same(t["WorkTypeId"], TaskWorkType(group))).ToList())
                        {
                            RemoveTask(plan, task);
                        }
                    }
                }
                for (int i = 0; i < items.Count; i++)
                {
                    Thread.Sleep(StepDelay);
                    lock (_lock)
                    {
                        Upsert(group, plan, items[i]);
                        process["PercentComplete"] = (i + 1) * 100 / (items.Count + 1);
                        process["Message"] = $"Published {i + 1} of {items.Count} tasks";
                    }
                }
                lock (_lock)
                {
                    Link(plan, import, items);
                    process["PercentComplete"] = 100;
                    process["Message"] = $"Publish completed: {items.Count} tasks published";
                }
            }
            catch (Exception ex)
            {
                lock (_lock)
                {
                    process["PercentComplete"] = 100;
                    process["Message"] = "Publish error: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Creates or updates the plan's task whose taskUID is the item's TaskUID.
        /// </summary>
        private void Upsert(JObject group, JObject plan, JObject item)
        {
            string uid = (string)item["TaskUID"];
            JObject task = FindByUid(plan, uid);
            if (task == null)
            {
                task = new JObject { ["id"] = Guid.NewGuid().ToString(), ["WorkTypeId"] = TaskWorkType(group), ["Fields"] = new JObject() };
                Arr(plan, "Tasks").Add(task);
            }
            task["Name"] = item["Name"];
            JObject fields = Obj(task, "Fields");
            Merge(fields, item["TaskFields"]);
            fields["taskUID"] = uid;
            foreach (JToken field in Arr(group, "TaskFields").Where(f => (int?)f["ColumnType"] == 1))
            {
                string name = (string)field["InternalName"];
                if (DateTime.TryParseExact((string)fields[name], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    fields[name] = date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            task["Assignments"] = new JArray(((item["TaskAssignedResources"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                .Select(a => new JObject
                {
                    ["ResourceId"] = a.Name,
                    ["Units"] = Math.Round(((double?)a.Value["MppUnit"] ?? 0) * 100, 2),
                    ["Work"] = a.Value["MppWork"],
                    ["Quantity"] = a.Value["MPPQuantity"],
                    ["Cost"] = a.Value["MPPCost"],
                    ["Segments"] = a.Value["Segments"]
                }));
        }

        /// <summary>
        /// After all tasks exist: parents and dependencies between the imported tasks.
        /// </summary>
        private void Link(JObject plan, JObject import, List<JObject> items)
        {
            foreach (JObject item in items)
            {
                JObject task = FindByUid(plan, (string)item["TaskUID"]);
                if (task != null) task["ParentId"] = FindByUid(plan, (string)item["TaskParentUID"])?["id"];
            }
            JArray links = Arr(plan, "Dependencies");
            foreach (JProperty from in (import["TaskDependencies"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                JToken fromId = FindByUid(plan, from.Name)?["id"];
                if (fromId == null) continue;
                foreach (JToken old in links.Where(l => Same(l["FromId"], (string)fromId)).ToList()) old.Remove();
                foreach (JToken link in from.Value)
                {
                    JToken toId = FindByUid(plan, (string)link["To"])?["id"];
                    if (toId != null)
                        links.Add(new JObject { ["FromId"] = fromId, ["ToId"] = toId, ["Type"] = link["Type"], ["Lag"] = link["Lag"], ["LagUnit"] = link["LagUnit"] });
                }
            }
        }

        private static void RemoveTask(JObject plan, JObject task)
        {
            string id = (string)task["id"];
            task.Remove();
            foreach (JToken link in Arr(plan, "Dependencies").Where(l => Same(l["FromId"], id) || Same(l["ToId"], id)).ToList()) link.Remove();
        }

        private static JObject FindByUid(JObject plan, string uid) =>
            string.IsNullOrEmpty(uid) ? null : Arr(plan, "Tasks").OfType<JObject>().FirstOrDefault(t => Same(t["Fields"]?["taskUID"], uid));

        private static string TaskWorkType(JObject group) => (string)Arr(group, "WorkTypes").FirstOrDefault(w => (int?)w["ListType"] == 0)?["Id"];

        private static bool HasUpdate(JToken task) => task["StatusUpdate"] is JObject update && (bool?)update["HasUpdates"] != false;

        private static bool IsMember(JObject group, string user) => Arr(group, "Members").Any(m => Same(m, user));

        private IEnumerable<JObject> Groups() => Arr(_data, "Groups").OfType<JObject>();

        private static void Merge(JObject target, JToken source)
        {
            foreach (JProperty property in (source as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                target[property.Name] = property.Value.DeepClone();
            }
        }

        private static JArray Arr(JObject owner, string name)
        {
            if (!(owner[name] is JArray array))
            {
                array = new JArray();
                owner[name] = array;
            }
            return array;
        }

        private static JObject Obj(JObject owner, string name)
        {
            if (!(owner[name] is JObject obj))
            {
                obj = new JObject();
                owner[name] = obj;
            }
            return obj;
        }
    }
}
