using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;

using PIAF.Base;

namespace PIAF.Adapter
{
    /// <summary>
    /// Represents an AF connection.
    /// </summary>
    public class Connection : IConnection, IDisposable, ILogger
    {
        /// <summary>
        /// The connection configuration.
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// The connection logger.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// The AF PISystems object.
        /// </summary>
        private readonly PISystems myPISystems;

        /// <summary>
        /// The AF Server.
        /// </summary>
        private readonly PISystem myAFServer;

        /// <summary>
        /// The AF Database.
        /// </summary>
        private readonly AFDatabase myAFDatabase;

        /// <summary>
        /// The PI Server.
        /// </summary>
        private readonly PIServer myPIServer;

        /// <summary>
        /// Gets the configuration object.
        /// </summary>
        public Configuration Configuration => configuration;

        /// <summary>
        /// The connection nodes.
        /// </summary>
        private readonly List<INode> nodes = new List<INode>();

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="configurationName">The configuration name.</param>
        public Connection(string configurationName)
        {
            // The configuration is loaded before the try block because the catch logs through the
            // logger, so a failure here propagates without being logged.
            this.configuration = Configuration.LoadOrCreate(configurationName);
            this.logger = CreateLogger(configuration);

            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                logger.LogMessage(
                    "Connection.Connection",
                    string.Format("Configuration loaded\n{0}", configuration),
                    LogLevel.Information, LogOptions.Force);

                // IndependentCache gives this connection its own PISystems instance instead of the
                // shared one, so server objects and their connection state are not shared with
                // other users of the SDK in the same process.
                myPISystems = configuration.PISystemsCacheControl == PISystemsCacheControl.IndependentCache
                    ? new PISystems(true)
                    : new PISystems();

                if (myPISystems == null)
                {
                    throw new ArgumentException("Problem getting PISystems");
                }

                // The application identity is set before any server is looked up or connected, so
                // it applies to the connections made below.
                myPISystems.SetApplicationIdentity("00000000-0000-0000-0000-000000000000");

                // An empty AFServerName leaves myAFServer and myAFDatabase null; element, event
                // frame and filter nodes are then skipped, and CurrentTime falls back to the local
                // clock.
                if (string.IsNullOrEmpty(configuration.AFServerName))
                {
                    logger.LogMessage(
                        "Connection.Connection",
                        "Ignoring AF Server due to AFServerName setting being empty",
                        LogLevel.Information);
                }
                else
                {
                    // The indexer returns null for an unknown name, which is turned into an
                    // exception that aborts construction.
                    myAFServer = myPISystems[configuration.AFServerName];
                    if (myAFServer == null)
                    {
                        throw new ArgumentException("Problem getting AF Server " + configuration.AFServerName);
                    }

                    // The same UserName and Password are used for both the AF Server and the PI
                    // Server; an empty UserName means the process account is used for both.
                    if (string.IsNullOrEmpty(configuration.UserName))
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            "Connecting to AF Server using default credentials (current process user account)",
                            LogLevel.Debug);
                        myAFServer.Connect();
                    }
                    else
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            "Connecting to AF Server using network credentials, user account " + configuration.UserName,
                            LogLevel.Debug);
                        myAFServer.Connect(new NetworkCredential(
                            configuration.UserName, configuration.Password));
                    }
                    logger.LogMessage(
                        "Connection.Connection",
                        "Connected to AF Server",
                        LogLevel.Debug);

                    // A blank database name selects the server's default database; construction
                    // still fails if the server has none.
                    if (string.IsNullOrEmpty(configuration.AFDatabaseName))
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            "Blank AF Database Name, using default database",
                            LogLevel.Information);

                        myAFDatabase = myAFServer.Databases.DefaultDatabase;
                        if (myAFDatabase == null)
                        {
                            throw new ArgumentException("Problem getting default AF Database");
                        }
                    }
                    else
                    {
                        myAFDatabase = myAFServer.Databases[configuration.AFDatabaseName];
                        if (myAFDatabase == null)
                        {
                            throw new ArgumentException("Problem getting AF Database " + configuration.AFDatabaseName);
                        }
                    }
                }

                // An empty PIServerName leaves myPIServer null, so no points node is added and
                // Dispose skips the PI disconnect.
                if (string.IsNullOrEmpty(configuration.PIServerName))
                {
                    logger.LogMessage(
                        "Connection.Connection",
                        "Ignoring PI Server due to PIServerName setting being empty",
                        LogLevel.Information);
                }
                else
                {
                    var piServers = new PIServers();
                    if (piServers == null)
                    {
                        throw new ArgumentException("Problem getting PI Servers");
                    }

                    myPIServer = piServers[configuration.PIServerName];
                    if (myPIServer == null)
                    {
                        throw new ArgumentException("Problem getting PI Server " + configuration.PIServerName);
                    }

                    if (string.IsNullOrEmpty(configuration.UserName))
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            "Connecting to PI Server using default credentials (current process user account)",
                            LogLevel.Debug);
                        // The false argument is passed to Connect when default credentials are
                        // used.
                        myPIServer.Connect(false);
                    }
                    else
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            "Connecting to PI Server using network credentials, user account " + configuration.UserName,
                            LogLevel.Debug);
                        // Explicit credentials are sent with Windows authentication, so UserName
                        // must be a Windows account, not a PI identity.
                        myPIServer.Connect(
                            new NetworkCredential(configuration.UserName, configuration.Password),
                            PIAuthenticationMode.WindowsAuthentication);
                    }
                    logger.LogMessage(
                        "Connection.Connection",
                        "Connected to PI Server",
                        LogLevel.Debug);
                }

                // Add nodes

                if (myPIServer != null)
                {
                    // Nodes are added in a fixed order: points, elements, event frames, then event
                    // frame filters; consumers see Nodes in this order.
                    AddNode(new PointsNode(logger, this, myPIServer));
                }

                AddElementNodes();

                if (myAFDatabase != null)
                {
                    AddNode(new EventFramesNode(logger, this, myAFDatabase, configuration.MaxQueryEventFrames));
                }

                AddEventFrameFilterNodes();

                sw.Stop();

                logger.LogMessage(
                    "Connection.Connection",
                    string.Format("Initialization complete, elapsed time {0} ms", sw.ElapsedMilliseconds),
                    LogLevel.Information);
            }
            catch (Exception ex)
            {
                // Any failure is logged at Critical, with Force so that no level filter hides it,
                // then rethrown, so no half-built Connection is returned; a server connected before
                // the failure is not disconnected here.
                logger.LogMessage(
                    "Connection.Connection",
                    "Error: " + ex.Message,
                    LogLevel.Critical, LogOptions.Force);
                throw;
            }
        }

        #region IDisposable Implementation

        private bool isDisposed = false;

        /// <summary>
        /// Dispose method.
        /// </summary>
        /// <param name="disposing">Dispose only if this flag is true.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The isDisposed guard makes repeated Dispose calls a no-op, so servers are
            // disconnected at most once.
            if (!isDisposed)
            {
                // Disconnecting only when disposing is true keeps finalizer-time calls from
                // touching SDK objects that may already be finalized.
                if (disposing)
                {
                    Stopwatch sw = Stopwatch.StartNew();

                    logger.LogMessage(
                        "Connection.Dispose",
                        "Closing connection",
                        LogLevel.Debug);

                    // The PI Server is disconnected before the AF Server, the reverse of the
                    // connect order.
                    if (myPIServer != null)
                    {
                        myPIServer.Disconnect();
                    }

                    if (myAFServer != null)
                    {
                        myAFServer.Disconnect();
                    }

                    sw.Stop();

                    logger.LogMessage(
                        "Connection.Dispose",
                        string.Format("Connection closed, elapsed time {0} ms", sw.ElapsedMilliseconds),
                        LogLevel.Information);
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region IConnection Implementation

        /// <summary>
        /// Gets the current simulation time.
        /// </summary>
        public DateTime CurrentTime => myAFServer != null && myAFServer.ConnectionInfo.IsConnected ? myAFServer.ServerTime.UtcTime : DateTime.UtcNow;

        /// <summary>
        /// Gets the connection nodes.
        /// </summary>
        public IEnumerable<INode> Nodes => nodes;

        /// <summary>
        /// Reads the tags current data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        public void ReadCurrentData(ITag[] tags, object[] data)
        {
            try
            {
                // Tags are grouped by their TagIO so each backend gets one batched call; each
                // entry keeps the tag's index into the data arrays so results land in the caller's
                // slots.
                var dict = GetTagIOs(tags);

                // If one TagIO group throws, the remaining groups are not read, and slots already
                // written by earlier groups keep their values.
                foreach (var kv in dict)
                {
                    kv.Key.ReadCurrentData(kv.Value, data, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.ReadCurrentData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads the tags historical data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="begin">The first timestamp.</param>
        /// <param name="interval">The interval between timestamps.</param>
        public void ReadHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval)
        {
            try
            {
                // Each row of data is one timestamp; row i is for begin + i * interval.
                var dict = GetTagIOs(tags);

                foreach (var kv in dict)
                {
                    kv.Key.ReadHistoricalData(kv.Value, data, begin, interval, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.ReadHistoricalData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads the tags batch data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        public void ReadBatchData(ITag[] tags, object[] data, string batchId, DateTime hint)
        {
            try
            {
                var dict = GetTagIOs(tags);

                foreach (var kv in dict)
                {
                    kv.Key.ReadBatchData(kv.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.ReadBatchData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads the tags discrete data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        public void ReadDiscreteData(ITag[] tags, object[][] data, string batchId, DateTime hint)
        {
            try
            {
                var dict = GetTagIOs(tags);

                foreach (var kv in dict)
                {
                    kv.Key.ReadDiscreteData(kv.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.ReadDiscreteData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the tags historical data.
        /// </summary>
        /// <param name="tags">The tags to write.</param>
        /// <param name="data">The location where the tag values are stored.</param>
        /// <param name="begin">The first timestamp.</param>
        /// <param name="interval">The interval between timestamps.</param>
        public void WriteHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval)
        {
            try
            {
                var dict = GetTagIOs(tags);

                foreach (var kv in dict)
                {
                    kv.Key.WriteHistoricalData(kv.Value, data, begin, interval, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.WriteHistoricalData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the tags batch data.
        /// </summary>
        /// <param name="tags">The tags to write.</param>
        /// <param name="data">The locations where the tag values are stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        public void WriteBatchData(ITag[] tags, object[] data, string batchId, DateTime hint)
        {
            try
            {
                var dict = GetTagIOs(tags);

                foreach (var kv in dict)
                {
                    kv.Key.WriteBatchData(kv.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(
                    "Connection.WriteBatchData",
                    "Error: " + ex.Message,
                    LogLevel.Error);
                throw;
            }
        }

        #endregion

        #region ILogger Implementation

        /// <summary>
        /// Gets a value indicating whether a message should be logged, according to its
        /// <paramref name="logLevel"/> and <paramref name="logOptions"/>.
        /// </summary>
        /// <param name="logLevel">The log level to test.</param>
        /// <param name="logOptions">The options for testing.</param>
        /// <returns>True if the message should be logged; otherwise, false.</returns>
        public bool ShouldLog(LogLevel logLevel, LogOptions logOptions)
        {
            return logger.ShouldLog(logLevel, logOptions);
        }

        /// <summary>
        /// Tests whether a message should be logged based on the specified level.
        /// </summary>
        /// <param name="logLevel">The log level to test.</param>
        /// <returns>True if the message should be logged, false otherwise.</returns>
        public bool ShouldLog(LogLevel logLevel)
        {
            return logger.ShouldLog(logLevel);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="logLevel">The log level of the message.</param>
        /// <param name="logOptions">The message options.</param>
        public void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions)
        {
            logger.LogMessage(context, message, logLevel, logOptions);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="logLevel">The log level of the message.</param>
        public void LogMessage(string context, string message, LogLevel logLevel)
        {
            logger.LogMessage(context, message, logLevel);
        }

        #endregion

        /// <summary>
        /// Groups the tags based on their Tag IO instance.
        /// </summary>
        /// <param name="tags">The tags to group.</param>
        /// <returns>The grouped tags.</returns>
        private static IDictionary<ITagIO, IList<KeyValuePair<ITag, int>>> GetTagIOs(ITag[] tags)
        {
            Dictionary<ITagIO, IList<KeyValuePair<ITag, int>>> res =
                new Dictionary<ITagIO, IList<KeyValuePair<ITag, int>>>();
            // Order within each list follows the input array, and a tag listed twice appears twice
            // with both indexes.
            for (int i = 0; i < tags.Length; ++i)
            {
                var tag = tags[i];
                var tagIO = tag.TagIO;
                if (tagIO != null)
                {
                    IList<KeyValuePair<ITag, int>> list;
                    if (!res.TryGetValue(tagIO, out list))
                    {
                        list = new List<KeyValuePair<ITag, int>>();
                        res.Add(tagIO, list);
                    }
                    list.Add(new KeyValuePair<ITag, int>(tag, i));
                }
            }
            return res;
        }

        /// <summary>
        /// Adds a node.
        /// </summary>
        /// <param name="node">The node.</param>
        protected void AddNode(INode node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// Create a logger based on the configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The logger instance.</returns>
        private static ILogger CreateLogger(Configuration configuration)
        {
            // Setting the environment variable to "console" in any letter case selects the console
            // logger; any other value or none selects the file logger.
            var loggerTarget = Environment.GetEnvironmentVariable("UM3_SIMAPI_LOGGER_TARGET");
            if ("console".Equals(loggerTarget, StringComparison.OrdinalIgnoreCase))
            {
                return new ConsoleLogger(configuration);
            }
            else
            {
                return new FileLogger(configuration);
            }
        }

        /// <summary>
        /// Adds the AF Element nodes based on the configured Category query.
        /// </summary>
        private void AddElementNodes()
        {
            if (myAFDatabase != null)
            {
                HashSet<AFElement> taggedElements = new HashSet<AFElement>();

                // ElementCategory is either empty (no elements), "*" (all elements by name
                // search), or a semicolon-separated list of category names.
                string categoryName = configuration.ElementCategory;
                AFElement startElement = null;

                if (string.IsNullOrEmpty(categoryName))
                {
                    logger.LogMessage(
                        "Connection.Connection",
                        "Ignoring elements due to ElementCategory setting being empty",
                        LogLevel.Information);
                }
                else if (categoryName == "*")
                {
                    string nameFilter = String.Empty;
                    logger.LogMessage(
                        "Connection.Connection",
                        "Searching for elements with " + categoryName + " category",
                        LogLevel.Debug);
                    // Searches the whole hierarchy from the database root, sorted by name
                    // descending, returning at most MaxQueryElements results from offset 0;
                    // totalCount holds the number of matches.
                    var elements = AFElement.FindElements(
                        myAFDatabase,
                        startElement,
                        nameFilter,
                        AFSearchField.Name,
                        true,
                        AFSortField.Name,
                        AFSortOrder.Descending,
                        0,
                        configuration.MaxQueryElements,
                        out int totalCount);
                    logger.LogMessage(
                        "Connection.Connection",
                        string.Format("Found {0} elements with {1} category", elements.Count, categoryName),
                        LogLevel.Information);
                    // Hitting exactly the limit is taken as a sign of truncation, so the warning
                    // also fires when the match count equals the limit.
                    if (elements.Count == configuration.MaxQueryElements)
                    {
                        logger.LogMessage(
                            "Connection.Connection",
                            string.Format("The query returned the currently configured maximum elements per query ({0}), but there are {1} elements. Some may be missing. Consider changing the setting.",
                                configuration.MaxQueryElements, totalCount),
                            LogLevel.Warning);
                    }
                    // The set drops elements found more than once, for example one element
                    // matching two listed categories.
                    taggedElements.UnionWith(elements);
                }
                else
                {
                    // Names are not trimmed, so "A; B" looks up " B"; an empty item from a
                    // trailing ';' is looked up like any other name.
                    string[] categoryNames = categoryName.Split(';');
                    foreach (var categoryNameItem in categoryNames)
                    {
                        var category = myAFDatabase.ElementCategories[categoryNameItem];
                        // An unknown category only logs a warning, so one bad name in the list
                        // does not stop the others.
                        if (category == null)
                        {
                            logger.LogMessage(
                                "Connection.Connection",
                                "Problem getting AF Category " + categoryNameItem + ", it may not exist",
                                LogLevel.Warning);
                        }
                        else
                        {
                            logger.LogMessage(
                                "Connection.Connection",
                                "Searching for elements with " + categoryNameItem + " category",
                                LogLevel.Debug);
                            var elements = AFElement.FindElementsByCategory(
                                myAFDatabase,
                                startElement,
                                category,
                                true,
                                AFSortField.Name,
                                AFSortOrder.Descending,
                                0,
                                configuration.MaxQueryElements,
                                out int totalCount);
                            logger.LogMessage(
                                "Connection.Connection",
                                string.Format("Found {0} elements with {1} category", elements.Count, categoryNameItem),
                                LogLevel.Information);
                            if (elements.Count == configuration.MaxQueryElements)
                            {
                                logger.LogMessage(
                                    "Connection.Connection",
                                    string.Format("The query returned the currently configured maximum elements per query ({0}), but there are {1} elements. Some may be missing. Consider changing the setting.",
                                        configuration.MaxQueryElements, totalCount),
                                    LogLevel.Warning);
                            }
                            taggedElements.UnionWith(elements);
                        }
                    }
                }

                // The "Elements" node is added only when at least one element matched, so it is
                // never shown empty.
                if (taggedElements.Count > 0)
                {
                    Dictionary<AFElement, Node> addedNodes = new Dictionary<AFElement, Node>();
                    // addedNodes is shared across all tagged elements so common ancestors become
                    // one node, not one per descendant.
                    Node elementsNode = new Node(this, "Elements");
                    AddNode(elementsNode);

                    foreach (var element in taggedElements)
                    {
                        RecursiveAddElementNodes(elementsNode, element, addedNodes, taggedElements);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively adds the AF Element nodes.
        /// </summary>
        /// <param name="elementsNode">The parent node.</param>
        /// <param name="element">The current element.</param>
        /// <param name="addedNodes">Collections of the added nodes.</param>
        /// <param name="taggedElements">Collection of elements that have a matching category.</param>
        /// <returns>The current node.</returns>
        private Node RecursiveAddElementNodes(
            Node elementsNode,
            AFElement element,
            Dictionary<AFElement, Node> addedNodes,
            HashSet<AFElement> taggedElements)
        {
            // A null element means the walk passed the top-level element, so the children attach
            // directly to the "Elements" node.
            if (element == null)
            {
                return elementsNode;
            }

            // Returning the existing node stops the upward walk at the first ancestor already
            // built and keeps each element to a single node.
            if (addedNodes.TryGetValue(element, out Node node))
            {
                // If the element node is already added, just returns it.
                return node;
            }

            // this will walk back up the elements to the root elements until either
            // a node is found in the addedNodes dictionary or the root element node (elementsNode)
            // is reached, then it does a bunch of "AddNode" on the way up and comes back down
            // the elements to where we started. bit weird but seems to work because
            // at the end, the resulting parent node is put into currentElementNode
            Node parentNode = RecursiveAddElementNodes(elementsNode, element.Parent, addedNodes, taggedElements);

            // Only elements that matched a category become ElementNode; ancestors added only to
            // complete the path are plain named nodes. For A/B/C with only C tagged, A and B are
            // plain nodes and C is an ElementNode.
            Node currentElementNode = taggedElements.Contains(element)
                ? new ElementNode(logger, this, element, configuration.PIPointAttributeControl, configuration.MaxQueryElements)
                : new Node(this, element.Name);

            // The element is registered only after its parent chain exists, so the tree is built
            // from the top down.
            addedNodes.Add(element, currentElementNode);

            parentNode.AddNode(currentElementNode);
            return currentElementNode;
        }

        /// <summary>
        /// Adds the AF Event Frame filter nodes based on the configured Event Frame filters.
        /// </summary>
        private void AddEventFrameFilterNodes()
        {
            if (myAFDatabase != null)
            {
                // The filter group node is added only when at least one filter is configured;
                // attribute filters are listed before category filters.
                if (configuration.EventFrameFilterByCategories.Count > 0 ||
                    configuration.EventFrameFilterByAttributes.Count > 0)
                {
                    Node eventFramesFilters = new Node(this, "Event Frame Filters");
                    AddNode(eventFramesFilters);

                    foreach (var eventFrameFilter in configuration.EventFrameFilterByAttributes)
                    {
                        eventFramesFilters.AddNode(new EventFrameFilterByAttributeNode(
                            logger, this, myAFDatabase, eventFrameFilter, configuration.MaxQueryEventFrames));
                    }

                    foreach (var eventFrameFilter in configuration.EventFrameFilterByCategories)
                    {
                        eventFramesFilters.AddNode(new EventFrameFilterByCategoryNode(
                            logger, this, myAFDatabase, eventFrameFilter, configuration.MaxQueryEventFrames));
                    }
                }
            }
        }
    }
}
