/*
 * Checks how nodes of an opened connection report batches: GetActiveBatches gives the event frames
 * whose span overlaps the asked window, filter nodes narrow those by category or attribute
 * conditions, and GetBatchInfo looks one up by name from a hint time on. Each test builds its own
 * TestHarness, opens a connection (sometimes after changing the configuration), and reaches nodes
 * by a slash-separated path. All times are offsets from the harness's Day.
 */
using System.Linq;
using PIAF.Base;
using Xunit;
using static PIAF.Tests.TestHarness;

namespace PIAF.Tests
{
    public class BatchTests
    {
        /// <summary>
        /// Joins the batch names with commas in result order, so one string comparison checks both
        /// which batches came back and their order.
        /// </summary>
        private static string Names(System.Collections.Generic.IEnumerable<BatchInfo> batches) => string.Join(",", batches.Select(batch => batch.name));

        [Fact]
        public void GetActiveBatches_GivesTheOverlappingEventFrames_OpenOnesWithoutEnd()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                // A one-hour window from Day takes in both E1, which runs from 10 to 30 minutes,
                // and E2.
                var batches = Node(connection, "Event Frames").GetActiveBatches(Day, Day.AddHours(1));

                Assert.Equal("E1,E2", Names(batches));
                Assert.Equal(Day.AddMinutes(10), batches[0].begin);
                Assert.Equal(Day.AddMinutes(30), batches[0].end);
                // E2 is still open, so its end is the default DateTime with zero ticks rather than
                // a real time.
                Assert.Equal(0, batches[1].end.Ticks);
                Assert.Equal("E1", Names(Node(connection, "Elements/Plant/U1").GetActiveBatches(Day, Day.AddMinutes(35))));
                // Starting the window at 31 minutes leaves out E1, which ended at 30, while the
                // open E2 still overlaps it.
                Assert.Equal("E2", Names(Node(connection, "Event Frames").GetActiveBatches(Day.AddMinutes(31), Day.AddHours(1))));
            }
        }

        [Fact]
        public void FilterNodes_ApplyTheirCategoryAndAttributeConditions()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open(configuration =>
            {
                // Adds a third filter node next to the ones the harness already configures, so all
                // three can be compared on the same window.
                var bySize = new PIAF.Adapter.EventFrameFilterByAttribute { NodeName = "BySize", EventFrameTemplateName = "Batch", NameFilter = "E?" };
                // The value is passed as text; the expected result below shows that only E1 has a
                // Size above 9.5.
                bySize.Attributes.Add(Condition("Size", OSIsoft.AF.Search.AFSearchOperator.GreaterThan, "9.5"));
                configuration.EventFrameFilterByAttributes.Add(bySize);
            }))
            {
                Assert.Equal("E2", Names(Node(connection, "Event Frame Filters/ByAttr").GetActiveBatches(Day, Day.AddHours(1))));
                Assert.Equal("E1", Names(Node(connection, "Event Frame Filters/BySize").GetActiveBatches(Day, Day.AddHours(1))));
                Assert.Equal("E1", Names(Node(connection, "Event Frame Filters/ByCat").GetActiveBatches(Day, Day.AddHours(1))));
            }
        }

        [Fact]
        public void FilterNode_WithAnUnknownAttribute_StopsTheConnection()
        {
            using (var harness = new TestHarness())
            {
                // The error comes from Open itself, so a filter naming an attribute that does not
                // exist stops the connection rather than failing later on a query.
                var error = Assert.Throws<System.ArgumentException>(() => harness.Open(configuration =>
                    configuration.EventFrameFilterByAttributes[0].Attributes[0].AttributePath = "Colour"));
                Assert.Equal("Attribute Colour does not exist", error.Message);
            }
        }

        [Fact]
        public void GetBatchInfo_FindsTheEventFrameByName_FromTheHintOn()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var node = Node(connection, "Elements/Plant/U1");
                // The hint at 5 minutes lies before E1's start, and E1 is still found with its
                // full end time.
                var batch = node.GetBatchInfo("E1", Day.AddMinutes(5));
                Assert.Equal("E1", batch.name);
                Assert.Equal(Day.AddMinutes(30), batch.end);
                // From a hint at 45 minutes E1, which ended at 30, is no longer found, and the
                // result equals BatchInfo.Empty rather than null.
                Assert.Equal(BatchInfo.Empty, node.GetBatchInfo("E1", Day.AddMinutes(45)));
                // E2 has no end, so the same 45-minute hint still finds it.
                Assert.Equal("E2", Node(connection, "Event Frames").GetBatchInfo("E2", Day.AddMinutes(45)).name);
            }
        }
    }
}
