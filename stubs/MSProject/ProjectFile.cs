// Stand-in for Microsoft Project's object model (host): the project file, kept as JSON.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    internal static class ProjectFile
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };

        // A missing file gives an empty project that has never been saved; it is written on its first save.
        internal static Project Load(Application app, string path)
        {
            Project project = new Project { App = app, FullName = Path.GetFullPath(path) };
            // Project itself raises an error when asked to open a file that does not exist,
            // whereas this stub goes on with an empty project.
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), project, Settings);
                project.SaveDate = project.SaveDate ?? File.GetLastWriteTime(path);
            }
            if (project.CalendarList.Count == 0)
            {
                project.CalendarList.Add(new Calendar());
            }
            project.CalendarList.ForEach(c => c.Project = project);
            project.Summary = project.Summary ?? new Task { Name = Path.GetFileNameWithoutExtension(path) };
            foreach (Task task in project.TaskList.Where(t => t != null).Concat(new[] { project.Summary }))
            {
                task.Project = project;
                task.Guid = task.Guid ?? NewGuid();
            }
            foreach (Resource resource in project.ResourceList.Where(r => r != null))
            {
                resource.Project = project;
                resource.Guid = resource.Guid ?? NewGuid();
            }
            project.Saved = true;
            return project;
        }

        internal static string ToJson(Project project) => JsonConvert.SerializeObject(project, Settings);

        internal static JToken ToToken(object value) => JToken.FromObject(value, JsonSerializer.Create(Settings));

        internal static string NewGuid() => Guid.NewGuid().ToString().ToUpperInvariant();
    }
}
