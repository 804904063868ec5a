// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): the servers' data,
// loaded once per process and file from the XML file named by the environment variable
// AFSDK_STUB_DATA. With no variable, no server is known.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;

namespace OSIsoft.AF
{
    internal sealed class StubData
    {
        private static readonly Dictionary<string, StubData> loaded = new Dictionary<string, StubData>();

        /// <summary>The AF servers as the file describes them: name, credentials and databases.</summary>
        private readonly List<Tuple<string, Credentials, AFDatabases>> systems = new List<Tuple<string, Credentials, AFDatabases>>();

        private StubData()
        {
        }

        public List<PIServer> PIServers { get; } = new List<PIServer>();

        public List<PISystem> SharedPISystems { get; private set; }

        public IEnumerable<AFDatabase> AllDatabases => systems.SelectMany(system => system.Item3);

        /// <summary>The data of the file that AFSDK_STUB_DATA names now, loaded on first use.</summary>
        public static StubData Current
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("AFSDK_STUB_DATA") ?? "";
                lock (loaded)
                {
                    if (!loaded.TryGetValue(path, out var data))
                    {
                        data = path == "" ? new StubData() : Load(XDocument.Load(path).Root);
                        data.SharedPISystems = data.CreatePISystems();
                        loaded.Add(path, data);
                    }
                    return data;
                }
            }
        }

        /// <summary>New AF server objects, each with its own connection state, over the same databases.</summary>
        public List<PISystem> CreatePISystems() =>
            systems.Select(system => new PISystem(system.Item1, system.Item2, system.Item3)).ToList();

        /// <summary>The point that a reference such as \\PISRV01\TT23 names; throws when there is none.</summary>
        public PIPoint FindPIPoint(string reference)
        {
            var parts = reference.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var server = parts.Length == 2 ? PIServers.FirstOrDefault(item => SameName(item.Name, parts[0])) : null;
            return server?.Points.FirstOrDefault(point => SameName(point.Name, parts[1])) ??
                throw new InvalidOperationException("PI point not found: " + reference);
        }

        /// <summary>Wildcards * and ?, without regard to case; null, empty or "*" fits any name.</summary>
        public static bool IsMatch(string name, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;
            var pattern = "^" + Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name ?? "", pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static IEnumerable<T> Sort<T, TKey>(IEnumerable<T> items, Func<T, TKey> key, AFSortOrder order) =>
            order == AFSortOrder.Ascending ? items.OrderBy(key) : items.OrderByDescending(key);

        private static bool SameName(string lhs, string rhs) => string.Equals(lhs, rhs, StringComparison.OrdinalIgnoreCase);

        private static StubData Load(XElement root)
        {
            var data = new StubData();
            foreach (var serverElement in root.Elements("PIServer"))
            {
                var server = new PIServer((string)serverElement.Attribute("Name"), new Credentials(serverElement));
                foreach (var pointElement in serverElement.Elements("PIPoint"))
                {
                    var stateSet = new AFEnumerationSet();
                    foreach (var state in ((string)pointElement.Attribute("StateSet") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        stateSet.Add(new AFEnumerationValue(state));
                    var point = new PIPoint((string)pointElement.Attribute("Name"),
                        (PIPointType)Enum.Parse(typeof(PIPointType), (string)pointElement.Attribute("PointType") ?? "Float32"), stateSet);
                    foreach (var valueElement in pointElement.Elements("Value"))
                        point.UpdateValue(new AFValue(valueElement.Value, ParseTime(valueElement, "Time")), Data.AFUpdateOption.Replace);
                    server.Points.Add(point);
                }
                data.PIServers.Add(server);
            }
            foreach (var systemElement in root.Elements("PISystem"))
            {
                var systemName = (string)systemElement.Attribute("Name");
                var databases = new AFDatabases();
                foreach (var databaseElement in systemElement.Elements("AFDatabase"))
                {
                    var database = LoadDatabase(systemName, databaseElement);
                    databases.Add(database);
                    if ((bool?)databaseElement.Attribute("Default") == true)
                        databases.DefaultDatabase = database;
                }
                data.systems.Add(Tuple.Create(systemName, new Credentials(systemElement), databases));
            }
            return data;
        }

        private static AFDatabase LoadDatabase(string systemName, XElement databaseElement)
        {
            var database = new AFDatabase(systemName, (string)databaseElement.Attribute("Name"));
            foreach (var categoryElement in databaseElement.Elements("AFCategory"))
                database.ElementCategories.Add(new AFCategory { Name = (string)categoryElement.Attribute("Name") });
            foreach (var templateElement in databaseElement.Elements("AFElementTemplate"))
            {
                var template = new AFElementTemplate { Name = (string)templateElement.Attribute("Name") };
                LoadAttributeTemplates(template, null, templateElement, template.AttributeTemplates);
                database.ElementTemplates.Add(template);
            }
            foreach (var element in databaseElement.Elements("AFElement"))
                database.Elements.Add(LoadElement(database, null, element));
            foreach (var frameElement in databaseElement.Elements("AFEventFrame"))
            {
                var frame = new AFEventFrame
                {
                    Name = (string)frameElement.Attribute("Name"),
                    StartTime = ParseTime(frameElement, "StartTime"),
                    Template = database.ElementTemplates[(string)frameElement.Attribute("Template") ?? ""],
                };
                if (frameElement.Attribute("EndTime") != null)
                    frame.EndTime = ParseTime(frameElement, "EndTime");
                frame.Categories.AddRange(Categories(database, frameElement));
                foreach (var path in Names(frameElement, "ReferencedElement"))
                    frame.ReferencedElements.Add(FindElement(database, path));
                LoadAttributes(null, null, frameElement, frame.Attributes);
                database.EventFrames.Add(frame);
            }
            return database;
        }

        private static void LoadAttributeTemplates(AFElementTemplate owner, AFAttributeTemplate parent, XElement xml, List<AFAttributeTemplate> into)
        {
            foreach (var templateElement in xml.Elements("AFAttributeTemplate"))
            {
                var template = new AFAttributeTemplate { Name = (string)templateElement.Attribute("Name"), ElementTemplate = owner, Parent = parent };
                LoadAttributeTemplates(owner, template, templateElement, template.AttributeTemplates);
                into.Add(template);
            }
        }

        private static AFElement LoadElement(AFDatabase database, AFElement parent, XElement xml)
        {
            var element = new AFElement { Name = (string)xml.Attribute("Name"), Database = database, Parent = parent };
            element.Categories.AddRange(Categories(database, xml));
            LoadAttributes(element, null, xml, element.Attributes);
            foreach (var child in xml.Elements("AFElement"))
                element.Elements.Add(LoadElement(database, element, child));
            return element;
        }

        /// <summary>A Value is a number where it reads as one, else text; a PIPoint is a reference such as \\PISRV01\TT23.</summary>
        private static void LoadAttributes(AFElement element, AFAttribute parent, XElement xml, AFAttributes into)
        {
            foreach (var attributeElement in xml.Elements("AFAttribute"))
            {
                var text = (string)attributeElement.Attribute("Value");
                var attribute = new AFAttribute
                {
                    Name = (string)attributeElement.Attribute("Name"),
                    Element = element,
                    ParentAttribute = parent,
                    IsHidden = (bool?)attributeElement.Attribute("IsHidden") ?? false,
                    PIPointReference = (string)attributeElement.Attribute("PIPoint"),
                    Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (object)number : text,
                };
                LoadAttributes(element, attribute, attributeElement, attribute.Attributes);
                into.Add(attribute);
            }
        }

        private static IEnumerable<AFCategory> Categories(AFDatabase database, XElement xml) =>
            Names(xml, "Categories").Select(name => database.ElementCategories[name] ??
                throw new InvalidDataException("Unknown category " + name));

        private static IEnumerable<string> Names(XElement xml, string attributeName) =>
            ((string)xml.Attribute(attributeName) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>An element by its path from the database, such as Area1\R1.</summary>
        private static AFElement FindElement(AFDatabase database, string path)
        {
            var elements = database.Elements;
            AFElement found = null;
            foreach (var name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = elements.FirstOrDefault(element => SameName(element.Name, name)) ??
                    throw new InvalidDataException("Unknown element " + path);
                elements = found.Elements;
            }
            return found;
        }

        private static AFTime ParseTime(XElement xml, string attributeName) =>
            new AFTime(DateTime.Parse((string)xml.Attribute(attributeName), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));

        /// <summary>A server's account: with none in the file, it accepts any connection.</summary>
        internal sealed class Credentials
        {
            private readonly string userName;
            private readonly string password;

            public Credentials(XElement server)
            {
                userName = (string)server.Attribute("UserName");
                password = (string)server.Attribute("Password") ?? "";
            }

            /// <summary>A null credential is the process account.</summary>
            public void Check(string serverName, NetworkCredential credential)
            {
                // This stub lets any login through when the file gives the server no UserName, and
                // otherwise compares the user name and a plain-text password from the file,
                // whereas a real AF or PI server authenticates the caller through its own
                // security.
                if (userName == null)
                    return;
                if (credential == null || !SameName(credential.UserName, userName) || credential.Password != password)
                    throw new UnauthorizedAccessException(string.Format("Server {0} refused the login of {1}",
                        serverName, credential == null ? "the process account" : credential.UserName));
            }
        }
    }
}
