/*
 * Exposes one AF element as a batch node. The constructor walks the element's attribute tree and
 * adds a tag for each visible attribute, after the batch id and duration tags that the
 * EventFrameNode base constructor has already added. Both batch queries search event frames that
 * reference this element through GetEventFrames. GetEventFrames orders results by ascending end
 * time and returns at most MaxQueryEventFrames of them.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class ElementNode: EventFrameNode
    {
        private readonly ILogger logger;
        private readonly AFElement element;

        public ElementNode(ILogger logger, Connection connection, AFElement element, PIPointAttributeControl attributeControl, int maxQueryItems)
            : base(connection, element.Name, maxQueryItems)
        {
            this.logger = logger;            
            this.element = element;
            logger.LogMessage("ElementNode.ElementNode", $"Adding {element.Name} element", LogLevel.Debug);
            // The returned count includes nested child attributes, so it can be larger than
            // element.Attributes.Count.
            var count = EnumerateAttributes(element.Attributes, attributeControl);
            logger.LogMessage("ElementNode.ElementNode", $"Added {element.Name} element with {count} child attributes", LogLevel.Debug);
        }

        public override IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end)
        {
            // "*" matches every event frame name, so every frame on this element that overlaps
            // begin to end is returned.
            return EventFramesToBatchInfos(GetEventFrames("*", begin, end));
        }

        public override BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            // Searches from the hint to an open end, using the batch id as the name filter.
            // Results are sorted by ascending end time, so the match that ends earliest becomes
            // the batch, or BatchInfo.Empty if nothing matches.
            return EventFramesToBatchInfo(GetEventFrames(batchId, hint, DateTime.MaxValue));
        }

        /// <summary>
        /// Recursive: returns how many tags were added for these attributes and all their
        /// descendants. A null or empty collection returns 0, which is what ends the recursion.
        /// </summary>
        private int EnumerateAttributes(AFAttributes attributes, PIPointAttributeControl attributeControl)
        {
            int count = 0;
            if (attributes != null && attributes.Count != 0)
            {
                foreach (AFAttribute attribute in attributes)
                {
                    try
                    {
                        // A hidden attribute is skipped together with its whole subtree of child
                        // attributes.
                        if (!attribute.IsHidden)
                        {
                            PIPoint point = attribute.PIPoint;
                            // Under ReadUsingPIPoint, an attribute backed by a PI point is read
                            // through that point. Attributes without a point, and every attribute
                            // under any other setting, get an ElementAttributeTag instead.
                            if (point != null && attributeControl == PIPointAttributeControl.ReadUsingPIPoint)
                            {
                                AddTag(new ElementAttributePIPointTag(point, attribute));
                                count++;
                            }
                            else
                            {
                                AddTag(new ElementAttributeTag(attribute));
                                count++;
                            }

                            // A parent attribute can also have child attributes
                            count += EnumerateAttributes(attribute.Attributes, attributeControl);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one attribute is logged and the loop moves on to the next
                        // sibling, so a single bad attribute does not stop the element from
                        // loading.
                        logger.LogMessage("ElementNode.EnumerateAttributes", $"Attribute { attribute.GetPath() } error: { e.Message }", LogLevel.Error);
                    }
                }
            }

            return count;
        }

        private AFNamedCollectionList<AFEventFrame> GetEventFrames(string nameFilter, DateTime startTime, DateTime endTime)
        {
            try
            {
                // DateTime.MaxValue marks an open-ended search; the configured placeholder object
                // is passed instead of an AFTime.
                object searchEndTime = endTime == DateTime.MaxValue ? (object)Configuration.EventFrameSearchFutureEndTimePlaceholder : new AFTime(endTime);
                var eventFrames = element.GetEventFrames(AFSearchMode.Overlapped, new AFTime(startTime), searchEndTime, nameFilter, null, null, AFSortField.EndTime, AFSortOrder.Ascending, 0, MaxQueryEventFrames);
                // A result that exactly reaches the cap is treated as possibly truncated; any
                // further frames are not fetched, only warned about.
                if (eventFrames.Count == MaxQueryEventFrames)
                {
                    logger.LogMessage("ElementNode.GetEventFrames", $"The query returned the currently configured maximum event frames per query ({MaxQueryEventFrames}). Some event frames may be missing. Consider changing the setting.", LogLevel.Warning);
                }
                return eventFrames;
            }
            catch (Exception e)
            {
                logger.LogMessage("ElementNode.GetEventFrames", $"Error: {e.Message}", LogLevel.Error);
                // Rethrown after logging, so callers see the failure instead of an empty batch
                // list.
                throw;
            }
        }
    }
}
