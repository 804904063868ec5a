/*
 * Holds the settings of one named SimApi instance, shows them in a property grid through the
 * component-model attributes, and persists them as XML in a file named after the instance. Save
 * validates first and only then writes the whole object. Load reads it back, restores Name from
 * the requested name and returns null on any failure, which LoadOrCreate turns into a fresh
 * default configuration. The password is kept in memory in plain form and reaches the file only
 * through EncryptedPassword, which encrypts on write and decrypts on read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class Configuration
    {
        /// <summary>
        /// Never null or empty once set through Name, which substitutes Default.
        /// </summary>
        private string _name;
        private string _elementCategory = "*";

        /// <summary>
        /// Excluded from the XML because Load sets it from the requested name. Empty or null names
        /// become Default, so an unnamed instance uses the file PIAFSimApiDefault.xml.
        /// </summary>
        [XmlIgnore]
        [Category("Instance")]
        [Description("The name of the SimApi instance.")]
        [ReadOnly(true)]
        [Browsable(false)]
        public string Name
        {
            get => _name;
            set => _name = FixName(value);
        }

        /// <summary>
        /// The leading tabs sort these settings ahead of the single-tab event frame and log
        /// categories and the untabbed Advanced settings when the grid orders categories by name.
        /// </summary>
        [Category("\t\tSettings")]
        [Description("The name or address of the PI server to connect to.")]
        [DisplayName("PI server")]
        public string PIServerName { get; set; }

        [Category("\t\tSettings")]
        [Description("The name or address of the AF server to connect to.")]
        [DisplayName("AF server")]
        public string AFServerName { get; set; }

        [Category("\t\tSettings")]
        [Description("The name of the AF database to connect to. Leave empty to use default database.")]
        [DisplayName("AF database")]
        public string AFDatabaseName { get; set; }

        [Category("\t\tSettings")]
        [Description("The category names which elements should use in order to be indexed. Separated with semicolon (;). Use asterisk (*) for all elements.")]
        [DisplayName("Element categories")]
        public string ElementCategory
        {
            get => _elementCategory;
            // Splits on semicolons, trims each part and drops empty parts, so " A ; ;B " is stored
            // as "A;B".
            set => _elementCategory = string.Join(";", (from category in value.Split(new []{';'}) select category.Trim()).Where(category => !string.IsNullOrEmpty(category)));
        }

        [Category("\t\tSettings")]
        [Description("The user name to use when connecting to the PI servers. Leave credentials blank to use the account of the calling process, typically the SIMCA-online service account.")]
        [DisplayName("User name")]
        public string UserName { get; set; }

        /// <summary>
        /// Kept out of the XML; only the encrypted form under EncryptedPassword is written.
        /// </summary>
        [XmlIgnore]
        [Category("\t\tSettings")]
        [Description("The password to use when connecting to the PI servers. Leave credentials blank to use the account of the calling process, typically the SIMCA-online service account.")]
        [DisplayName("Password")]
        [PasswordPropertyText(true)]
        public string Password { get; set; }

        /// <summary>
        /// Serialized under the element name Password. Reading it on save encrypts the current
        /// Password, and assigning it on load decrypts into Password; a value that fails to decrypt
        /// leaves Password empty.
        /// </summary>
        [XmlElement("Password")]
        [Browsable(false)]
        // ReSharper disable once UnusedMember.Global
        public string EncryptedPassword
        {
            get => EncryptPassword(Password);
            set => Password = DecryptPassword(value);
        }
        
        [Category("Advanced settings")]
        [Description("For element attributes associated to a PIPoint, set to ReadUsingPIPoint to read using the PIPoint, otherwise they will be read using the Attribute.")]
        [DisplayName("PIPoint attribute control")]
        public PIPointAttributeControl PIPointAttributeControl { get; set; }

        /// <summary>
        /// Empty input gives an empty string without encrypting, and any exception also yields an
        /// empty string, so a password that cannot be encrypted is saved as blank.
        /// </summary>
        private static string EncryptPassword(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? "" : new SimplerAES().Encrypt(value);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Mirrors EncryptPassword: empty or undecryptable input becomes an empty password instead
        /// of making Load fail.
        /// </summary>
        private static string DecryptPassword(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? "" : new SimplerAES().Decrypt(value);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; passing an empty name sets Name to
        /// Default.
        /// </summary>
        public Configuration() : this("")
        {
            
        }

        #region Event frames

        /// <summary>
        /// This list is get-only, so XmlSerializer fills it on load by adding items to the existing
        /// instance. Node names here must be unique together with those in
        /// EventFrameFilterByCategories.
        /// </summary>
        [Category("\tEvent frame filters")]
        [Description("Named nodes that filter event frames using reference elements, event frame name, template and attributes.")]
        [DisplayName("By attribute")]
        [Editor(typeof(MyCollectionEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(NodeCollectionNameConverter<EventFrameFilterByAttribute>))]
        // ReSharper disable once CollectionNeverUpdated.Global
        public List<EventFrameFilterByAttribute> EventFrameFilterByAttributes { get; } = new List<EventFrameFilterByAttribute>();
        
        [Category("\tEvent frame filters")]
        [Description("Named nodes that filter event frames using reference elements, event frame name, template or category.")]
        [DisplayName("By category")]
        [Editor(typeof(MyCollectionEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(NodeCollectionNameConverter<EventFrameFilterByCategory>))]
        // ReSharper disable once CollectionNeverUpdated.Global
        public List<EventFrameFilterByCategory> EventFrameFilterByCategories { get; } = new List<EventFrameFilterByCategory>();
        
        #endregion

        #region Logging

        [Category("\tLog settings")]
        [Description("Controls how much information is written to the log file (Debug, Information, Warning, Error, Critical). Debug is helpful for troubleshooting issues with the SimApi, but increases disk usage and can affect performance negatively. Information is recommended for production use.")]
        [DisplayName("Log level")]
        public LogLevel LogLevel { get; set; } = LogLevel.Information;

        [Category("\tLog settings")]
        [Description("Controls the max size of the log file before creating a new file. Setting this to 0 means infinite size.")]
        [DisplayName("Log max size (MB)")]
        public ulong LogMaxSize { get; set; } = 10;

        #endregion
        
        [Category("Advanced settings")]
        [Description("The maximum number of elements obtained from PIAF. The SimApi log file will contain a warning if this setting needs to be changed.")]
        [DisplayName("Maximum elements per query")]
        public int MaxQueryElements { get; set; } = 50000;

        [Category("Advanced settings")]
        [Description("The maximum number of event frames obtained from PIAF. The SimApi log file will contain a warning if this setting needs to be changed.")]
        [DisplayName("Maximum event frames per query")]
        public int MaxQueryEventFrames { get; set; } = 50000;
        
        [Category("Advanced settings")]
        [Description("Use this to tweak the end time used for EventFrame searches. Default value is \"*+1m\", one minute in the future according to the PI Server.")]
        [DisplayName("Future end time placeholder")]
        public string EventFrameSearchFutureEndTimePlaceholder { get; set; } = "*+1m";
        
        [Category("Advanced settings")]
        [Description("Set to IndependentCache to force the creation of an independent collection of PISystems for this SimApi instance with a separate cache.")]
        [DisplayName("PISystems cache control")]
        public PISystemsCacheControl PISystemsCacheControl { get; set; } = PISystemsCacheControl.IndependentCache;

        /// <summary>
        /// Property initializers run before this body, so a new configuration starts with the
        /// defaults shown above.
        /// </summary>
        public Configuration(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Validate throws before the file is opened, so an invalid configuration never truncates
        /// the existing file; on success, FileMode.Create replaces the whole file.
        /// </summary>
        public void Save()
        {
            Validate();
            var serializer = new XmlSerializer(typeof(Configuration));
            using (var file = new FileStream(GetConfigurationFilePath(Name), FileMode.Create))
            using (var output = new StreamWriter(file, new UTF8Encoding()))
                serializer.Serialize(output, this);
        }

        /// <summary>
        /// The file name goes through FixName, so a null or empty name loads the Default file. Any
        /// exception, such as a missing file or malformed XML, gives null.
        /// </summary>
        public static Configuration Load(string name)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Configuration));
                using (var file = new FileStream(GetConfigurationFilePath(FixName(name)), FileMode.Open))
                using (var input = new StreamReader(file))
                {
                    var result = (Configuration)serializer.Deserialize(input);
                    // Name is excluded from the XML, so it is restored here; the setter applies
                    // FixName again.
                    result.Name = name;
                    return result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Configuration LoadOrCreate(string name)
        {
            // A missing or unreadable file yields a configuration with default settings under the
            // given name, which is not written until Save is called.
            return Load(name) ?? new Configuration(name);
        }

        private static string FixName(string name)
        {
            return string.IsNullOrEmpty(name) ? "Default" : name;
        }

        private static string GetConfigurationFilePath(string name)
        {
            // For example, the name Default maps to PIAFSimApiDefault.xml, located by
            // Misc.GetFilePath.
            return Misc.GetFilePath("PIAFSimApi" + name + ".xml");
        }

        public static string GetLogFilePath(string name)
        {
            return Misc.GetLogFilePath(name);
        }

        /// <summary>
        /// Lists the connection and log settings for display; the password is left out and an empty
        /// user name is shown as the process account.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append($"Name: {Name}\n");
            builder.Append($"PIServerName: {PIServerName}\n");
            builder.Append($"AFServerName: {AFServerName}\n");
            builder.Append($"AFDatabaseName: {AFDatabaseName}\n");
            builder.Append($"ElementCategory: {ElementCategory}\n");
            
            builder.Append($"LogLevel: {LogLevel}\n");
            builder.Append($"LogMaxSize: {LogMaxSize}\n");
            
            builder.Append($"UserName: {(string.IsNullOrEmpty(UserName) ? "<current process user account>" : UserName)}");

            return builder.ToString();
        }

        /// <summary>
        /// Checks run in order: the two query limits throw at once, then all filter problems are
        /// gathered so a single exception reports every kind found.
        /// </summary>
        private void Validate()
        {
            if (MaxQueryElements < 1)
                throw new Exception("Maximum elements per query must be 1 or higher");

            if (MaxQueryEventFrames < 1)
                throw new Exception("Maximum event frames per query must be 1 or higher");


            // One set spans both filter lists, so a name used by both a category filter and an
            // attribute filter also counts as a duplicate.
            var nodeNames = new HashSet<string>();
            var duplicateNodeNames = false;
            var invalidNodeConfigCategoryMsg = "";
            var invalidNodeConfigCategoryMsgIssue = false;
            foreach (var n in EventFrameFilterByCategories)
            {
                // Verify that no node name is duplicated
                if (!nodeNames.Add(n.NodeName))
                    duplicateNodeNames = true;

                // A category filter only needs a node name.
                invalidNodeConfigCategoryMsgIssue = invalidNodeConfigCategoryMsgIssue ||
                                                    string.IsNullOrEmpty(n.NodeName);
            }
            if (invalidNodeConfigCategoryMsgIssue)
                invalidNodeConfigCategoryMsg = "\n> Some filters by category does not have all required field filled in.";

            var invalidNodeConfigAttributeMsgIssue = false;
            var invalidNodeConfigAttributeMsg = "";
            foreach (var n in EventFrameFilterByAttributes)
            {
                // Verify that no node name is duplicated
                if (!nodeNames.Add(n.NodeName))
                    duplicateNodeNames = true;

                invalidNodeConfigAttributeMsgIssue = invalidNodeConfigAttributeMsgIssue || string.IsNullOrEmpty(n.NodeName);
                invalidNodeConfigAttributeMsgIssue = invalidNodeConfigAttributeMsgIssue ||
                                                     string.IsNullOrEmpty(n.EventFrameTemplateName);
                // An attribute filter needs a node name, a template name and at least one
                // attribute condition.
                invalidNodeConfigAttributeMsgIssue = invalidNodeConfigAttributeMsgIssue || n.Attributes.Count == 0;

                //validate the attribute path and comparison operators and compare values
                var isNodeAttributeConditionFilterMissingValue = false;
                // Each condition needs a path, a non-negative operator and a compare value; a gap
                // in any one of them marks the attribute filters as incomplete.
                foreach (var na in n.Attributes)
                {
                    isNodeAttributeConditionFilterMissingValue = isNodeAttributeConditionFilterMissingValue ||
                                                       string.IsNullOrEmpty(na.AttributePath);
                    isNodeAttributeConditionFilterMissingValue = isNodeAttributeConditionFilterMissingValue ||
                                                       na.Operator < 0;
                    isNodeAttributeConditionFilterMissingValue = isNodeAttributeConditionFilterMissingValue ||
                                                       string.IsNullOrEmpty(na.CompareValue);
                }

                invalidNodeConfigAttributeMsgIssue |=
                    isNodeAttributeConditionFilterMissingValue;
            }

            if (invalidNodeConfigAttributeMsgIssue)
                invalidNodeConfigAttributeMsg = "\n> Some filters by attribute does not have all required field filled in.";

            var duplicateNodeNamesMsg = "";
            if (duplicateNodeNames)
            {
                duplicateNodeNamesMsg = "\n> Event Frame filter node names are not unique.";
            }

            // Messages for absent issues stay empty, so the exception text lists only the problems
            // found.
            if (invalidNodeConfigCategoryMsgIssue ||
                invalidNodeConfigAttributeMsgIssue || 
                duplicateNodeNames)
            {
                throw new Exception(
                    $"Errors were found in the configuration.\n{invalidNodeConfigCategoryMsg}{invalidNodeConfigAttributeMsg}{duplicateNodeNamesMsg}\n\nAll properties marked with an asterisk (*) are required.");
            }
        }
    }
}
