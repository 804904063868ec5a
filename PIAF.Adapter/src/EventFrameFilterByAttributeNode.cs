/*
 * Batch node whose batches are event frames selected by attribute values. The constructor resolves
 * the configured template once and turns each configured comparison into an AFAttributeValueQuery;
 * every later search reuses that array together with the element filter. Any configuration error
 * is logged and rethrown, so the node is never created half-built. Both batch queries go through
 * GetEventFrames, which sorts results by end time and caps them at MaxQueryEventFrames.
 */
using System;
using System.Collections.Generic;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class EventFrameFilterByAttributeNode : EventFrameNode
    {
        private readonly ILogger logger;
        private readonly AFDatabase database;
        private readonly EventFrameFilterByAttribute nodeConfiguration;
        /// <summary>
        /// Null means no reference element filter; it comes from a "*" or empty setting.
        /// </summary>
        private readonly string referencedElementNameFilter;
        /// <summary>
        /// Null when no attributes are configured.
        /// </summary>
        private readonly AFAttributeValueQuery[] attributeQuery;

        public EventFrameFilterByAttributeNode(ILogger logger, Connection connection, AFDatabase database, EventFrameFilterByAttribute nodeConfig, int maxQueryEventFrames)
            : base(connection, nodeConfig.NodeName, maxQueryEventFrames)
        {
            this.logger = logger;
            this.database = database;
            nodeConfiguration = nodeConfig;

            try
            {
                string elementFilter = GetInterpretedString(nodeConfiguration.ReferenceElementFilter);
                // GetInterpretedString maps "*" and empty to "", which is turned into null here so
                // the search applies no element filter.
                referencedElementNameFilter = !string.IsNullOrEmpty(elementFilter) ? elementFilter : null;
                // This name is not passed through GetInterpretedString, so "*" is looked up
                // literally as a template name.
                AFElementTemplate eventFrameTemplate = database.ElementTemplates[nodeConfiguration.EventFrameTemplateName];
                if (eventFrameTemplate == null)
                {
                    throw new ArgumentException("Event frame template " + nodeConfiguration.EventFrameTemplateName + " does not exist");
                }
                
                List<AFAttributeValueQuery> queryList = new List<AFAttributeValueQuery>();
                foreach (EventFrameFilterByAttribute.Attribute nodeAttribute in nodeConfiguration.Attributes)
                {
                    // The path is resolved relative to the event frame template, so each
                    // comparison targets an attribute that template defines.
                    AFAttributeTemplate attributeTemplate = AFAttributeTemplate.FindAttributeTemplate(nodeAttribute.AttributePath, eventFrameTemplate);
                    if (attributeTemplate == null)
                    {
                        throw new ArgumentException("Attribute " + nodeAttribute.AttributePath + " does not exist");
                    }

                    if (nodeAttribute.Operator == AFSearchOperator.In)
                    {
                        // "Red;Green;Blue" becomes three values. Parts are not trimmed, so "Red;
                        // Green" keeps the leading space on the second value.
                        string[] range = nodeAttribute.CompareValue.Split(';');
                        queryList.Add(new AFAttributeValueQuery(attributeTemplate, nodeAttribute.Operator, range));
                    }
                    else
                    {
                        queryList.Add(new AFAttributeValueQuery(attributeTemplate, nodeAttribute.Operator, nodeAttribute.CompareValue));
                    }
                }
                // An empty list is stored as null rather than as an empty array.
                attributeQuery = queryList.Count > 0 ? queryList.ToArray() : null;

                logger.LogMessage("EventFrameFilterByAttributeNode.EventFrameFilterByAttributeNode", $"Created {nodeConfiguration.NodeName} node with {nodeConfiguration.Attributes.Count} attributes", LogLevel.Debug);
            }
            catch (Exception e)
            {
                logger.LogMessage("EventFrameFilterByAttributeNode.EventFrameFilterByAttributeNode", $"Node: { nodeConfiguration.NodeName }, Error: { e.Message }", LogLevel.Error);
                throw;
            }
        }

        public override IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end)
        {
            // Uses the configured name filter, whereas GetBatchInfo filters by the batch id.
            return EventFramesToBatchInfos(GetEventFrames(nodeConfiguration.NameFilter, begin, end));
        }

        public override BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            // Open-ended search from the hint for frames named batchId. The earliest-ending match
            // is returned, or BatchInfo.Empty when none match.
            return EventFramesToBatchInfo(GetEventFrames(batchId, hint, DateTime.MaxValue));
        }

        private AFNamedCollectionList<AFEventFrame> GetEventFrames(string nameFilter, DateTime startTime, DateTime endTime)
        {
            try
            {
                // DateTime.MaxValue means no upper bound; the configured placeholder is passed
                // instead of an AFTime.
                object searchEndTime = endTime == DateTime.MaxValue ? (object)Configuration.EventFrameSearchFutureEndTimePlaceholder : new AFTime(endTime);
                AFNamedCollectionList<AFEventFrame> eventFrames = AFEventFrame.FindEventFramesByAttribute(null, AFSearchMode.Overlapped, new AFTime(startTime), searchEndTime, nameFilter, referencedElementNameFilter, null, attributeQuery, true, AFSortField.EndTime, AFSortOrder.Ascending, 0, MaxQueryEventFrames);
                // Reaching the cap exactly is reported as possible truncation; extra frames are
                // not fetched.
                if (eventFrames.Count == MaxQueryEventFrames)
                {
                    logger.LogMessage("EventFrameFilterByAttributeNode.GetEventFrames", $"The query returned the currently configured maximum event frames per query ({MaxQueryEventFrames}). Some event frames may be missing. Consider changing the setting.", LogLevel.Warning);
                }
                return eventFrames;
            }
            catch (Exception e)
            {
                logger.LogMessage("EventFrameFilterByAttributeNode.GetEventFrames", $"Error: {e.Message}", LogLevel.Error);
                throw;
            }
        }
    }
}
