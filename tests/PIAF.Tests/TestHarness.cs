/*
 * Gives each test a private setup: an XML description of PI and AF servers in a temporary file
 * whose path goes into AFSDK_STUB_DATA, plus a configuration saved under a per-harness name in the
 * shared application-data folder. Open saves the configuration after the test's edit, then
 * constructs a Connection from the name alone, so the connection reads what Configure wrote. Node,
 * Tags and Table turn readable paths and sizes into the INode and ITag objects and data arrays
 * that the read and write calls take. Dispose also deletes a rotated log and clears the logger
 * target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PIAF.Adapter;
using PIAF.Base;
using Xunit;

// The tests share the process's environment variables and the configuration folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PIAF.Tests
{
    /// <summary>
    /// Writes stand-in server data and a configuration of its own, opens Connections on them as
    /// the host does, and removes its files afterwards.
    /// </summary>
    public sealed class TestHarness : IDisposable
    {
        /// <summary>
        /// Every test time is an offset from this UTC instant, which is when the first values in
        /// Data are recorded.
        /// </summary>
        public static readonly DateTime Day = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Servers the tests open: PI1 with float, digital, string and empty points; AF1 with
        /// database Db holding the U1 element, its attributes and two Batch event frames, E1 closed
        /// and E2 open; and Secure, which demands credentials.
        /// </summary>
        private const string Data = @"<Servers>
  <PIServer Name='PI1'>
    <PIPoint Name='Temp' PointType='Float64'><Value Time='2026-01-01T00:00:00Z'>10</Value><Value Time='2026-01-01T01:00:00Z'>20</Value></PIPoint>
    <PIPoint Name='State' PointType='Digital' StateSet='Off;On'><Value Time='2026-01-01T00:00:00Z'>Off</Value></PIPoint>
    <PIPoint Name='Text' PointType='String'><Value Time='2026-01-01T00:00:00Z'>a</Value></PIPoint>
    <PIPoint Name='Empty' PointType='Float32'/>
  </PIServer>
  <PISystem Name='AF1'>
    <AFDatabase Name='Db' Default='true'>
      <AFCategory Name='Unit'/>
      <AFCategory Name='Other'/>
      <AFElementTemplate Name='Batch'><AFAttributeTemplate Name='Product'/><AFAttributeTemplate Name='Size'/></AFElementTemplate>
      <AFElement Name='Plant'>
        <AFElement Name='U1' Categories='Unit'>
          <AFAttribute Name='T' PIPoint='\\PI1\Temp'/>
          <AFAttribute Name='V' Value='5'><AFAttribute Name='Unit' Value='m3'/></AFAttribute>
          <AFAttribute Name='H' IsHidden='true' Value='1'><AFAttribute Name='HChild' Value='2'/></AFAttribute>
          <AFAttribute Name='Lost' PIPoint='\\PI1\Missing'/>
        </AFElement>
        <AFElement Name='U2' Categories='Other'/>
      </AFElement>
      <AFEventFrame Name='E1' StartTime='2026-01-01T00:10:00Z' EndTime='2026-01-01T00:30:00Z' Template='Batch' Categories='Unit' ReferencedElement='Plant\U1'>
        <AFAttribute Name='Product' Value='A'/><AFAttribute Name='Size' Value='10'/>
      </AFEventFrame>
      <AFEventFrame Name='E2' StartTime='2026-01-01T00:40:00Z' Template='Batch' ReferencedElement='Plant\U1'>
        <AFAttribute Name='Product' Value='B'/><AFAttribute Name='Size' Value='9'/>
      </AFEventFrame>
    </AFDatabase>
    <AFDatabase Name='Other'/>
  </PISystem>
  <PISystem Name='Secure' UserName='op' Password='pw'><AFDatabase Name='S' Default='true'/></PISystem>
</Servers>";

        /// <summary>
        /// A new GUID per harness keeps each harness's data file apart from every other one.
        /// </summary>
        private readonly string dataFile = Path.Combine(Path.GetTempPath(), "afsdk-" + Guid.NewGuid().ToString("N") + ".xml");

        public TestHarness()
        {
            File.WriteAllText(dataFile, Data);
            // The path is published through AFSDK_STUB_DATA for the code under test, and the
            // logger target is cleared so logs go to the file unless a test sets it.
            Environment.SetEnvironmentVariable("AFSDK_STUB_DATA", dataFile);
            Environment.SetEnvironmentVariable("UM3_SIMAPI_LOGGER_TARGET", null);
        }

        /// <summary>
        /// The GUID suffix gives each harness its own configuration and log file names.
        /// </summary>
        public string Name { get; } = "Test" + Guid.NewGuid().ToString("N");

        public static string FilePath(string fileName) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cynevel", "SimApi", fileName);

        public string ConfigurationFile => FilePath("PIAFSimApi" + Name + ".xml");

        public string LogFile => FilePath("PIAFSimApi" + Name + ".log");

        /// <summary>
        /// A missing log reads as empty, so Contains and DoesNotContain checks work before anything
        /// is logged or after the log is deleted.
        /// </summary>
        public string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

        /// <summary>A configuration on the test servers, with one filter of each kind, as edit leaves it.</summary>
        public Configuration Configure(Action<Configuration> edit = null)
        {
            // The defaults point at PI1 and AF1, filter elements by the Unit category and log at
            // Debug so that every message reaches the log.
            var configuration = new Configuration(Name)
            {
                PIServerName = "PI1",
                AFServerName = "AF1",
                ElementCategory = "Unit",
                LogLevel = LogLevel.Debug,
            };
            var byAttribute = new EventFrameFilterByAttribute { NodeName = "ByAttr", EventFrameTemplateName = "Batch" };
            // The attribute filter matches Batch frames whose Product is B or C, which in the data
            // is only E2; the category filter matches Unit frames, which is only E1.
            byAttribute.Attributes.Add(Condition("Product", OSIsoft.AF.Search.AFSearchOperator.In, "B;C"));
            configuration.EventFrameFilterByAttributes.Add(byAttribute);
            configuration.EventFrameFilterByCategories.Add(new EventFrameFilterByCategory { NodeName = "ByCat", EventFrameCategoryName = "Unit" });
            // The edit runs after the defaults and filters are set, so it can override or clear
            // them.
            edit?.Invoke(configuration);
            // Saving is required because Connection loads its configuration by name, not from this
            // object.
            configuration.Save();
            return configuration;
        }

        public Connection Open(Action<Configuration> edit = null)
        {
            Configure(edit);
            return new Connection(Name);
        }

        public static EventFrameFilterByAttribute.Attribute Condition(string path, OSIsoft.AF.Search.AFSearchOperator op, string value)
        {
            return new EventFrameFilterByAttribute.Attribute { AttributePath = path, Operator = op, CompareValue = value };
        }

        /// <summary>A node by its path of node names joined by '/'.</summary>
        public static INode Node(IConnection connection, string path)
        {
            var nodes = connection.Nodes;
            INode node = null;
            foreach (var name in path.Split('/'))
            {
                // Single throws when a name is missing or repeated among the current children, so
                // the test fails at the step that went wrong.
                node = nodes.Single(child => child.Name == name);
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>Tags by their path: the node path, '/', then the tag name.</summary>
        public static ITag[] Tags(IConnection connection, params string[] paths) => paths.Select(path =>
        {
            // The last '/' separates the node path from the tag name: Elements/Plant/U1/|T gives
            // node Elements/Plant/U1 and tag |T.
            var split = path.LastIndexOf('/');
            return Node(connection, path.Substring(0, split)).Tags.Single(tag => tag.Name == path.Substring(split + 1));
        }).ToArray();

        public static object[][] Table(int rows, int columns, object fill = null) =>
            Enumerable.Range(0, rows).Select(row => Enumerable.Repeat(fill, columns).ToArray()).ToArray();

        public void Dispose()
        {
            // File.Delete does nothing for a file that does not exist, so files that were never
            // created, such as the .bak, need no check.
            foreach (var file in new[] { ConfigurationFile, LogFile, LogFile + ".bak", dataFile })
                File.Delete(file);
            // Resetting the target undoes any test that switched logging to the console.
            Environment.SetEnvironmentVariable("UM3_SIMAPI_LOGGER_TARGET", null);
        }
    }
}
