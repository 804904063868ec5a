// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): the servers, databases
// and collections of OSIsoft.AF, over the data that StubData loads from AFSDK_STUB_DATA.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;

namespace OSIsoft.AF
{
    public enum AFSearchMode { Overlapped }

    public enum AFSearchField { Name }

    public enum AFSortField { Name, EndTime }

    public enum AFSortOrder { Ascending, Descending }

    /// <summary>An object with a name, as every server-side object is.</summary>
    public abstract class AFObject
    {
        public string Name { get; internal set; }
    }

    public class AFCollection<T> : Collection<T>
    {
        internal AFCollection() { }

        internal AFCollection(IEnumerable<T> items) : base(items.ToList()) { }
    }

    public class AFNamedCollectionList<T> : AFCollection<T>
    {
        internal AFNamedCollectionList(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>A collection looked up by name, without regard to case; an unknown name gives null.</summary>
    public class AFNamedCollection<T> : AFCollection<T> where T : AFObject
    {
        public T this[string name] => this.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class AFListResults<TKey, TValue>
    {
        internal AFListResults(IList<TValue> results)
        {
            Results = results;
        }

        /// <summary>One result for each item of the list, in the list's order.</summary>
        public IList<TValue> Results { get; }
    }

    public class AFCategory : AFObject
    {
    }

    public class AFConnectionInfo
    {
        public bool IsConnected { get; internal set; }
    }

    /// <summary>The AF servers known to this process.</summary>
    public class PISystems : AFNamedCollection<PISystem>
    {
        /// <summary>The set of server objects shared by the whole process.</summary>
        public PISystems() : this(false)
        {
        }

        /// <summary>With independentCache, server objects of its own, each with its own connection state.</summary>
        public PISystems(bool independentCache)
        {
            foreach (var system in independentCache ? StubData.Current.CreatePISystems() : StubData.Current.SharedPISystems)
                Add(system);
        }

        /// <summary>The stand-in's servers accept any application identity.</summary>
        public void SetApplicationIdentity(string identity)
        {
        }
    }

    /// <summary>An AF server.</summary>
    public class PISystem : AFObject
    {
        private readonly StubData.Credentials credentials;

        internal PISystem(string name, StubData.Credentials credentials, AFDatabases databases)
        {
            Name = name;
            this.credentials = credentials;
            Databases = databases;
        }

        public AFConnectionInfo ConnectionInfo { get; } = new AFConnectionInfo();

        public AFDatabases Databases { get; }

        /// <summary>The server runs on this machine's clock.</summary>
        public Time.AFTime ServerTime => new Time.AFTime(DateTime.UtcNow);

        /// <summary>Connects as the process account.</summary>
        public void Connect()
        {
            credentials.Check(Name, null);
            ConnectionInfo.IsConnected = true;
        }

        public void Connect(NetworkCredential credential)
        {
            credentials.Check(Name, credential);
            ConnectionInfo.IsConnected = true;
        }

        public void Disconnect()
        {
            ConnectionInfo.IsConnected = false;
        }
    }

    public class AFDatabases : AFNamedCollection<AFDatabase>
    {
        public AFDatabase DefaultDatabase { get; internal set; }
    }

    public class AFDatabase : AFObject
    {
        internal AFDatabase(string systemName, string name)
        {
            SystemName = systemName;
            Name = name;
        }

        private string SystemName { get; }

        public AFNamedCollection<AFCategory> ElementCategories { get; } = new AFNamedCollection<AFCategory>();

        public AFNamedCollection<AFElementTemplate> ElementTemplates { get; } = new AFNamedCollection<AFElementTemplate>();

        internal List<AFElement> Elements { get; } = new List<AFElement>();

        internal List<AFEventFrame> EventFrames { get; } = new List<AFEventFrame>();

        internal string GetPath() => "\\\\" + SystemName + "\\" + Name;
    }
}
