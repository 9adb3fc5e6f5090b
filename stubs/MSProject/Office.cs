// Stand-in for Microsoft Project's object model (host): the Office ribbon interfaces and document properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IRibbonUI
    {
    }

    // The control the host hands to a ribbon callback.
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public enum MsoDocProperties { msoPropertyTypeDate = 3, msoPropertyTypeString }

    public class DocumentProperties : IEnumerable<DocumentProperty>
    {
        private readonly List<DocumentProperty> list;

        internal DocumentProperties(List<DocumentProperty> list)
        {
            this.list = list;
            list.ForEach(p => p.Owner = list);
        }

        /// <summary>
        /// LinkToContent and LinkSource are ignored in this stub, so every property holds a fixed
        /// value, whereas Office links the property to content when LinkToContent is true.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, MsoDocProperties Type, object Value, object LinkSource = null)
        {
            if (list.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw Interop.MSProject.Application.Invalid();
            }
            DocumentProperty property = new DocumentProperty { Owner = list, Name = Name, Type = Type, Value = Value };
            list.Add(property);
            return property;
        }

        // Live, as Office's collection: deleting the current property moves the next one into its place.
        public IEnumerator<DocumentProperty> GetEnumerator()
        {
            for (int i = 0; i < list.Count; i++)
            {
                yield return list[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DocumentProperty
    {
        [JsonProperty("Value", Order = 1)] private object value = "";
        internal List<DocumentProperty> Owner;

        [JsonProperty] public string Name { get; internal set; }
        [JsonProperty] public MsoDocProperties Type { get; internal set; } = MsoDocProperties.msoPropertyTypeString;

        // The value always has the property's type.
        public dynamic Value
        {
            get => value;
            set => this.value = Coerce((object)value);
        }

        public void Delete() => Owner.Remove(this);

        [OnDeserialized]
        private void Loaded(StreamingContext context) => value = Coerce(value);

        private object Coerce(object given)
        {
            if (Type == MsoDocProperties.msoPropertyTypeDate)
            {
                return given is DateTime date ? date : DateTime.Parse(given.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ToString(given) ?? "";
        }
    }
}
