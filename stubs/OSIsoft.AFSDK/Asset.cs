// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): elements, templates,
// attributes and values of OSIsoft.AF.Asset.
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.Asset
{
    public class AFElementTemplate : AFObject
    {
        internal List<AFAttributeTemplate> AttributeTemplates { get; } = new List<AFAttributeTemplate>();
    }

    public class AFAttributeTemplate : AFObject
    {
        internal AFElementTemplate ElementTemplate { get; set; }

        internal AFAttributeTemplate Parent { get; set; }

        internal List<AFAttributeTemplate> AttributeTemplates { get; } = new List<AFAttributeTemplate>();

        /// <summary>The path is the attribute names from the template down, joined by '|'; null when absent.</summary>
        public static AFAttributeTemplate FindAttributeTemplate(string path, AFElementTemplate elementTemplate)
        {
            var templates = elementTemplate.AttributeTemplates;
            AFAttributeTemplate found = null;
            foreach (var name in path.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = templates.FirstOrDefault(template => string.Equals(template.Name, name, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return null;
                templates = found.AttributeTemplates;
            }
            return found;
        }
    }

    public class AFElement : AFObject
    {
        internal AFDatabase Database { get; set; }

        public AFElement Parent { get; internal set; }

        public AFAttributes Attributes { get; } = new AFAttributes();

        internal List<AFElement> Elements { get; } = new List<AFElement>();

        internal List<AFCategory> Categories { get; } = new List<AFCategory>();

        internal string GetPath() => (Parent == null ? Database.GetPath() : Parent.GetPath()) + "\\" + Name;

        internal IEnumerable<AFElement> SelfAndDescendants() => new[] { this }.Concat(Elements.SelectMany(element => element.SelfAndDescendants()));

        /// <summary>Elements whose name fits the filter (empty for all), below searchRoot or the whole database.</summary>
        public static AFNamedCollectionList<AFElement> FindElements(AFDatabase database, AFElement searchRoot, string query,
            AFSearchField searchField, bool searchFullHierarchy, AFSortField sortField, AFSortOrder sortOrder,
            int startIndex, int maxCount, out int totalCount)
        {
            return Find(database, searchRoot, searchFullHierarchy, element => StubData.IsMatch(element.Name, query),
                sortOrder, startIndex, maxCount, out totalCount);
        }

        public static AFNamedCollectionList<AFElement> FindElementsByCategory(AFDatabase database, AFElement searchRoot,
            AFCategory category, bool searchFullHierarchy, AFSortField sortField, AFSortOrder sortOrder,
            int startIndex, int maxCount, out int totalCount)
        {
            return Find(database, searchRoot, searchFullHierarchy, element => element.Categories.Contains(category),
                sortOrder, startIndex, maxCount, out totalCount);
        }

        /// <summary>The element search: sorted by name, one page of the matches, totalCount counting all.</summary>
        private static AFNamedCollectionList<AFElement> Find(AFDatabase database, AFElement searchRoot, bool searchFullHierarchy,
            Func<AFElement, bool> isMatch, AFSortOrder sortOrder, int startIndex, int maxCount, out int totalCount)
        {
            var roots = searchRoot == null ? database.Elements : searchRoot.Elements;
            var candidates = searchFullHierarchy ? roots.SelectMany(element => element.SelfAndDescendants()) : roots;
            var matches = StubData.Sort(candidates.Where(isMatch), element => element.Name, sortOrder).ToList();
            totalCount = matches.Count;
            return new AFNamedCollectionList<AFElement>(matches.Skip(startIndex).Take(maxCount));
        }

        /// <summary>The event frames that reference this element.</summary>
        public AFNamedCollectionList<AFEventFrame> GetEventFrames(AFSearchMode searchMode, AFTime startTime, object endTime,
            string nameFilter, AFCategory category, AFElementTemplate template, AFSortField sortField, AFSortOrder sortOrder,
            int startIndex, int maxCount)
        {
            return AFEventFrame.Search(Database.EventFrames.Where(frame => frame.ReferencedElements.Contains(this)),
                startTime, endTime, nameFilter, sortField, sortOrder, startIndex, maxCount);
        }
    }

    public class AFAttributes : AFNamedCollection<AFAttribute>
    {
    }

    public class AFAttribute : AFObject
    {
        /// <summary>The element that holds the attribute; null on an event frame.</summary>
        public AFElement Element { get; internal set; }

        internal AFAttribute ParentAttribute { get; set; }

        public AFAttributes Attributes { get; } = new AFAttributes();

        public bool IsHidden { get; internal set; }

        /// <summary>A reference such as \\PISRV01\TT23, or null.</summary>
        internal string PIPointReference { get; set; }

        internal object Value { get; set; }

        /// <summary>The referenced PI point, null with no reference; a point that does not exist throws.</summary>
        public PIPoint PIPoint => PIPointReference == null ? null : StubData.Current.FindPIPoint(PIPointReference);

        public string GetPath() => (ParentAttribute == null ? Element?.GetPath() : ParentAttribute.GetPath()) + "|" + Name;

        /// <summary>The path with the path of relativeTo taken off its front, for example "|Volume|Unit".</summary>
        public string GetPath(AFElement relativeTo)
        {
            var path = GetPath();
            var prefix = relativeTo.GetPath();
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(prefix.Length) : path;
        }

        /// <summary>A PI attribute gives its point's value at the time, another its own value.</summary>
        internal AFValue GetValue(AFTime? time)
        {
            var point = PIPoint;
            if (point != null)
                return time.HasValue ? point.InterpolatedValue(time.Value) : point.CurrentValue();
            return new AFValue(Value, time ?? new AFTime(DateTime.UtcNow));
        }
    }

    public class AFAttributeList : List<AFAttribute>
    {
        public AFValues GetValue() => new AFValues(this.Select(attribute => attribute.GetValue(null)));

        public AFValues GetValue(AFTime time) => new AFValues(this.Select(attribute => attribute.GetValue(time)));
    }

    public class AFValue
    {
        public AFValue(object value, AFTime timestamp)
        {
            Value = value;
            Timestamp = timestamp;
        }

        /// <summary>A value with no good quality, as there is before a point's first value.</summary>
        internal static AFValue Bad(AFTime timestamp) => new AFValue(null, timestamp) { IsGood = false };

        public object Value { get; }

        public AFTime Timestamp { get; }

        public bool IsGood { get; private set; } = true;

        public TypeCode ValueTypeCode => Value == null ? TypeCode.Empty : Type.GetTypeCode(Value.GetType());

        public float ValueAsSingle() => Convert.ToSingle(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class AFValues : List<AFValue>
    {
        public AFValues() { }

        internal AFValues(IEnumerable<AFValue> values) : base(values) { }
    }

    public class AFEnumerationValue : AFObject
    {
        internal AFEnumerationValue(string name)
        {
            Name = name;
        }
    }

    /// <summary>The states of a digital point.</summary>
    public class AFEnumerationSet : AFNamedCollection<AFEnumerationValue>
    {
    }
}
