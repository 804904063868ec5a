/*
 * Checks how a Connection opens against the servers a TestHarness configuration names: which
 * top-level nodes appear, how an unknown server or database and missing credentials fail, how an
 * empty server name leaves that side out, and that disposing closes only once. Each test builds
 * its own harness, opens connections through Open with an edit to the saved configuration, and
 * reads the harness's log file to see what the connection wrote.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PIAF.Adapter;
using Xunit;

namespace PIAF.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Constructor_ConnectsBothServers_AndDisposeTwiceClosesOnce()
        {
            using (var harness = new TestHarness())
            {
                var connection = harness.Open(configuration => configuration.AFDatabaseName = "Db");
                // With both the PI and AF servers configured, the node list is the PI points
                // first, then the three AF branches, in exactly this order.
                Assert.Equal(new[] { "Points", "Elements", "Event Frames", "Event Frame Filters" }, connection.Nodes.Select(node => node.Name));
                // A five-second window on each side absorbs the time between the connection
                // reading the clock and this assertion reading it.
                Assert.InRange(connection.CurrentTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));

                connection.Dispose();
                // The second Dispose must do nothing: the regex count below requires exactly one
                // "Closing connection" line in the log.
                connection.Dispose();

                Assert.Single(Regex.Matches(harness.Log, "Closing connection"));
                // CurrentTime stays readable after disposal and still reports UTC.
                Assert.Equal(DateTimeKind.Utc, connection.CurrentTime.Kind);
            }
        }

        [Theory]
        [InlineData("Nope", "", "PI1", "Problem getting AF Server Nope")]
        [InlineData("AF1", "Nope", "PI1", "Problem getting AF Database Nope")]
        [InlineData("AF1", "", "Nope", "Problem getting PI Server Nope")]
        public void Constructor_FailsOnAnUnknownServerOrDatabase_AndLogsIt(string afServer, string database, string piServer, string message)
        {
            using (var harness = new TestHarness())
            {
                var error = Assert.Throws<ArgumentException>(() => harness.Open(configuration =>
                {
                    configuration.AFServerName = afServer;
                    configuration.AFDatabaseName = database;
                    configuration.PIServerName = piServer;
                    // Even with the level at Critical, the failure must appear as an Error line,
                    // as the assertion on the log requires.
                    configuration.LogLevel = PIAF.Base.LogLevel.Critical;
                }));
                // Each case breaks exactly one name, and the exception message names that one.
                Assert.Equal(message, error.Message);
                Assert.Contains("Error: " + message, harness.Log);
            }
        }

        [Fact]
        public void Constructor_NeedsTheServersCredentials()
        {
            using (var harness = new TestHarness())
            {
                Action<Configuration> secure = configuration =>
                {
                    configuration.AFServerName = "Secure";
                    // The Secure server's only database defines no Batch template, and the
                    // harness's attribute filter refers to Batch, so the filters are cleared
                    // first.
                    configuration.EventFrameFilterByAttributes.Clear();
                };
                // Opening without a user name must fail, and so must opening with a wrong
                // password.
                Assert.ThrowsAny<Exception>(() => harness.Open(secure));
                Assert.ThrowsAny<Exception>(() => harness.Open(configuration =>
                {
                    secure(configuration);
                    configuration.UserName = "op";
                    configuration.Password = "wrong";
                }));

                // Only the credentials the test data lists for Secure let the open succeed, and
                // the Event Frames branch is then present.
                using (var connection = harness.Open(configuration =>
                {
                    secure(configuration);
                    configuration.UserName = "op";
                    configuration.Password = "pw";
                }))
                {
                    Assert.Contains("Event Frames", connection.Nodes.Select(node => node.Name));
                }
            }
        }

        [Fact]
        public void Constructor_SkipsAServerWithAnEmptyName()
        {
            using (var harness = new TestHarness())
            {
                // An empty AF server name leaves only the PI Points branch, while an empty PI
                // server name removes that branch.
                using (var connection = harness.Open(configuration => configuration.AFServerName = ""))
                    Assert.Equal(new[] { "Points" }, connection.Nodes.Select(node => node.Name));
                using (var connection = harness.Open(configuration => configuration.PIServerName = ""))
                    Assert.DoesNotContain("Points", connection.Nodes.Select(node => node.Name));
            }
        }
    }
}
