/*
 * Checks that a Configuration survives a save and a Load under the harness's name, that missing or
 * broken files give defaults, how ElementCategory is normalised, which problems block a save, and
 * how filter lists are shown by name. Configure applies a change to the harness configuration and
 * saves it, so validation failures surface as exceptions from that call. Each test works on its
 * own harness and configuration file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PIAF.Adapter;
using Xunit;

namespace PIAF.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void Save_WritesThePasswordEncrypted_AndLoadReadsEverythingBack()
        {
            using (var harness = new TestHarness())
            {
                harness.Configure(configuration =>
                {
                    configuration.UserName = "op";
                    configuration.Password = "s3cret";
                });

                // The password must not appear as plain text in the saved file, yet Load gives it
                // back unchanged.
                Assert.DoesNotContain("s3cret", File.ReadAllText(harness.ConfigurationFile));
                var loaded = Configuration.Load(harness.Name);
                Assert.Equal("s3cret", loaded.Password);
                Assert.Equal("AF1", loaded.AFServerName);
                Assert.Equal("ByCat", loaded.EventFrameFilterByCategories[0].NodeName);
                // A condition prints as path, operator and quoted value; for In the values are
                // joined by a semicolon inside one pair of quotes.
                Assert.Equal("Product In \"B;C\"", loaded.EventFrameFilterByAttributes[0].Attributes[0].ToString());
            }
        }

        [Fact]
        public void LoadOrCreate_GivesDefaults_WhenTheFileIsBrokenOrMissing()
        {
            using (var harness = new TestHarness())
            {
                // Before anything is saved Load gives null rather than a default configuration.
                Assert.Null(Configuration.Load(harness.Name));
                // Writes truncated XML so that the file exists but cannot be read.
                File.WriteAllText(harness.ConfigurationFile, "<Configuration><MaxQueryElements>x");

                // LoadOrCreate falls back to a new configuration with defaults, such as 50000
                // elements per query and the category "*", and keeps the asked name.
                var configuration = Configuration.LoadOrCreate(harness.Name);

                Assert.Equal(harness.Name, configuration.Name);
                Assert.Equal(50000, configuration.MaxQueryElements);
                Assert.Equal("*", configuration.ElementCategory);
                // An empty name becomes Default.
                Assert.Equal("Default", new Configuration("").Name);
            }
        }

        [Fact]
        public void ElementCategory_IsTrimmedAndLosesEmptyParts()
        {
            // Each part between semicolons is trimmed and empty parts are dropped, so " a; ;b ;"
            // becomes "a;b".
            Assert.Equal("a;b", new Configuration { ElementCategory = " a; ;b ;" }.ElementCategory);
        }

        [Fact]
        public void Save_ReportsEveryFilterProblemInOneMessage_AndWritesNothing()
        {
            using (var harness = new TestHarness())
            {
                // Three problems are set up at once: a category filter with an empty node name, a
                // second node named ByAttr like the existing attribute filter, and an emptied
                // compare value.
                var error = Assert.Throws<Exception>(() => harness.Configure(configuration =>
                {
                    configuration.EventFrameFilterByCategories.Add(new EventFrameFilterByCategory { NodeName = "" });
                    configuration.EventFrameFilterByCategories.Add(new EventFrameFilterByCategory { NodeName = "ByAttr" });
                    configuration.EventFrameFilterByAttributes[0].Attributes[0].CompareValue = "";
                }));

                // All three messages must appear in the one exception, so validation collects
                // every problem before throwing.
                Assert.Contains("Some filters by category does not have all required field filled in.", error.Message);
                Assert.Contains("Some filters by attribute does not have all required field filled in.", error.Message);
                Assert.Contains("Event Frame filter node names are not unique.", error.Message);
                // No file exists afterwards, so validation runs before anything is written.
                Assert.False(File.Exists(harness.ConfigurationFile));
            }
        }

        [Fact]
        public void Save_RejectsAnAttributeFilterWithoutConditions()
        {
            using (var harness = new TestHarness())
            {
                // An attribute filter with all its conditions removed counts as missing a required
                // field.
                var error = Assert.Throws<Exception>(() => harness.Configure(configuration =>
                    configuration.EventFrameFilterByAttributes[0].Attributes.Clear()));
                Assert.Contains("Some filters by attribute", error.Message);
            }
        }

        /// <summary>
        /// Each case sets one maximum to 0 and keeps the other at 1, and the exact message shows
        /// that only the broken count is reported.
        /// </summary>
        [Theory]
        [InlineData(0, 1, "Maximum elements per query must be 1 or higher")]
        [InlineData(1, 0, "Maximum event frames per query must be 1 or higher")]
        public void Save_RejectsMaximumCountsBelowOne(int elements, int eventFrames, string message)
        {
            using (var harness = new TestHarness())
            {
                var error = Assert.Throws<Exception>(() => harness.Configure(configuration =>
                {
                    configuration.MaxQueryElements = elements;
                    configuration.MaxQueryEventFrames = eventFrames;
                }));
                Assert.Equal(message, error.Message);
            }
        }

        [Fact]
        public void NodeCollectionNameConverter_ShowsTheFilterNames()
        {
            var filters = new List<EventFrameFilterByCategory>
            {
                new EventFrameFilterByCategory { NodeName = "F1" },
                new EventFrameFilterByCategory { NodeName = "F2" },
            };
            // The converter joins the node names with a comma and a space.
            Assert.Equal("F1, F2", new NodeCollectionNameConverter<EventFrameFilterByCategory>().ConvertTo(filters, typeof(string)));
        }
    }
}
