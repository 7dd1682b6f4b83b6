/*
 * Builds the collection of search definitions from the "SearchDefinitions" configuration
 * subsection as soon as an instance is constructed. The "Searches" list names the searches in
 * order. Each named subsection supplies an optional IncludedSearches list and a required Tables
 * subsection, in which every parameter is a table whose attributes become a SearchTableDefinition.
 * Missing sections and malformed table entries raise SearchException, so a bad configuration fails
 * at construction. Saving writes nothing back for this section.
 */
using System;
using BrariVan.Core.Configuration;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Provides information about the collection of SearchDefinitions
    /// that are defined for Search.
    /// </summary>
	[Serializable]
    public class SearchDefinitionsConfiguration : ConfigurationDataHandler, IDisposable
	{
        private ConfigurationSection _searchDefinitionsConfigurationSection;
		/// <summary>
		/// Returns the live collection, which Dispose later empties and sets to null.
		/// </summary>
		public SearchDefinitionCollection SearchDefinitions
        {
            get
            {
                return this._searchDefinitions;
            }
        }
        private SearchDefinitionCollection _searchDefinitions = new SearchDefinitionCollection();
		/// <summary>
		/// The subsection has to be assigned before InitializeConfigurationInformation runs,
		/// because that method reads it directly.
		/// </summary>
		internal SearchDefinitionsConfiguration()
            : base(typeof(Search).Namespace)
		{
            this._searchDefinitionsConfigurationSection = this.ComponentRootSection.GetSubsection("SearchDefinitions");
            this.InitializeConfigurationInformation();
		}
        private void InitializeConfigurationInformation()
        {
            // The cast requires "Searches" to be a list parameter, and its order sets the order of
            // the resulting collection.
            ListConfigurationParameter searchNames = (ListConfigurationParameter)this._searchDefinitionsConfigurationSection.GetParameter("Searches");

            ConfigurationSection searchSection;
            foreach (string searchName in searchNames.Value)
            {
                searchSection = this._searchDefinitionsConfigurationSection.GetSubsection(searchName);
                // Every listed name needs a subsection of the same name, otherwise
                // NoSearchDefinitionFoundError is thrown.
                if (searchSection == null)
                {
                    throw new SearchException(SearchErrorCode.NoSearchDefinitionFoundError, searchName);
                }
                this.ProcessSearch(searchName, searchSection);
            }
        }
        private void ProcessSearch(string searchName, ConfigurationSection searchSection)
        {
            SearchDefinition newSearchDefinition = new SearchDefinition(searchName);

            // Optional; when the parameter is absent, IncludedSearches stays empty.
            ListConfigurationParameter includedSearchesParameter = (ListConfigurationParameter)searchSection.GetParameter("IncludedSearches");
            if (includedSearchesParameter != null)
            {
                foreach (string includedSearchName in includedSearchesParameter.Value)
                {
                    newSearchDefinition.AddIncludedSearch(includedSearchName);
                }
            }
            ConfigurationSection tablesSection = searchSection.GetSubsection("Tables");
            // Unlike IncludedSearches, a Tables subsection is required for every search.
            if (tablesSection == null)
            {
                throw new SearchException(SearchErrorCode.NoTablesSectionForSearchDefinitionError, searchName);
            }
            ConfigurationParametersDictionary tableParameters = tablesSection.GetParameters();
            // Each parameter key is taken as the table name.
            foreach (string tableName in tableParameters.Keys)
            {
                StringConfigurationParameter tableParameter
                    = (StringConfigurationParameter)tablesSection.GetParameter(tableName);
                // Any failure here, such as a missing primaryKey attribute (null .Value) or a
                // non-integer maxRows (FormatException), is rethrown as
                // MalformedSearchConfigurationError naming the search and table; the original
                // exception is not kept.
                try
                {
                    ParameterAttribute primaryKeyAttribute = tableParameter.GetAttribute("primaryKey");
                    ParameterAttribute columnsAttribute = tableParameter.GetAttribute("columns");
                    ParameterAttribute localizedColumnsAttribute = tableParameter.GetAttribute("localizedColumns");
                    ParameterAttribute maxRowsAttribute = tableParameter.GetAttribute("maxRows");
                    // Without a maxRows attribute the table gets MaxRows 0.
                    int maxRows = 0;
                    if (maxRowsAttribute != null)
                    {
                        maxRows = int.Parse(maxRowsAttribute.Value);
                    }
                    // Left null when the attribute is absent, which SearchTableDefinition turns
                    // into an empty column list.
                    string columns = null;
                    string localizedColumns = null;
                    if (columnsAttribute != null)
                    {
                        columns = columnsAttribute.Value;
                    }
                    if (localizedColumnsAttribute != null)
                    {
                        localizedColumns = localizedColumnsAttribute.Value;
                    }
                    SearchTableDefinition newTableDefinition = new SearchTableDefinition(newSearchDefinition, tableName, primaryKeyAttribute.Value, columns, localizedColumns, maxRows);
                    newSearchDefinition.AddSearchTable(newTableDefinition);
                }
                catch (Exception)
                {
                    throw new SearchException(SearchErrorCode.MalformedSearchConfigurationError, searchName, tableName);
                }
            }
            // Added only after all of its tables parse; the first error aborts the whole
            // construction, so no partial collection is returned.
            this._searchDefinitions.Add(newSearchDefinition);
        }

        #region Save Changes
        public override ConfigurationDataHandler GetDefaultValues()
		{
			// The new instance re-reads the configuration in its own constructor before being
			// reset.
			SearchDefinitionsConfiguration newConfiguration = new SearchDefinitionsConfiguration();
            newConfiguration.RestoreDefaultValues();
			return newConfiguration;
		}

        /// <summary>
        /// Intentionally writes nothing, so changes made to the definitions in memory are not
        /// saved.
        /// </summary>
        protected override void SaveChangesCore(ConfigurationSection latestComponentRootSection)
        {
        }
        #endregion Save Changes

        #region IDisposable Members

        public void Dispose()
        {
            this._searchDefinitionsConfigurationSection = null;
            if (this._searchDefinitions != null)
            {
                // Null entries are skipped; every other definition disposes its own table
                // definitions.
                foreach (SearchDefinition searchDefinition in this._searchDefinitions)
                {
                    if (searchDefinition != null)
                    {
                        searchDefinition.Dispose();
                    }
                }
                this._searchDefinitions.Clear();
                this._searchDefinitions = null;
            }
        }

        #endregion
    }
}
