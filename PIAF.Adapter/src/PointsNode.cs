/*
 * Builds the node named "Points" by running a PI point search with the "*" name pattern on the
 * given server when it is constructed. Each point found is added as a PIPointTag, and the count is
 * logged.
 */
using OSIsoft.AF.PI;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class PointsNode : Node
    {
        private readonly ILogger logger;
        private readonly PIServer server;

        public PointsNode(ILogger logger, Connection connection, PIServer server) : base(connection, "Points")
        {
            this.logger = logger;
            this.server = server;

            logger.LogMessage(nameof(PointsNode) + "." + nameof(PointsNode), "Searching for PIPoints", LogLevel.Debug);
            var count = 0;
            // The search runs inside the constructor, so construction doesn't return until every
            // match has been enumerated and added.
            foreach (var point in PIPoint.FindPIPoints(server, "*", null, null))
            {
                AddTag(new PIPointTag(point));
                count++;
            }
            logger.LogMessage(nameof(PointsNode) + "." + nameof(PointsNode), $"Found {count} points", LogLevel.Information);
        }
    }
}
