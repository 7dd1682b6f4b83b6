using System;
using System.Collections.Generic;
using System.Data.Common;
using BrariVan.Core.Configuration;

namespace BrariVan.Core.DataAccess
{
    /// <summary>
    /// Access to the database and its class mappings, both read from the BrariVan.Core.DataAccess configuration.
    /// </summary>
    public class DataAccess : IDisposable
    {
        internal const string ComponentName = "BrariVan.Core.DataAccess";
        private static readonly DataAccessConfigurationManager _configurationManager = new DataAccessConfigurationManager();

        public static DataAccessConfigurationManager ConfigurationManager
        {
            get { return _configurationManager; }
        }

        /// <summary>
        /// The mapping of the class with the given full type name, from the ClassMappings section, or null when unmapped.
        /// </summary>
        public MappedClass GetMappedClass(string fullTypeName)
        {
            ConfigurationSection mappings = DataAccessConfigurationManager.GetSection("ClassMappings");
            ConfigurationSection classSection = mappings == null ? null : mappings.GetSubsection(fullTypeName);
            return classSection == null ? null : new MappedClass(classSection);
        }

        public void Dispose()
        {
        }
    }

    public static class DataAccessFactory
    {
        public static DataAccess GetInstance()
        {
            return new DataAccess();
        }
    }

    public class DataAccessConfigurationManager
    {
        internal DataAccessConfigurationManager() { }

        public ConnectionInformationConfiguration ConnectionInformationConfiguration
        {
            get { return new ConnectionInformationConfiguration(GetSection("ConnectionInformation")); }
        }

        internal static ConfigurationSection GetSection(string name)
        {
            ConfigurationSection root = RampComponentConfiguration.GetComponentConfiguration(DataAccess.ComponentName);
            return root == null ? null : root.GetSubsection(name);
        }
    }

    /// <summary>
    /// The configured connections; Search is the one the search component reads.
    /// </summary>
    public class ConnectionInformationConfiguration : IDisposable
    {
        private ConfigurationSection _section;

        internal ConnectionInformationConfiguration(ConfigurationSection section)
        {
            _section = section;
        }

        public ConnectionInformation Search
        {
            get { return new ConnectionInformation(_section.GetSubsection("Search")); }
        }

        public void Dispose()
        {
            _section = null;
        }
    }

    /// <summary>
    /// A connection string and the ADO.NET provider factory (an assembly-qualified type name with a static
    /// Instance field) that its connections are made with.
    /// </summary>
    public class ConnectionInformation
    {
        internal ConnectionInformation(ConfigurationSection section)
        {
            ConnectionString = section.GetStringParameter("ConnectionString").Value;
            ProviderFactory = section.GetStringParameter("ProviderFactory").Value;
        }

        public string ConnectionString { get; private set; }
        public string ProviderFactory { get; private set; }

        /// <summary>
        /// Opens a connection of the configured provider; the given connection string replaces the configured one.
        /// </summary>
        public DbConnection OpenConnection(string connectionString)
        {
            Type factoryType = Type.GetType(ProviderFactory, true);
            DbProviderFactory factory = (DbProviderFactory)factoryType.GetField("Instance").GetValue(null);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString ?? ConnectionString;
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// A class mapped to a table: TableName and IdentifierProperty are parameters of its section, and its
    /// Properties subsection maps each property to its column (attribute "column").
    /// </summary>
    public class MappedClass
    {
        private readonly Dictionary<string, MappedProperty> _mappedProperties = new Dictionary<string, MappedProperty>();

        internal MappedClass(ConfigurationSection section)
        {
            TableName = section.GetStringParameter("TableName").Value;
            foreach (ConfigurationParameter parameter in section.GetSubsection("Properties").GetParameters().Values)
            {
                ParameterAttribute column = ((StringConfigurationParameter)parameter).GetAttribute("column");
                _mappedProperties[parameter.Name] = new MappedProperty(parameter.Name, column == null ? null : column.Value);
            }
            IdentifierProperty = _mappedProperties[section.GetStringParameter("IdentifierProperty").Value];
        }

        public string TableName { get; private set; }
        public MappedProperty IdentifierProperty { get; private set; }

        public Dictionary<string, MappedProperty> MappedProperties
        {
            get { return _mappedProperties; }
        }
    }

    public class MappedProperty
    {
        private readonly List<string> _columns = new List<string>();

        internal MappedProperty(string name, string column)
        {
            Name = name;
            if (column != null) _columns.Add(column);
        }

        public string Name { get; private set; }

        public List<string> Columns
        {
            get { return _columns; }
        }
    }
}
