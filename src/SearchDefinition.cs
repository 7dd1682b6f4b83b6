/*
 * Holds named searches, each listing the database tables it covers and the names of other searches
 * it includes. SearchDefinitionCollection finds a definition by name, and SearchTableDefinition
 * turns comma-separated column strings into trimmed lists. The Dispose methods empty these lists
 * and drop the back reference from a table definition to its search.
 */
using System;
using System.Collections.Generic;
namespace BrariVan.Core.Search
{
	public class SearchDefinitionCollection : List<SearchDefinition>
	{
        /// <summary>
        /// Returns null when no definition has the given name.
        /// </summary>
        public SearchDefinition this[string name]
        {
            get
            {
                return this.Get(name);
            }
        }
        /// <summary>
        /// Linear scan using case-sensitive string equality; when names repeat, the first match in
        /// list order wins.
        /// </summary>
        private SearchDefinition Get(string name)
        {
            SearchDefinition searchDefinition = null;
            foreach(SearchDefinition curSearchDefinition in this)
            {
                if(curSearchDefinition.Name == name)
                {
                    searchDefinition = curSearchDefinition;
                    break;
                }
            }
            return searchDefinition;
        }
	}
    /// <summary>
    /// This class represents a table in the database that will get indexed
    /// for this specific search.
    /// </summary>
	[Serializable]
	public class SearchTableDefinition : IDisposable
	{
		#region Private Fields
		private string _tableName;
        private string _primaryKeyColumnName;
        private List<string> _columns = new List<string>();
        private List<string> _localizedColumns = new List<string>();
		private int _maxRows;
        private SearchDefinition _parent;
        #endregion Private Fields
        
        #region Constructors
		public SearchTableDefinition()
		{
		}
        /// <summary>
        /// Column strings are split on commas and trimmed, so "Title, Body " becomes ["Title",
        /// "Body"]. A null string gives an empty list, but an empty string gives one empty entry,
        /// and "a,,b" keeps an empty middle entry.
        /// </summary>
        public SearchTableDefinition(SearchDefinition searchDefinition, string tableName, string primaryKeyColumnName, string columns, string localizedColumns, int maxRows)
		{
            this._parent = searchDefinition;
			this._tableName = tableName;
            this._primaryKeyColumnName = primaryKeyColumnName;
			this._maxRows = maxRows;
            if(columns != null)
            {
                string[] theColumns = columns.Split(new char[] { ',' });
                foreach (string column in theColumns)
                {
                    this._columns.Add(column.Trim());
                }
            }
            if (localizedColumns != null)
            {
                string[] theColumns = localizedColumns.Split(new char[] { ',' });
                foreach (string column in theColumns)
                {
                    this._localizedColumns.Add(column.Trim());
                }
            }
		}
		#endregion Constructors
        
		#region Properties
		public string TableName
		{
			get
			{
                return this._tableName;
			}
		}
        public string PrimaryKeyColumnName
		{
			get
			{
                return this._primaryKeyColumnName;
			}
		}
        public int MaxRows
		{
			get
			{
                return this._maxRows;
			}
		}
        /// <summary>
        /// Returns the live list, so changes made by callers alter this definition.
        /// </summary>
        public List<string> Columns
		{
			get
			{
                return this._columns;
			}
		}
        public List<string> LocalizedColumns
        {
            get
            {
                return this._localizedColumns;
            }
        }
        public SearchDefinition Parent
        {
            get
            {
                return _parent;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Columns and Parent return null afterwards; LocalizedColumns is not cleared.
        /// </summary>
        public void Dispose()
        {
            if (this._columns != null)
            {
                this._columns.Clear();
                this._columns = null;
            }
            this._parent = null;
        }

        #endregion
    }
    
    /// <summary>
    /// A search definition for the relationships between BrariVan! UI parts
	/// and database tables.
    /// </summary>
	[Serializable]
    public class SearchDefinition : IDisposable
	{
		#region Private Fields
        private string _name;
        private List<SearchTableDefinition> _searchTableDefinitions = new List<SearchTableDefinition>();
		private List<string> _includedSearches = new List<string>();
        #endregion Private Fields
        
        #region Constructors
		public SearchDefinition()
		{
		}
		public SearchDefinition(string name)
		{
		    this._name = name;
		}

        #endregion Constructors

        #region Properties
		/// <summary>
		/// Live list, filled through AddSearchTable while the configuration is loaded.
		/// </summary>
		public List<SearchTableDefinition> SearchTableDefinitions
		{
			get
			{
                return this._searchTableDefinitions;
			}
		}
        public string Name
        {
            get
            {
                return this._name;
            }
        }

		public List<string> IncludedSearches
		{
			get
			{
				return _includedSearches;
			}
		}
		#endregion


		#region Methods
        /// <summary>
        /// Appends without checking for a table of the same name.
        /// </summary>
        internal void AddSearchTable(SearchTableDefinition newTableDefinition)
        {
            this._searchTableDefinitions.Add(newTableDefinition);
        }
		/// <summary>
		/// Stores the name only; whether a search with that name exists is not checked here.
		/// </summary>
		internal void AddIncludedSearch(string includedSearchName)
		{
			this._includedSearches.Add(includedSearchName);
		}
		/// <summary>
		/// Case-sensitive, ordinal comparison against each table's TableName, so "Users" does not
		/// match "users".
		/// </summary>
		public bool ContainsDatabaseTable(string tableName)
		{
		    foreach(SearchTableDefinition searchTableDefinition in this._searchTableDefinitions)
            {
                if(searchTableDefinition.TableName.Equals(tableName))
                {
                    return true;
                }
            }
            return false;
		}
		#endregion

        #region IDisposable Members

        /// <summary>
        /// Each table definition is disposed before the list is cleared, and every list property
        /// returns null afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_includedSearches != null)
            {
                _includedSearches.Clear();
                _includedSearches = null;
            }
            if (this._searchTableDefinitions != null)
            {
                foreach (SearchTableDefinition searchTableDefinition in this._searchTableDefinitions)
                {
                    searchTableDefinition.Dispose();
                }
                this._searchTableDefinitions.Clear();
                this._searchTableDefinitions = null;
            }
            if (this._includedSearches != null)
            {
                this._includedSearches.Clear();
                this._includedSearches = null;
            }
        }
        #endregion
    }
}
