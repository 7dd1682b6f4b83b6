/*
 * Loads, edits and saves a component's configuration as a tree of named sections, holding string
 * parameters with extra attributes and string-list parameters, mapped to and from XML elements
 * named Section, Parameter, List and Item. RampComponentConfiguration turns a component name and
 * snapshot suffix into a file path, and serializes every read and write in this process through
 * one lock. ConfigurationDataHandler reads the working or remote snapshot when it is constructed,
 * and ConfigurationUpdateFlags records which settings changed. SaveChanges rereads that snapshot,
 * lets the subclass write the flagged settings into the fresh copy, saves it, and clears the
 * flags. ComponentDeploymentSpec reads one component's subsection of the deployment profile, and
 * the error code and exception report failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Core.Configuration
{
    [Serializable]
    public abstract class ConfigurationParameter
    {
        protected ConfigurationParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [Serializable]
    public class ParameterAttribute
    {
        public ParameterAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A parameter with a string value and attributes of its own, e.g. &lt;Parameter name="T" value="" primaryKey="Id"/&gt;.
    /// </summary>
    [Serializable]
    public class StringConfigurationParameter : ConfigurationParameter
    {
        /// <summary>
        /// Holds attributes other than name and value, keyed by attribute name; FromXml fills them
        /// and ToXml writes them back, so they survive a load and save.
        /// </summary>
        private readonly Dictionary<string, ParameterAttribute> _attributes = new Dictionary<string, ParameterAttribute>();

        public StringConfigurationParameter(string name, string value) : base(name)
        {
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>
        /// The named attribute, or null when absent.
        /// </summary>
        public ParameterAttribute GetAttribute(string name)
        {
            ParameterAttribute attribute;
            // Like any Dictionary lookup, a null name throws ArgumentNullException instead of
            // returning null.
            _attributes.TryGetValue(name, out attribute);
            return attribute;
        }

        /// <summary>
        /// Internal and mutable so the XML reader can add entries; outside the assembly, only
        /// GetAttribute reads them.
        /// </summary>
        internal Dictionary<string, ParameterAttribute> Attributes
        {
            get { return _attributes; }
        }
    }

    /// <summary>
    /// A parameter holding a list of strings, e.g. &lt;List name="Searches"&gt;&lt;Item&gt;A&lt;/Item&gt;&lt;/List&gt;.
    /// </summary>
    [Serializable]
    public class ListConfigurationParameter : ConfigurationParameter
    {
        /// <summary>
        /// The reference is readonly but the contents are not: items are added through Value, as
        /// FromXml does.
        /// </summary>
        private readonly List<string> _value = new List<string>();

        public ListConfigurationParameter(string name) : base(name) { }

        public List<string> Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Parameters of a section by name, in the order of the configuration file.
    /// </summary>
    [Serializable]
    public class ConfigurationParametersDictionary : Dictionary<string, ConfigurationParameter>
    {
        public ConfigurationParametersDictionary() { }

        /// <summary>
        /// Dictionary implements ISerializable, so this constructor is needed for a serialized
        /// instance to be deserialized.
        /// </summary>
        protected ConfigurationParametersDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A named section of a component's configuration, with parameters and subsections.
    /// </summary>
    [Serializable]
    public class ConfigurationSection
    {
        /// <summary>
        /// FromXml and ToXml both use these names, so a saved file loads again only while the two
        /// agree.
        /// </summary>
        private const string SectionElement = "Section";
        private const string ParameterElement = "Parameter";
        private const string ListElement = "List";
        private const string ItemElement = "Item";
        private const string NameAttribute = "name";
        private const string ValueAttribute = "value";

        /// <summary>
        /// Keyed by parameter name, so a later element with the same name replaces an earlier one
        /// during reading.
        /// </summary>
        private readonly ConfigurationParametersDictionary _parameters = new ConfigurationParametersDictionary();
        /// <summary>
        /// Kept in file order and written back in that order; duplicate names are kept, but
        /// GetSubsection returns only the first match.
        /// </summary>
        private readonly List<ConfigurationSection> _subsections = new List<ConfigurationSection>();

        public ConfigurationSection(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The named subsection, or null when absent.
        /// </summary>
        public ConfigurationSection GetSubsection(string name)
        {
            return _subsections.Find(section => section.Name == name);
        }

        /// <summary>
        /// The named parameter, or null when absent.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            ConfigurationParameter parameter;
            _parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        public StringConfigurationParameter GetStringParameter(string name)
        {
            // Returns null both when the name is absent and when it names a list parameter.
            return GetParameter(name) as StringConfigurationParameter;
        }

        public ConfigurationParametersDictionary GetParameters()
        {
            // Returns the live dictionary, not a copy, so changes made through it change this
            // section.
            return _parameters;
        }

        /// <summary>
        /// Sets the string value of the named parameter, adding the parameter when absent.
        /// </summary>
        public void SetParameterValue(string name, object value)
        {
            StringConfigurationParameter parameter = GetStringParameter(name);
            // A list parameter with this name also yields null above, so it is replaced by a new
            // string parameter under the same key.
            if (parameter == null)
            {
                parameter = new StringConfigurationParameter(name, null);
                _parameters[name] = parameter;
            }
            // Stored as text through ToString; for example, 5 becomes "5" and true becomes "True".
            // Null clears the value, so ToXml omits the value attribute.
            parameter.Value = value == null ? null : value.ToString();
        }

        /// <summary>
        /// Gives every string parameter of this section and its subsections the value it has in
        /// <paramref name="source"/>, and returns the names of the parameters set.
        /// </summary>
        internal void CopyValuesFrom(ConfigurationSection source, ICollection<string> namesSet)
        {
            foreach (ConfigurationParameter sourceParameter in source._parameters.Values)
            {
                StringConfigurationParameter parameter = GetStringParameter(sourceParameter.Name);
                StringConfigurationParameter sourceString = sourceParameter as StringConfigurationParameter;
                // Copies only parameters that are strings on both sides; names found only in the
                // source are not added, and list parameters are skipped.
                if (parameter == null || sourceString == null) continue;
                parameter.Value = sourceString.Value;
                // Names are not qualified by section, so the same name can be added more than once
                // when several subsections share it.
                namesSet.Add(parameter.Name);
            }
            foreach (ConfigurationSection sourceSubsection in source._subsections)
            {
                ConfigurationSection subsection = GetSubsection(sourceSubsection.Name);
                // Subsections are matched by name at each level, so a source subsection absent
                // here is ignored along with its whole subtree.
                if (subsection != null) subsection.CopyValuesFrom(sourceSubsection, namesSet);
            }
        }

        /// <summary>
        /// Builds the tree recursively. GetAttribute returns an empty string for a missing name
        /// attribute, so an unnamed element gives a section or parameter named "".
        /// </summary>
        internal static ConfigurationSection FromXml(XmlElement element)
        {
            ConfigurationSection section = new ConfigurationSection(element.GetAttribute(NameAttribute));
            // SelectNodes("*") yields only child elements, so text and comments are skipped;
            // elements with other names are ignored as well.
            foreach (XmlElement child in element.SelectNodes("*"))
            {
                string name = child.GetAttribute(NameAttribute);
                if (child.Name == SectionElement)
                {
                    section._subsections.Add(FromXml(child));
                }
                else if (child.Name == ListElement)
                {
                    ListConfigurationParameter list = new ListConfigurationParameter(name);
                    // Reads only direct Item children; InnerText also includes the text of any
                    // elements nested inside an item.
                    foreach (XmlElement item in child.SelectNodes(ItemElement)) list.Value.Add(item.InnerText);
                    section._parameters[name] = list;
                }
                else if (child.Name == ParameterElement)
                {
                    // HasAttribute separates a missing value (null) from value="" (empty string);
                    // ToXml keeps the difference by leaving the attribute out for null.
                    StringConfigurationParameter parameter = new StringConfigurationParameter(name, child.HasAttribute(ValueAttribute) ? child.GetAttribute(ValueAttribute) : null);
                    foreach (XmlAttribute attribute in child.Attributes)
                    {
                        // Name and value are already held in Name and Value, so only the remaining
                        // attributes go into the dictionary.
                        if (attribute.Name != NameAttribute && attribute.Name != ValueAttribute)
                            parameter.Attributes[attribute.Name] = new ParameterAttribute(attribute.Name, attribute.Value);
                    }
                    section._parameters[name] = parameter;
                }
            }
            return section;
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            // The element is always named Section, whatever root element the file had when it was
            // read.
            XmlElement element = document.CreateElement(SectionElement);
            element.SetAttribute(NameAttribute, Name);
            foreach (ConfigurationParameter parameter in _parameters.Values)
            {
                ListConfigurationParameter list = parameter as ListConfigurationParameter;
                // Any parameter that is not a list is cast to a string parameter below, so the
                // dictionary must hold only these two kinds.
                XmlElement child = document.CreateElement(list != null ? ListElement : ParameterElement);
                child.SetAttribute(NameAttribute, parameter.Name);
                if (list != null)
                {
                    foreach (string item in list.Value) child.AppendChild(document.CreateElement(ItemElement)).InnerText = item;
                }
                else
                {
                    StringConfigurationParameter stringParameter = (StringConfigurationParameter)parameter;
                    if (stringParameter.Value != null) child.SetAttribute(ValueAttribute, stringParameter.Value);
                    foreach (ParameterAttribute attribute in stringParameter.Attributes.Values) child.SetAttribute(attribute.Name, attribute.Value);
                }
                element.AppendChild(child);
            }
            // Subsections are written after all parameters, so parameters and sections that were
            // interleaved in the file come out regrouped.
            foreach (ConfigurationSection subsection in _subsections) element.AppendChild(subsection.ToXml(document));
            return element;
        }
    }

    /// <summary>
    /// Reads and saves the configuration snapshots of a component: one XML file per component and snapshot in the
    /// application's base directory, e.g. BrariVan.Core.Search.config, BrariVan.Core.Search.Default.config and
    /// BrariVan.Core.Search.Remote.config.
    /// </summary>
    public static class RampComponentConfiguration
    {
        /// <summary>
        /// These suffixes go between the component name and ".config"; the working snapshot uses an
        /// empty suffix.
        /// </summary>
        private const string DefaultSnapshot = ".Default";
        private const string RemoteSnapshot = ".Remote";
        /// <summary>
        /// One lock covers every component and snapshot, so reads and saves in this process never
        /// overlap; it does not coordinate with other processes.
        /// </summary>
        private static readonly object FileLock = new object();

        public static ConfigurationSection GetComponentConfiguration(string componentName)
        {
            return Load(componentName, "");
        }

        public static ConfigurationSection GetComponentRemoteConfiguration(string componentName)
        {
            return Load(componentName, RemoteSnapshot);
        }

        public static ConfigurationSection GetComponentConfigurationDefault(string componentName)
        {
            return Load(componentName, DefaultSnapshot);
        }

        public static void SaveComponentConfiguration(string componentName, ConfigurationSection section)
        {
            Save(componentName, "", section);
        }

        public static void SaveComponentRemoteConfiguration(string componentName, ConfigurationSection section)
        {
            Save(componentName, RemoteSnapshot, section);
        }

        private static string GetPath(string componentName, string snapshot)
        {
            // BaseDirectory is the application's base directory, not the current working
            // directory, so the files are found wherever the process is started from.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, componentName + snapshot + ".config");
        }

        /// <summary>
        /// The snapshot's root section, or null when the snapshot has no file.
        /// </summary>
        private static ConfigurationSection Load(string componentName, string snapshot)
        {
            string path = GetPath(componentName, snapshot);
            lock (FileLock)
            {
                // The existence check runs inside the lock, so a save in this process cannot come
                // between the check and the load.
                if (!File.Exists(path)) return null;
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(path);
                    return ConfigurationSection.FromXml(document.DocumentElement);
                }
                catch (XmlException e)
                {
                    // Only XML parse errors are wrapped, with the path prepended; for example, the
                    // message becomes "Configuration bootstrap error: <path>: <parser message>".
                    // I/O errors propagate unchanged.
                    throw new ConfigurationException(e, ConfigurationErrorCode.ConfigurationBoostrapError, path + ": " + e.Message);
                }
            }
        }

        private static void Save(string componentName, string snapshot, ConfigurationSection section)
        {
            // The document is built outside the lock, and only the file write is serialized; the
            // whole file is replaced by the section tree.
            XmlDocument document = new XmlDocument();
            document.AppendChild(section.ToXml(document));
            lock (FileLock)
            {
                document.Save(GetPath(componentName, snapshot));
            }
        }
    }

    /// <summary>
    /// Settings whose setters raise a flag by name; a name never raised reads false.
    /// </summary>
    [Serializable]
    public class ConfigurationUpdateFlags
    {
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();

        public bool this[string name]
        {
            get
            {
                bool raised;
                return _flags.TryGetValue(name, out raised) && raised;
            }
            // Setting false stores the flag rather than removing it; the getter treats a false
            // flag and a missing name the same way.
            set { _flags[name] = value; }
        }

        /// <summary>
        /// SaveChanges calls this after the file is written, so the flags describe only the changes
        /// made since the last save.
        /// </summary>
        internal void Clear()
        {
            _flags.Clear();
        }
    }

    /// <summary>
    /// Reads a component's configuration and saves the settings that were changed through it.
    /// </summary>
    [Serializable]
    public abstract class ConfigurationDataHandler
    {
        private readonly string _componentName;
        private readonly bool _accessServiceConfiguration;
        /// <summary>
        /// Created once and never replaced, so references returned by the property stay valid
        /// across saves.
        /// </summary>
        private readonly ConfigurationUpdateFlags _configurationUpdateFlags = new ConfigurationUpdateFlags();

        protected ConfigurationDataHandler(string componentName) : this(componentName, false) { }

        /// <param name="accessServiceConfiguration">true to read and save the remote snapshot.</param>
        protected ConfigurationDataHandler(string componentName, bool accessServiceConfiguration)
        {
            _componentName = componentName;
            _accessServiceConfiguration = accessServiceConfiguration;
            // Read only here and never refreshed; it is null when the snapshot file does not
            // exist.
            ComponentRootSection = ReadLatestRootSection();
        }

        public ConfigurationSection ComponentRootSection { get; private set; }

        public bool AccessServiceConfiguration
        {
            get { return _accessServiceConfiguration; }
        }

        public ConfigurationUpdateFlags ConfigurationUpdateFlags
        {
            get { return _configurationUpdateFlags; }
        }

        /// <summary>
        /// A handler holding the default snapshot's values.
        /// </summary>
        public abstract ConfigurationDataHandler GetDefaultValues();

        /// <summary>
        /// Writes the settings whose update flags are raised into the latest root section.
        /// </summary>
        protected abstract void SaveChangesCore(ConfigurationSection latestComponentRootSection);

        /// <summary>
        /// This handler's values become the default snapshot's, each raising its update flag so that SaveChanges writes it.
        /// </summary>
        public void RestoreDefaultValues()
        {
            ConfigurationSection defaults = RampComponentConfiguration.GetComponentConfigurationDefault(_componentName);
            // When there is no default snapshot, values and flags stay unchanged.
            if (defaults == null) return;
            List<string> namesSet = new List<string>();
            // Calls into ComponentRootSection, so the working or remote snapshot file must have
            // existed at construction. Only names already present there receive default values.
            ComponentRootSection.CopyValuesFrom(defaults, namesSet);
            // Flags are raised by bare parameter name, so a name shared by several sections raises
            // a single flag.
            foreach (string name in namesSet) _configurationUpdateFlags[name] = true;
        }

        /// <summary>
        /// Reads the latest root section, lets SaveChangesCore write the changed settings into it, and saves it.
        /// </summary>
        public void SaveChanges()
        {
            // Rereading the file keeps settings that others changed since construction, unless
            // their flags are raised here. The file must exist, because the section read here is
            // passed on and saved.
            ConfigurationSection latest = ReadLatestRootSection();
            SaveChangesCore(latest);
            // Saves to the same snapshot it reads from, remote or working; the default snapshot is
            // never written here.
            if (_accessServiceConfiguration)
                RampComponentConfiguration.SaveComponentRemoteConfiguration(_componentName, latest);
            else
                RampComponentConfiguration.SaveComponentConfiguration(_componentName, latest);
            // Reached only after a successful save; if an exception is thrown, the flags stay
            // raised so a later call writes them again.
            _configurationUpdateFlags.Clear();
        }

        private ConfigurationSection ReadLatestRootSection()
        {
            return _accessServiceConfiguration
                ? RampComponentConfiguration.GetComponentRemoteConfiguration(_componentName)
                : RampComponentConfiguration.GetComponentConfiguration(_componentName);
        }
    }

    /// <summary>
    /// How a component is deployed, read from its section of the deployment profile (DeploymentProfile.config).
    /// </summary>
    public class ComponentDeploymentSpec
    {
        private const string DeploymentProfileName = "DeploymentProfile";

        public ComponentDeploymentSpec(string componentName)
        {
            ConfigurationSection profile = RampComponentConfiguration.GetComponentConfiguration(DeploymentProfileName);
            ConfigurationSection section = profile == null ? null : profile.GetSubsection(componentName);
            // A missing profile file and a missing subsection fail the same way, with the message
            // "Configuration bootstrap error: No deployment profile for " followed by the
            // component name.
            if (section == null) throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "No deployment profile for " + componentName);
            // Missing entries, and entries that are lists, give null rather than an error.
            ImplementationClass = GetValue(section, "ImplementationClass");
            InstanceType = GetValue(section, "InstanceType");
            ObserverClass = GetValue(section, "ObserverClass");
        }

        public string ImplementationClass { get; private set; }
        public string InstanceType { get; private set; }
        public string ObserverClass { get; private set; }

        private static string GetValue(ConfigurationSection section, string name)
        {
            StringConfigurationParameter parameter = section.GetStringParameter(name);
            return parameter == null ? null : parameter.Value;
        }
    }

    /// <summary>
    /// Configuration of a component beyond its own sections.
    /// </summary>
    public class OtherComponentConfiguration
    {
        private readonly string _componentName;

        public OtherComponentConfiguration(string componentName)
        {
            _componentName = componentName;
        }
    }

    [Serializable]
    public sealed class ConfigurationErrorCode : ErrorCode
    {
        /// <summary>
        /// Private, so the only codes of this type are the static fields declared here.
        /// </summary>
        private ConfigurationErrorCode(string code) : base(code) { }

        /// <summary>
        /// ErrorCode.DefaultErrorMessage finds this text by matching the code string to this field;
        /// BaseException fills {0} with the first parameter.
        /// </summary>
        [DefaultErrorMessage("Configuration bootstrap error: {0}")]
        public static readonly ConfigurationErrorCode ConfigurationBoostrapError = new ConfigurationErrorCode("Core.Configuration.001");
    }

    [Serializable]
    public class ConfigurationException : BaseException
    {
        public ConfigurationException(ErrorCode code, params object[] parameters) : base(code, parameters) { }

        public ConfigurationException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }

        /// <summary>
        /// Exceptions are ISerializable, so this constructor is needed for deserialization.
        /// </summary>
        protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
