/*
 * Batch node whose batches are event frames matched by name, referenced element, category and
 * template. The constructor resolves the optional category and template from the database once;
 * "*" or empty settings become null, which means that criterion is not applied. Batch queries go
 * through GetEventFrames, which searches the database, sorts results by end time and caps them at
 * MaxQueryEventFrames. Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class EventFrameFilterByCategoryNode : EventFrameNode
    {
        private readonly ILogger logger;
        private readonly AFDatabase database;
        private readonly EventFrameFilterByCategory nodeConfiguration;
        /// <summary>
        /// Null when the element filter setting is "*" or empty.
        /// </summary>
        private readonly string referencedElementNameFilter;
        /// <summary>
        /// Null means the search has no category restriction.
        /// </summary>
        private readonly AFCategory eventFrameCategory;
        /// <summary>
        /// Null means the search has no template restriction.
        /// </summary>
        private readonly AFElementTemplate eventFrameTemplate;

        public EventFrameFilterByCategoryNode(ILogger logger, Connection connection, AFDatabase database, EventFrameFilterByCategory nodeConfig, int maxQueryItems)
            : base(connection, nodeConfig.NodeName, maxQueryItems)
        {
            this.logger = logger;
            this.database = database;
            nodeConfiguration = nodeConfig;

            try
            {
                string elementFilter = GetInterpretedString(nodeConfiguration.ReferenceElementFilter);
                referencedElementNameFilter = !string.IsNullOrEmpty(elementFilter) ? elementFilter : null;
                string categoryFilter = GetInterpretedString(nodeConfiguration.EventFrameCategoryName);
                // The name is looked up among the database's element categories, and the result is
                // passed straight into the search.
                eventFrameCategory = !string.IsNullOrEmpty(categoryFilter) ? database.ElementCategories[categoryFilter] : null;
                string templateFilter = GetInterpretedString(nodeConfiguration.EventFrameTemplateName);
                eventFrameTemplate = !string.IsNullOrEmpty(templateFilter) ? database.ElementTemplates[templateFilter] : null;
                logger.LogMessage("EventFrameFilterByCategoryNode.EventFrameFilterByCategoryNode", $"Created {nodeConfiguration.NodeName} node", LogLevel.Debug);
            }
            catch (Exception e)
            {
                logger.LogMessage("EventFrameFilterByCategoryNode.EventFrameFilterByCategoryNode", $"Node: { nodeConfiguration.NodeName }, Error: { e.Message }", LogLevel.Error);
                // Rethrown so that a node whose configuration cannot be resolved is not created.
                throw;
            }
        }

        public override IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end)
        {
            // The configured name filter applies here; GetBatchInfo filters by the batch id
            // instead.
            return EventFramesToBatchInfos(GetEventFrames(nodeConfiguration.NameFilter, begin, end));
        }

        public override BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            // Open-ended search from the hint. The earliest-ending frame named batchId becomes the
            // batch, or BatchInfo.Empty when none match.
            return EventFramesToBatchInfo(GetEventFrames(batchId, hint, DateTime.MaxValue));
        }

        private AFNamedCollectionList<AFEventFrame> GetEventFrames(string nameFilter, DateTime startTime, DateTime endTime)
        {
            try
            {
                // DateTime.MaxValue selects the configured placeholder in place of an AFTime.
                object searchEndTime = endTime == DateTime.MaxValue ? (object)Configuration.EventFrameSearchFutureEndTimePlaceholder : new AFTime(endTime);
                AFNamedCollectionList<AFEventFrame> eventFrames = AFEventFrame.FindEventFrames(database, null, AFSearchMode.Overlapped, new AFTime(startTime), searchEndTime, nameFilter, referencedElementNameFilter, eventFrameCategory, eventFrameTemplate, null, true, AFSortField.EndTime, AFSortOrder.Ascending, 0, MaxQueryEventFrames);
                // Hitting the cap exactly is reported as possible truncation; nothing further is
                // fetched.
                if (eventFrames.Count == MaxQueryEventFrames)
                {
                    logger.LogMessage("EventFrameFilterByCategoryNode.GetEventFrames", $"The query returned the currently configured maximum event frames per query ({MaxQueryEventFrames}). Some event frames may be missing. Consider changing the setting.", LogLevel.Warning);
                }
                return eventFrames;
            }
            catch (Exception e)
            {
                logger.LogMessage("EventFrameFilterByCategoryNode.GetEventFrames", $"Error: {e.Message}", LogLevel.Error);
                throw;
            }
        }
    }
}
