/*
 * Checks the search component's configuration, read through Search.ConfigurationManager from the
 * sample BrariVan.Core.Search.config. It covers reading, saving and restoring the General
 * settings, reading the remote snapshot, parsing search definitions, and the messages given for
 * bad data. Tests that change the file do so inside a ConfigurationFile, so the sample text is
 * written back when the using block ends. The assertions made after each Save only pass if the
 * manager reflects the file as it was just saved.
 */
using System.Xml.Linq;
using BrariVan.Core.DataAccess;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void GeneralSettingsAreSavedAndRestoredToDefaults()
        {
            using (new ConfigurationFile("BrariVan.Core.Search.config"))
            {
                GeneralConfiguration general = Search.ConfigurationManager.General;
                Assert.Equal("Index", general.DatabaseIndexLocation);
                Assert.Equal(999, general.MaxResultsToReturn);
                Assert.Equal(0, general.DevelopmentNumRowsToIndex);
                Assert.False(general.DevelopmentEnablePerformanceCounters);
                Assert.Equal(200, general.IncrementalIndexBlockSize);
                Assert.Equal(1000, general.FullIndexBlockSize);
                // The index connection string is expected to equal the Search connection string
                // from the DataAccess configuration; it is not changed or saved below.
                Assert.Equal(DataAccess.DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Search.ConnectionString, general.IndexConnectionString);

                general.DatabaseIndexLocation = "OtherIndex";
                general.MaxResultsToReturn = 10;
                general.DevelopmentNumRowsToIndex = 5;
                general.DevelopmentEnablePerformanceCounters = true;
                general.IncrementalIndexBlockSize = 20;
                general.FullIndexBlockSize = 30;
                // SaveChanges writes the six changed values to the file, and the next read of
                // General must give every one of them back.
                general.SaveChanges();

                GeneralConfiguration saved = Search.ConfigurationManager.General;
                Assert.Equal("OtherIndex", saved.DatabaseIndexLocation);
                Assert.Equal(10, saved.MaxResultsToReturn);
                Assert.Equal(5, saved.DevelopmentNumRowsToIndex);
                Assert.True(saved.DevelopmentEnablePerformanceCounters);
                Assert.Equal(20, saved.IncrementalIndexBlockSize);
                Assert.Equal(30, saved.FullIndexBlockSize);
                // Searches are kept when the General section is saved.
                Assert.NotNull(Search.ConfigurationManager.SearchDefinitions.SearchDefinitions["Inventory"]);

                // GetDefaultValues gives a configuration that holds the defaults. These match the
                // values the sample file starts with, so saving it brings MaxResultsToReturn back
                // to 999 and DevelopmentEnablePerformanceCounters back to false.
                GeneralConfiguration defaults = (GeneralConfiguration)saved.GetDefaultValues();
                Assert.Equal("Index", defaults.DatabaseIndexLocation);
                Assert.Equal(1000, defaults.FullIndexBlockSize);
                defaults.SaveChanges();
                Assert.Equal(999, Search.ConfigurationManager.General.MaxResultsToReturn);
                Assert.False(Search.ConfigurationManager.General.DevelopmentEnablePerformanceCounters);
            }
        }

        [Fact]
        public void GeneralRemoteReadsTheRemoteSnapshot()
        {
            // GeneralRemote gives values (RemoteIndex, 500, 100) that differ from the local
            // General section, and the test needs no file change to read them.
            GeneralConfiguration remote = Search.ConfigurationManager.GeneralRemote;
            Assert.Equal("RemoteIndex", remote.DatabaseIndexLocation);
            Assert.Equal(500, remote.MaxResultsToReturn);
            Assert.Equal(100, remote.IncrementalIndexBlockSize);
        }

        [Fact]
        public void InvalidPerformanceCountersSettingIsAConfigurationError()
        {
            using (ConfigurationFile file = new ConfigurationFile("BrariVan.Core.Search.config"))
            {
                // A DevelopmentEnablePerformanceCounters parameter with the value yes is not a
                // boolean, so reading the setting must throw a SearchException whose message names
                // the setting.
                file.Section("General").Add(new XElement("Parameter", new XAttribute("name", "DevelopmentEnablePerformanceCounters"), new XAttribute("value", "yes")));
                file.Save();
                SearchException error = Assert.Throws<SearchException>(() => Search.ConfigurationManager.General.DevelopmentEnablePerformanceCounters);
                Assert.Equal("Invalid configuration data: DevelopmentEnablePerformanceCounters.", error.Message);
            }
        }

        [Fact]
        public void SearchDefinitionsAreParsed()
        {
            SearchDefinitionCollection definitions = Search.ConfigurationManager.SearchDefinitions.SearchDefinitions;
            Assert.Equal(new[] { "Inventory", "Tickets" }, definitions.ConvertAll(d => d.Name));
            SearchTableDefinition workstat = definitions["Inventory"].SearchTableDefinitions[0];
            Assert.Equal("WORKSTAT", workstat.TableName);
            Assert.Equal("WS_NUM", workstat.PrimaryKeyColumnName);
            // Columns keep their configured order, and LocalizedColumns is an empty list rather
            // than null when a table has none.
            Assert.Equal(new[] { "WS_NAME", "MODEL", "LOCATION" }, workstat.Columns);
            Assert.Empty(workstat.LocalizedColumns);
            SearchDefinition tickets = definitions["Tickets"];
            // Tickets includes Inventory by name, but ContainsDatabaseTable looks only at Tickets'
            // own tables, so WORKSTAT, which comes from Inventory, is not counted.
            Assert.Equal(new[] { "Inventory" }, tickets.IncludedSearches);
            Assert.Equal(new[] { "CATEGORY" }, tickets.SearchTableDefinitions[0].LocalizedColumns);
            Assert.True(tickets.ContainsDatabaseTable("TICKET"));
            Assert.False(tickets.ContainsDatabaseTable("WORKSTAT"));
            // The indexer returns null for an unknown name instead of throwing.
            Assert.Null(definitions["Nowhere"]);
        }

        [Fact]
        public void MalformedSearchDefinitionsAreConfigurationErrors()
        {
            using (ConfigurationFile file = new ConfigurationFile("BrariVan.Core.Search.config"))
            {
                // Each step below adds one more piece of a Users definition and saves. Each
                // message therefore shows the first check that the still-incomplete definition
                // fails: a listed name with no section, then a section with no Tables, then a
                // table parameter that is not in the expected form.
                XElement searches = file.Section("SearchDefinitions");
                searches.Element("List").Add(new XElement("Item", "Users"));
                file.Save();
                Assert.Equal("Search Configuration error: No Search definition found for Users.", ReadDefinitionsError());

                searches.Add(new XElement("Section", new XAttribute("name", "Users")));
                file.Save();
                Assert.Equal("Search Configuration error: Invalid Search Definition: No Tables section for Users.", ReadDefinitionsError());

                // The USERS parameter carries only a columns attribute, and the expected error
                // names it as Users:USERS.
                file.Section("SearchDefinitions", "Users").Add(new XElement("Section", new XAttribute("name", "Tables"),
                    new XElement("Parameter", new XAttribute("name", "USERS"), new XAttribute("columns", "NAME"))));
                file.Save();
                Assert.Equal("Search Configuration error: Malformed Search configuration for Users:USERS.", ReadDefinitionsError());
            }
        }

        private static string ReadDefinitionsError()
        {
            // The lambda returns the SearchDefinitions value, so reading it is what must throw;
            // the message is handed back for comparison.
            return Assert.Throws<SearchException>(() => Search.ConfigurationManager.SearchDefinitions).Message;
        }
    }
}
