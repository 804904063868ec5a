/*
 * Checks what the browse tree of an opened connection shows: the tags and child nodes of the
 * Points, Elements, Event Frames and Event Frame Filters branches, how the element category
 * setting picks elements, and which attributes become tags. Each test opens its own harness
 * connection, sometimes with one configuration setting changed, and walks nodes by slash-separated
 * paths. The last test also reads current values through the chosen tags.
 */
using System.Linq;
using PIAF.Adapter;
using Xunit;
using static PIAF.Tests.TestHarness;

namespace PIAF.Tests
{
    public class BrowseTests
    {
        /// <summary>
        /// The duration and name tags expected on every node that gives batches, in the order the
        /// U1 and ByCat nodes list them.
        /// </summary>
        private static readonly string[] BatchTags =
        {
            "<EventFrameDuration(d)>", "<EventFrameDuration(h)>", "<EventFrameDuration(min)>", "<EventFrameDuration(s)>", "<EventFrameName>",
        };

        [Fact]
        public void Nodes_ShowPointsElementsAndEventFrames()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                // The order of the point tags is asserted as well as the names.
                Assert.Equal(new[] { "Temp", "State", "Text", "Empty" }, Node(connection, "Points").Tags.Select(tag => tag.Name));
                var plant = Node(connection, "Elements/Plant");
                Assert.Empty(plant.Tags);
                // The Plant element itself has no tags and gives no batches even over a whole day;
                // only its child U1 carries attribute and batch tags.
                Assert.Empty(plant.GetActiveBatches(Day, Day.AddDays(1)));
                // Attribute tags start with a bar and a child attribute is joined to its parent by
                // another bar, so |V|Unit is the Unit attribute under V; the batch tags follow the
                // attribute tags.
                Assert.Equal(new[] { "|T", "|V", "|V|Unit" }.Concat(BatchTags), Node(connection, "Elements/Plant/U1").Tags.Select(tag => tag.Name));
                Assert.Equal(new[] { "U1" }, plant.Nodes.Select(node => node.Name));
                Assert.Equal(new[] { "ByAttr", "ByCat" }, Node(connection, "Event Frame Filters").Nodes.Select(node => node.Name));
                // Both sides are sorted here, so only the set of names counts for the Event Frames
                // node, unlike the ordered check for ByCat below.
                Assert.Equal(BatchTags.OrderBy(name => name), Node(connection, "Event Frames").Tags.Select(tag => tag.Name).OrderBy(name => name));
                Assert.Equal(BatchTags, Node(connection, "Event Frame Filters/ByCat").Tags.Select(tag => tag.Name));
            }
        }

        [Fact]
        public void Elements_KeepKnownCategories_AndWarnAboutUnknownOnes()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open(configuration => configuration.ElementCategory = "Nope;Other"))
            {
                // Nope is unknown, so it is logged and skipped while Other still selects elements,
                // leaving U2 as the only child of Plant.
                Assert.Equal(new[] { "U2" }, Node(connection, "Elements/Plant").Nodes.Select(node => node.Name));
                Assert.Contains("Problem getting AF Category Nope, it may not exist", harness.Log);
            }
        }

        [Fact]
        public void Elements_All_WhenTheCategoryIsAStar()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open(configuration => configuration.ElementCategory = "*"))
            {
                var plant = Node(connection, "Elements/Plant");
                // With the category "*" the Plant node stays an ElementNode and lists both U1 and
                // U2, where the harness's own setting shows only U1.
                Assert.IsType<ElementNode>(plant);
                Assert.Equal(new[] { "U1", "U2" }, plant.Nodes.Select(node => node.Name));
            }
        }

        [Fact]
        public void Attributes_LeaveOutHiddenOnes_AndLogAMissingPIPoint()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var names = Node(connection, "Elements/Plant/U1").Tags.Select(tag => tag.Name).ToList();
                Assert.DoesNotContain("|H", names);
                Assert.DoesNotContain("|H|HChild", names);
                Assert.DoesNotContain("|Lost", names);
                // The missing PI point of |Lost is reported with the attribute's full path,
                // starting with the AF server and database names.
                Assert.Contains("Attribute \\\\AF1\\Db\\Plant\\U1|Lost error", harness.Log);
            }
        }

        [Fact]
        public void Attributes_ReadThroughThePIPoint_WhenConfigured()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open(configuration => configuration.PIPointAttributeControl = PIPointAttributeControl.ReadUsingPIPoint))
            {
                // With ReadUsingPIPoint, |T becomes a tag that reads its PI point, while |V, which
                // has no point, stays a plain attribute tag.
                var tags = Tags(connection, "Elements/Plant/U1/|T", "Elements/Plant/U1/|V");
                Assert.IsType<ElementAttributePIPointTag>(tags[0]);
                Assert.IsType<ElementAttributeTag>(tags[1]);
                var data = new object[2];
                connection.ReadCurrentData(tags, data);
                // Both values come back as floats, 20 from the point behind |T and 5 from |V, in
                // the order of the tags.
                Assert.Equal(new object[] { 20f, 5f }, data);
            }
        }
    }
}
