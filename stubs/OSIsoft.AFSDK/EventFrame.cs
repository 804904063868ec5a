// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): event frames and
// their searches, of OSIsoft.AF.EventFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.EventFrame
{
    /// <summary>A condition on an event frame's duration; the adapter never sets one.</summary>
    public class AFDurationQuery
    {
    }

    public class AFEventFrame : AFObject
    {
        public AFTime StartTime { get; internal set; }

        /// <summary>AFTime.MaxValue while the event frame is open.</summary>
        public AFTime EndTime { get; internal set; } = AFTime.MaxValue;

        internal AFElementTemplate Template { get; set; }

        internal List<AFCategory> Categories { get; } = new List<AFCategory>();

        internal List<AFElement> ReferencedElements { get; } = new List<AFElement>();

        internal AFAttributes Attributes { get; } = new AFAttributes();

        /// <summary>
        /// The event frames of the database that overlap [startTime, endTime] and fit the name and
        /// referenced element filters (wildcards * and ?; null or empty for any), the category and
        /// the template when given.
        /// </summary>
        public static AFNamedCollectionList<AFEventFrame> FindEventFrames(AFDatabase database, AFEventFrame searchRoot,
            AFSearchMode searchMode, AFTime startTime, object endTime, string nameFilter, string referencedElementNameFilter,
            AFCategory category, AFElementTemplate template, AFDurationQuery[] durationQuery, bool searchFullHierarchy,
            AFSortField sortField, AFSortOrder sortOrder, int startIndex, int maxCount)
        {
            var frames = database.EventFrames.Where(frame => frame.IsReferencing(referencedElementNameFilter) &&
                (category == null || frame.Categories.Contains(category)) &&
                (template == null || frame.Template == template));
            return Search(frames, startTime, endTime, nameFilter, sortField, sortOrder, startIndex, maxCount);
        }

        /// <summary>
        /// As FindEventFrames, in the database of the queried attribute templates, for event frames
        /// of their element template whose attributes meet every value query.
        /// </summary>
        public static AFNamedCollectionList<AFEventFrame> FindEventFramesByAttribute(AFEventFrame searchRoot,
            AFSearchMode searchMode, AFTime startTime, object endTime, string nameFilter, string referencedElementNameFilter,
            AFDurationQuery[] durationQuery, AFAttributeValueQuery[] valueQuery, bool searchFullHierarchy,
            AFSortField sortField, AFSortOrder sortOrder, int startIndex, int maxCount)
        {
            var frames = StubData.Current.AllDatabases.SelectMany(database => database.EventFrames).Where(frame =>
                frame.IsReferencing(referencedElementNameFilter) &&
                (valueQuery ?? new AFAttributeValueQuery[0]).All(query => frame.Meets(query)));
            return Search(frames, startTime, endTime, nameFilter, sortField, sortOrder, startIndex, maxCount);
        }

        internal static AFNamedCollectionList<AFEventFrame> Search(IEnumerable<AFEventFrame> frames, AFTime startTime,
            object endTime, string nameFilter, AFSortField sortField, AFSortOrder sortOrder, int startIndex, int maxCount)
        {
            var end = AFTime.Parse(endTime);
            var matches = frames.Where(frame => frame.StartTime.CompareTo(end) <= 0 && frame.EndTime.CompareTo(startTime) >= 0 &&
                StubData.IsMatch(frame.Name, nameFilter));
            var sorted = sortField == AFSortField.Name
                ? StubData.Sort(matches, frame => frame.Name, sortOrder)
                : StubData.Sort(matches, frame => frame.EndTime, sortOrder);
            return new AFNamedCollectionList<AFEventFrame>(sorted.Skip(startIndex).Take(maxCount));
        }

        private bool IsReferencing(string elementNameFilter)
        {
            return string.IsNullOrEmpty(elementNameFilter) ||
                ReferencedElements.Any(element => StubData.IsMatch(element.Name, elementNameFilter));
        }

        private bool Meets(AFAttributeValueQuery query)
        {
            var attributeTemplate = query.AttributeTemplate;
            var names = new List<string>();
            for (var template = attributeTemplate; template != null; template = template.Parent)
                names.Insert(0, template.Name);
            AFAttribute attribute = null;
            var attributes = Attributes;
            foreach (var name in names)
            {
                attribute = attributes[name];
                if (attribute == null)
                    return false;
                attributes = attribute.Attributes;
            }
            return Template == attributeTemplate.ElementTemplate && query.IsMatch(attribute.GetValue(EndTime == AFTime.MaxValue ? (AFTime?)null : EndTime).Value);
        }
    }
}
