/*
 * Exercises reading and writing through Connection against the harness's test data: current
 * values, interpolated history, event frame tags, batch and discrete reads at a time hint, and
 * writes that read back. Tags are looked up by path with TestHarness.Tags. Results go into
 * caller-supplied arrays, one slot per tag, or into tables with one row per time step. Times are
 * offsets from TestHarness.Day, when Temp holds 10; one hour later it holds 20.
 */
using System;
using Xunit;
using static PIAF.Tests.TestHarness;

namespace PIAF.Tests
{
    public class ReadWriteTests
    {
        [Fact]
        public void ReadCurrentData_PutsEachTagInItsSlot_AndBadValuesAsNull()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                // The tags mix PI points, an AF child attribute, an event frame name and an AF
                // attribute backed by a PI point, so one call covers every source.
                var tags = Tags(connection, "Points/Temp", "Points/State", "Elements/Plant/U1/|V|Unit", "Points/Empty",
                    "Event Frames/<EventFrameName>", "Elements/Plant/U1/|T", "Points/Text");
                var data = new object[tags.Length];

                connection.ReadCurrentData(tags, data);

                // Latest values: Temp reads 20 as a float, attribute T follows its PI point to the
                // same 20, Empty has no values and gives null, and the event frame name is E2, the
                // latest frame.
                Assert.Equal(new object[] { 20f, "Off", "m3", null, "E2", 20f, "a" }, data);
            }
        }

        [Fact]
        public void ReadHistoricalData_InterpolatesPIValues_OnManyRowsAndOne()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var tags = Tags(connection, "Points/Text", "Points/Temp", "Elements/Plant/U1/|T", "Elements/Plant/U1/|V");
                // Three rows from Day minus 30 minutes in 45-minute steps fall at -30, +15 and +60
                // minutes.
                var data = Table(3, tags.Length);
                connection.ReadHistoricalData(tags, data, Day.AddMinutes(-30), TimeSpan.FromMinutes(45));

                // Before the first recorded value the PI-backed tags are null, while the static AF
                // value V is 5 on every row.
                Assert.Equal(new object[] { null, null, null, 5f }, data[0]);
                // At +15 minutes Temp is interpolated between 10 and 20: 10 + 10 × 15/60 = 12.5,
                // while the string Text holds its last value, a.
                Assert.Equal(new object[] { "a", 12.5f, 12.5f, 5f }, data[1]);
                Assert.Equal(new object[] { "a", 20f, 20f, 5f }, data[2]);

                var row = Table(1, tags.Length);
                connection.ReadHistoricalData(tags, row, Day.AddMinutes(30), TimeSpan.FromMinutes(45));
                // A single row is read at the start time alone, here +30 minutes, giving 10 + 10 ×
                // 30/60 = 15.
                Assert.Equal(new object[] { "a", 15f, 15f, 5f }, row[0]);
            }
        }

        [Fact]
        public void ReadHistoricalData_GivesBatchTagsBeforeInsideAfterAndInAnOpenBatch()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                // These tags on the U1 element give the name of the event frame covering each row
                // and how long that frame has run by then.
                var tags = Tags(connection, "Elements/Plant/U1/<EventFrameName>", "Elements/Plant/U1/<EventFrameDuration(min)>",
                    "Elements/Plant/U1/<EventFrameDuration(h)>");
                var data = Table(4, tags.Length);

                // Rows fall at +5, +20, +35 and +50 minutes, while E1 runs from +10 to +30 and E2
                // starts at +40 with no end.
                connection.ReadHistoricalData(tags, data, Day.AddMinutes(5), TimeSpan.FromMinutes(15));

                // At +5 no frame has begun, and at +35 E1 has ended and E2 has not yet started, so
                // both rows stay null.
                Assert.Equal(new object[] { null, null, null }, data[0]);
                Assert.Equal(new object[] { null, null, null }, data[2]);
                // The duration counts from the frame's start to the row time: 20 − 10 and 50 − 40
                // both give 10 minutes, or 10/60 hours, even though E1 lasts 20 minutes in all.
                foreach (var (row, name) in new[] { (data[1], "E1"), (data[3], "E2") })
                {
                    Assert.Equal(name, row[0]);
                    Assert.Equal(10.0, (double)row[1], 9);
                    Assert.Equal(10.0 / 60, (double)row[2], 9);
                }
            }
        }

        [Fact]
        public void ReadBatchAndDiscreteData_ReadPIPointsAtTheHint_AndLeaveTheRestAsItIs()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var tags = Tags(connection, "Points/Temp", "Elements/Plant/U1/|V", "Event Frames/<EventFrameName>");
                var data = new object[] { "x", "x", "x" };
                // At the hint of +30 minutes only the PI point is read, giving the interpolated
                // 15, while the AF attribute and event frame tags keep the x already in the array.
                connection.ReadBatchData(tags, data, "E1", Day.AddMinutes(30));
                Assert.Equal(new object[] { 15f, "x", "x" }, data);

                var table = Table(2, tags.Length, "x");
                // ReadDiscreteData leaves row 1 untouched for every tag, and the batch id reaches
                // the log.
                connection.ReadDiscreteData(tags, table, "E1", Day.AddMinutes(30));
                Assert.Equal(new object[] { "x", "x", "x" }, table[1]);
                Assert.Contains("batchId: E1", harness.Log);
            }
        }

        [Fact]
        public void WriteHistoricalData_StoresNumbersTextAndStates_ThatReadBackTheSame()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var tags = Tags(connection, "Points/Temp", "Points/Text", "Points/State");
                var begin = Day.AddDays(1);
                // Temp receives a numeric string, a float and a double, and all three are read
                // back as floats.
                var written = new[]
                {
                    new object[] { "1.5", "x", "On" },
                    new object[] { 2.5f, "y", "Off" },
                    new object[] { 3.5, "z", "On" },
                };
                // Writes start one day after Day in hourly steps, well clear of the values already
                // recorded.
                connection.WriteHistoricalData(tags, written, begin, TimeSpan.FromHours(1));

                var data = Table(3, tags.Length);
                connection.ReadHistoricalData(tags, data, begin, TimeSpan.FromHours(1));
                Assert.Equal(new object[] { 1.5f, "x", "On" }, data[0]);
                Assert.Equal(new object[] { 2.5f, "y", "Off" }, data[1]);
                Assert.Equal(new object[] { 3.5f, "z", "On" }, data[2]);
            }
        }

        [Fact]
        public void WriteHistoricalData_SkipsANumberItCannotRead()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var tags = Tags(connection, "Points/Temp");
                // The string abc cannot be parsed as a number, so nothing is written and Temp at
                // Day keeps its recorded 10.
                connection.WriteHistoricalData(tags, new[] { new object[] { "abc" } }, Day, TimeSpan.FromHours(1));

                var data = new object[1];
                // An empty batch id with the hint Day reads the PI point at exactly that time.
                connection.ReadBatchData(tags, data, "", Day);
                Assert.Equal(10f, data[0]);
            }
        }

        [Fact]
        public void WriteBatchData_StoresTheValueAtTheHint()
        {
            using (var harness = new TestHarness())
            using (var connection = harness.Open())
            {
                var tags = Tags(connection, "Points/Temp", "Points/Text");
                var hint = Day.AddDays(2);
                // A double and a string written under batch E9 at a hint two days after Day read
                // back as 42f and done.
                connection.WriteBatchData(tags, new object[] { 42.0, "done" }, "E9", hint);

                var data = new object[2];
                connection.ReadBatchData(tags, data, "E9", hint);
                Assert.Equal(new object[] { 42f, "done" }, data);
            }
        }
    }
}
