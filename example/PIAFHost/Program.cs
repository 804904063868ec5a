// Example host: stands in for the host program that loads the adapter. It creates a Connection and
// drives IConnection / INode from commands on standard input, or edits a configuration in a
// PropertyGrid ("configure NAME"); the README lists its commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PIAF.Adapter;
using PIAF.Base;

namespace PIAF.Host
{
    /// <summary>
    /// Holds two static lookups, filled once by Index before the command loop. Node and Tag resolve
    /// command arguments against them, so later changes to the connection's tree are not seen.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Nodes are keyed by the '/'-joined names from the root down, and tags by their node's key
        /// plus "/" plus the tag name. The default comparer makes lookups exact and case-sensitive,
        /// and a repeated path keeps the last entry indexed.
        /// </summary>
        private static readonly Dictionary<string, INode> nodes = new Dictionary<string, INode>();
        private static readonly Dictionary<string, ITag> tags = new Dictionary<string, ITag>();

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the PropertyGrid dialog that
        /// Configure shows.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // "configure" opens the editor instead of connecting. With no name it passes an empty
            // string, and the exit code is 0 whether the dialog was confirmed or cancelled.
            if (args.Length > 0 && args[0] == "configure")
            {
                Configure(args.Length > 1 ? args[1] : "");
                return 0;
            }

            Connection connection;
            try
            {
                // The first argument is the configuration name, or an empty string when none is
                // given. A failing constructor prints its message and the program exits with 1.
                connection = new Connection(args.Length > 0 ? args[0] : "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }

            using (connection)
            {
                Index(connection.Nodes, "");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Quoted text becomes one word without its quotes, and anything else splits on
                    // whitespace. For example, current "A B/T1" X/T2 gives current, A B/T1 and
                    // X/T2.
                    var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                        .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).ToArray();
                    if (words.Length == 0)
                        continue;
                    try
                    {
                        // Any exception, including a bad number or a missing argument, is printed
                        // and the loop continues. Only end of input (ReadLine returning null) ends
                        // it.
                        Run(connection, words);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
            }
            return 0;
        }

        private static void Run(IConnection connection, string[] words)
        {
            // Arguments are positional after the command word. Too few words throw
            // IndexOutOfRangeException, which Main reports.
            switch (words[0])
            {
                case "time":
                    Console.WriteLine(Format(connection.CurrentTime));
                    break;
                case "tree":
                    Print(connection.Nodes, "");
                    break;
                case "current":
                {
                    // current TAG...: each tag gets one slot, and values print back in argument
                    // order.
                    var tagList = Tags(words, 1);
                    var data = new object[tagList.Length];
                    connection.ReadCurrentData(tagList, data);
                    PrintValues(words, 1, data);
                    break;
                }
                case "history":
                {
                    // history BEGIN INTERVAL COUNT TAG...: the table has COUNT rows and one column
                    // per tag. Row i is labelled begin plus i intervals, so with interval
                    // 00:10:00, row 3 shows begin plus 30 minutes.
                    var begin = ParseTime(words[1]);
                    var interval = TimeSpan.Parse(words[2], CultureInfo.InvariantCulture);
                    var tagList = Tags(words, 4);
                    var data = Table(int.Parse(words[3], CultureInfo.InvariantCulture), tagList.Length);
                    connection.ReadHistoricalData(tagList, data, begin, interval);
                    for (var i = 0; i < data.Length; i++)
                        Console.WriteLine(Format(begin + TimeSpan.FromTicks(interval.Ticks * i)) + "\t" + string.Join("\t", data[i].Select(Format)));
                    break;
                }
                case "batches":
                    // batches NODE FROM TO.
                    foreach (var batch in Node(words[1]).GetActiveBatches(ParseTime(words[2]), ParseTime(words[3])))
                        PrintBatch(batch);
                    break;
                case "batch":
                    // batch NODE NAME TIME.
                    PrintBatch(Node(words[1]).GetBatchInfo(words[2], ParseTime(words[3])));
                    break;
                case "readbatch":
                {
                    // readbatch BATCH TIME TAG...
                    var tagList = Tags(words, 3);
                    var data = new object[tagList.Length];
                    connection.ReadBatchData(tagList, data, words[1], ParseTime(words[2]));
                    PrintValues(words, 3, data);
                    break;
                }
                case "discrete":
                {
                    // discrete BATCH TIME COUNT TAG...: rows print without time labels.
                    var tagList = Tags(words, 4);
                    var data = Table(int.Parse(words[3], CultureInfo.InvariantCulture), tagList.Length);
                    connection.ReadDiscreteData(tagList, data, words[1], ParseTime(words[2]));
                    foreach (var row in data)
                        Console.WriteLine(string.Join("\t", row.Select(Format)));
                    break;
                }
                case "writehistory":
                {
                    // writehistory BEGIN INTERVAL TAG=v1,v2,...: splitting at the first '=' lets a
                    // value contain '='. A word with no '=' makes column[1] throw.
                    var columns = words.Skip(3).Select(word => word.Split(new[] { '=' }, 2)).ToArray();
                    var tagList = columns.Select(column => Tag(column[0])).ToArray();
                    var values = columns.Select(column => column[1].Split(',')).ToArray();
                    // The row count is the longest list, so shorter columns leave null in their
                    // last rows. For example, A=1,2,3 B=4 gives three rows, with B null in rows 1
                    // and 2. The values are passed on as strings.
                    var data = Table(values.Max(column => column.Length), tagList.Length);
                    // This transposes the lists, since values[j] is tag j's list while data[i][j]
                    // is row i, column j.
                    for (var j = 0; j < values.Length; j++)
                        for (var i = 0; i < values[j].Length; i++)
                            data[i][j] = values[j][i];
                    connection.WriteHistoricalData(tagList, data, ParseTime(words[1]), TimeSpan.Parse(words[2], CultureInfo.InvariantCulture));
                    Console.WriteLine("written");
                    break;
                }
                case "writebatch":
                {
                    // writebatch BATCH TIME TAG=value...: each tag gets a single string value.
                    var columns = words.Skip(3).Select(word => word.Split(new[] { '=' }, 2)).ToArray();
                    connection.WriteBatchData(columns.Select(column => Tag(column[0])).ToArray(),
                        columns.Select(column => (object)column[1]).ToArray(), words[1], ParseTime(words[2]));
                    Console.WriteLine("written");
                    break;
                }
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>Shows the configuration in a PropertyGrid; OK saves it, a validation error keeps the window open.</summary>
        private static void Configure(string name)
        {
            var configuration = Configuration.LoadOrCreate(name);
            var form = new Form { Text = "Configuration " + configuration.Name, Width = 600, Height = 700 };
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = configuration };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            // DialogResult is set only after Save succeeds, which closes the modal form. A thrown
            // error shows a message box and leaves the form open for correction.
            ok.Click += (sender, e) =>
            {
                try
                {
                    configuration.Save();
                    form.DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(form, ex.Message, "Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            // With right-to-left flow, the first control added sits rightmost, so Cancel ends up
            // to the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            form.Controls.Add(grid);
            form.Controls.Add(buttons);
            // Escape then closes the dialog as Cancel without saving, though the grid has already
            // edited the loaded object in memory.
            form.CancelButton = cancel;
            form.ShowDialog();
        }

        /// <summary>
        /// Indexes depth first, passing the parent's key plus "/" down as the prefix. For example,
        /// node Plant with child Line1 holding tag T1 yields Plant/Line1 and Plant/Line1/T1.
        /// </summary>
        private static void Index(IEnumerable<INode> children, string prefix)
        {
            foreach (var node in children)
            {
                var path = prefix + node.Name;
                nodes[path] = node;
                foreach (var tag in node.Tags)
                    tags[path + "/" + tag.Name] = tag;
                Index(node.Nodes, path + "/");
            }
        }

        /// <summary>
        /// Each level adds two spaces of indent, and tags are listed under their node with their
        /// update time.
        /// </summary>
        private static void Print(IEnumerable<INode> children, string indent)
        {
            foreach (var node in children)
            {
                Console.WriteLine(indent + node.Name);
                foreach (var tag in node.Tags)
                    Console.WriteLine(indent + "  - " + tag.Name + " (" + Format(tag.UpdateTime) + ")");
                Print(node.Nodes, indent + "  ");
            }
        }

        private static INode Node(string path) =>
            nodes.TryGetValue(path, out var node) ? node : throw new ArgumentException("unknown node " + path);

        private static ITag Tag(string path) =>
            tags.TryGetValue(path, out var tag) ? tag : throw new ArgumentException("unknown tag " + path);

        /// <summary>
        /// Every word from index first on must be a known tag. One unknown name throws before
        /// anything is read or written.
        /// </summary>
        private static ITag[] Tags(string[] words, int first) => words.Skip(first).Select(Tag).ToArray();

        /// <summary>
        /// Each row is a separate array of columns null slots, filled in place by the connection.
        /// </summary>
        private static object[][] Table(int rows, int columns) =>
            Enumerable.Range(0, rows).Select(row => new object[columns]).ToArray();

        /// <summary>
        /// Pairs data[i] with the word at first + i, so labels match the order the tags were given.
        /// </summary>
        private static void PrintValues(string[] words, int first, object[] data)
        {
            for (var i = 0; i < data.Length; i++)
                Console.WriteLine(words[first + i] + " = " + Format(data[i]));
        }

        private static void PrintBatch(BatchInfo batch) =>
            Console.WriteLine(batch.name + "\t" + Format(batch.begin) + "\t" + Format(batch.end));

        /// <summary>
        /// Text without a zone is taken as UTC, and text with an offset is converted to UTC.
        /// </summary>
        private static DateTime ParseTime(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        /// <summary>A time of zero ticks, the adapter's "no time", shows as "-".</summary>
        private static string Format(DateTime time) =>
            time.Ticks == 0 ? "-" : time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        /// <summary>
        /// Used for table cells, so a boxed DateTime goes through Convert.ToString rather than the
        /// ISO form above. Invariant culture keeps '.' as the decimal point.
        /// </summary>
        private static string Format(object value) =>
            value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
