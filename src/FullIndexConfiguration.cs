using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Web.Services;
using BrariVan.Utility.CodeGeneration;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common;
using BrariVan.Utility.Common.Logging;
using BrariVan.Utility.Common.SqlCommand;
using BrariVan.Core.DataAccess;
using BrariVan.Core.Credential;

namespace BrariVan.Core.Search
{
	/// <summary>
	/// Stores information about the status of an index job.
	/// </summary>
	[Serializable]
	public abstract class IndexJobStatus
	{
        #region internal checked members
        private bool _isIndexingEnabled;
        public bool IsIndexingEnabled
        {
            get
            {
                return this._isIndexingEnabled;
            }
            set
            {
                this._isIndexingEnabled = value;
            }
        }
        private bool _isRunning = false;
        public bool IsRunning
        {
            get
            {
                return this._isRunning;
            }
            set
            {
                this._isRunning = value;
            }
        }
        private DateTime? _lastRun = null;
        public DateTime? LastRun
        {
            get
            {
                return this._lastRun;
            }
            set
            {
                this._lastRun = value;
            }
        }
        /// <summary>
        /// Gets a string representation of the last run attribute.
        /// </summary>
        public string LastRunAsString
        {
            get
            {
                if (this._lastRun.HasValue)
                {
                    // Formatted with the current thread culture, so the text differs between
                    // cultures and is not meant to be parsed back.
                    return this._lastRun.Value.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                }
                return string.Empty;
            }
        }
        #endregion internal checked members
    }
	[Serializable]
    public class IncrementalIndexJobStatus : IndexJobStatus
    {
        private DateTime? _lastCheck = null;
        /// <summary>
        /// Gets the time at which incremental indexing last checked for new/updated databases.
        /// </summary>
        public DateTime? LastCheck
        {
            get
            {
                return this._lastCheck;
            }
            set
            {
                this._lastCheck = value;
            }
        }
        /// <summary>
        /// Gets a string representation of the last check attribute.
        /// </summary>
        public string LastCheckAsString
        {
            get
            {
                if (this._lastCheck.HasValue)
                {
                    return this._lastCheck.Value.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                }
                return string.Empty;
            }
        }
    }
	[Serializable]
	public class FullIndexJobStatus : IndexJobStatus
	{
		private double _percentComplete = 0.0;
        public double PercentComplete
        {
            get
            {
                return this._percentComplete;
            }
            set
            {
                this._percentComplete = value;
            }
        }
        /// <summary>
        /// Gets a string representation of the PercentComplete attribute.
        /// </summary>
        public string PercentCompleteAsString
        {
            get
            {
                // Exactly 0 is shown as "-" instead of "0.00"; other values use two decimals, for
                // example 42.5 gives "42.50".
                if (this._percentComplete == 0)
                {
                    return "-";
                }
                return string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "{0:F2}", this._percentComplete);
            }
        }
	}
	/// <summary>
	/// A list of object ids that have been indexed as the result of a partial
	/// index (such as an incremental index).
	/// </summary>
    [Serializable]
    public class IndexedObjectIdCollection : List<int>
    {
    };
    /// <summary>
    /// Information about an object that has been indexed.
    /// </summary>
    [Serializable]
    public class IndexedObject
    {
		private IndexConfiguration _indexConfiguration;
		private ObjectState _objectState;
		private string _documentName;
        private string _documentFields;
		private string _typeString;
		private object _objectId;
		private MappedClass _mappedClass;
		private IndexedTable _indexedTable;
		private bool _canBeIndexed = true;
		/// <summary>
		/// Includes non-public members, so GetStringValue and GetValue can read private fields and
		/// properties of mapped entities.
		/// </summary>
		private BindingFlags _bindingFlags = BindingFlags.FlattenHierarchy |  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="indexConfiguration">The index configuration to use when deciding what to index.</param>
		/// <param name="obj">The object to be indexed.</param>
		/// <param name="objectState">The state of the object.</param>
		public IndexedObject(IndexConfiguration indexConfiguration, object obj, ObjectState objectState)
		{
			this._indexConfiguration = indexConfiguration;
			this._objectState = objectState;
			// obj must not be null; its runtime type is used both here and for the mapped class
			// lookup.
			this._typeString = obj.GetType().ToString();
			this.GenerateIndexedDocumentInformation(obj);
		}
		/// <summary>
		/// The state of the object.  Determines whether the object
		/// should be deleted from the index or updated.
		/// </summary>
        public ObjectState ObjectState
		{
			get
			{
                return this._objectState;
			}
		}
        /// <summary>
        /// The prefix of the document which is everything
        /// before the equals sign.
        /// </summary>
        public string DocumentNamePrefix
        {
            get
            {
                return this._documentName.Substring(0, this._documentName.LastIndexOf('='));
            }
        }
        /// <summary>
        /// The document name to be indexed.
        /// </summary>
        public string DocumentName
        {
            get
            {
                return _documentName;
            }
        }
        /// <summary>
        /// The fields for the document as tab-separated
        /// column/value pairs that get indexed.
        /// </summary>
        public string DocumentFields
        {
            get
            {
                return _documentFields;
            }
        }
        /// <summary>
        /// Determines whether the object was in an indexed
        /// table.  If it is not, the index should not be
        /// updated.
        /// </summary>
		public bool CanBeIndexed
		{
			get
			{
				return _canBeIndexed;
			}
		}
        /// <summary>
        /// The string value of the type of the object.
        /// </summary>
		public string TypeString
		{
			get
			{
                return this._typeString;
			}
        }
        /// <summary>
        /// The object id (or list of object ids) that represent
        /// this object.
        /// </summary>
        public object ObjectId
        {
            get
            {
                return this._objectId;
            }
        }
		private void GenerateIndexedDocumentInformation(object o)
		{

			using(DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance())
			{
				this._mappedClass = dataAccess.GetMappedClass(o.GetType().FullName);
			}
			// Only the first column of the identifier is used, so composite keys are reduced to
			// their first column.
			string primaryKeyColumn = this._mappedClass.IdentifierProperty.Columns[0];

			if(!this._indexConfiguration.IndexedTables.ContainsKey(this._mappedClass.TableName))
			{
				if(Log.IsDebugLoggingEnabled)
				{
					Log.Debug("Could not index " + o.GetType().ToString() + ":" + GetStringValue(o,this._mappedClass.IdentifierProperty.Name) + " -- Table not in IndexConfiguration: " + this._mappedClass.TableName);
				}
				this._canBeIndexed = false;
                return;
			}

			this._indexedTable = this._indexConfiguration.IndexedTables[this._mappedClass.TableName];

			this._documentName ="db://" + this._mappedClass.TableName + "#" + primaryKeyColumn + "=";
			this._objectId = GetValue(o, this._mappedClass.IdentifierProperty.Name);
			if(this._objectId != null)
			{
				this._documentName += this._objectId.ToString();
			}
            // A null id or an id of 0 is treated as unsaved and not indexed.
            if (this._objectId == null || this._objectId.ToString().Equals("0"))
            {
                _canBeIndexed = false;
            }
            this._documentFields = "";
            string value;
            try
            {
                foreach (MappedProperty mappedProperty in this._mappedClass.MappedProperties.Values)
                {
                    if (mappedProperty.Columns.Count == 0)
                    {
                        continue;
                    }
                    // The primary key column is always written even though it is not in
                    // IndexedColumns; other columns are written only if configured.
                    if ((!this._indexedTable.PrimaryKeyColumn.Name.Equals(mappedProperty.Columns[0])))
                    {
                        if(!this._indexedTable.IndexedColumns.ContainsKey(mappedProperty.Columns[0]))
                        {
                            continue;
                        }
                    }
                    // Tabs in values become spaces so they cannot break the tab-separated field
                    // format.
                    value = GetStringValue(o, mappedProperty.Name).Replace("\t", " ");
                    // Each pair ends with a tab, so the text has a trailing tab, for example
                    // "Id\t17\tTitle\tPrinter down\t".
                    this._documentFields += mappedProperty.Columns[0] + "\t" + value + "\t";
                }
            }
            catch (Exception error)
            {
                // A truncated field list is not indexed.
                this._canBeIndexed = false;
                Log.Error(ErrorUtility.GetExceptionReport(error));
            }
		}

        /// <summary>
        /// Null values and members that cannot be found both yield an empty string; missing members
        /// are also logged.
        /// </summary>
        private string GetStringValue(object o, string name)
		{
			object val = null;
			PropertyInfo pi = o.GetType().GetProperty(name, this._bindingFlags);
			if(pi != null)
			{
				val = pi.GetValue(o, null);
			}
			else
			{
				FieldInfo fi = o.GetType().GetField(name, this._bindingFlags);
				if(fi != null)
				{
					val = fi.GetValue(o);
				}
				else
				{
					Log.Error("Could not get string value (" + name + ") for " + o);
				}
			}
			if(val == null)
				return "";

			return val.ToString();
		}

        /// <summary>
        /// Same lookup as GetStringValue but returns the raw value, null when missing.
        /// </summary>
        private object GetValue(object o, string name)
		{
			object val = null;
			PropertyInfo pi = o.GetType().GetProperty(name, this._bindingFlags);
			if(pi != null)
			{
				val = pi.GetValue(o, null);
			}
			else
			{
				FieldInfo fi = o.GetType().GetField(name, this._bindingFlags);
				if(fi != null)
				{
					val = fi.GetValue(o);
				}
				else
				{
					Log.Error("Could not get string value (" + name + ") for " + o);
				}
			}
			return val;
		}
	}
    /// <summary>
    /// A list of objects that were indexed.
    /// </summary>
    [Serializable]
    public class IndexedObjectCollection : List<IndexedObject>
    {
    };
    /// <summary>
    /// Event arguments for when an asynchonous index has
    /// completed.
    /// </summary>
    [Serializable]
    public class IndexCompletedEventArgs : EventArgs
    {
        private IndexHandler _indexHandler;
        public IndexCompletedEventArgs(IndexHandler indexHandler)
        {
            _indexHandler = indexHandler;
        }
        /// <summary>
        /// The indexHandler that was used to start the index.
        /// </summary>
        public IndexHandler IndexHandler
        {
            get
            {
                return this._indexHandler;
            }
        }
    }
    /// <summary>
    /// Information about which tables to index.
    /// </summary>
    [Serializable]
    public class IndexConfiguration
    {
        public IndexConfiguration()
        {
            this._indexedTables = new Dictionary<string, IndexedTable>();
        }
        private Dictionary<string, IndexedTable> _indexedTables;
        /// <summary>
        /// Information about tables that are to be indexed
        /// within this database.
        /// </summary>
        public Dictionary<string, IndexedTable> IndexedTables
        {
            get
            {
                return _indexedTables;
            }
        }
    }
    /// <summary>
    /// Information about a column that is to be indexed
    /// </summary>
    [Serializable]
    public class IndexedColumn
    {
        private string _name;
        private IndexedTable _indexedTable;
        public IndexedColumn(IndexedTable indexedTable, string name)
        {
            _indexedTable = indexedTable;
            _name = name;
        }
        /// <summary>
        /// The name of the actual database column.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }
    }
    /// <summary>
    /// Information about a table that is to be indexed.
    /// </summary>
    [Serializable]
    public class IndexedTable
    {
        private string _name;
        private Dictionary<string, IndexedColumn> _indexedColumns;
        public IndexedTable(string name)
        {
            _indexedColumns = new Dictionary<string, IndexedColumn>();
            _name = name;
        }
        /// <summary>
        /// Indexed columns in this table.  This does not include the
        /// primary key column for this table.
        /// </summary>
        public Dictionary<string, IndexedColumn> IndexedColumns
        {
            get
            {
                return _indexedColumns;
            }
        }
        /// <summary>
        /// The name of the table.  This is the actual name
        /// of the database table to be indexed
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }
        private IndexedColumn _primaryKeyColumn;
        /// <summary>
        /// The primary key column for this table.
        /// </summary>
        public IndexedColumn PrimaryKeyColumn
        {
            get
            {
                return _primaryKeyColumn;
            }
            set
            {
                _primaryKeyColumn = value;
            }
        }
    }
    /// <summary>
    /// Tracks the completion of an index operation started
    /// through an IndexHandler.
    /// </summary>
    [Serializable]
    public class IndexEventHandler : IDisposable
    {
        public IndexEventHandler()
        {
        }
        /// <summary>
        /// Internal so code in this assembly can also set completion without the event.
        /// </summary>
        internal bool _isCompleted = false;
        /// <summary>
        /// Determines if the designed index operation has completed.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return this._isCompleted;
            }
        }
        private IndexHandler _indexHandler;
        /// <summary>
        /// Subscribes to completion and registers itself back on the handler.
        /// </summary>
        public IndexEventHandler(IndexHandler indexHandler)
        {
            _indexHandler = indexHandler;
            _indexHandler.IndexCompleted += new IndexHandler.IndexCompletedEventHandler(indexHandler_IndexCompleted);
            _indexHandler._indexEventHandler = this;
        }

        private void indexHandler_IndexCompleted(object sender, IndexCompletedEventArgs eventArgs)
        {
            if (Log.IsDebugLoggingEnabled)
            {
                Log.Debug("Index Completed in Thread(" + Thread.CurrentThread.ManagedThreadId + ") for: " + eventArgs.IndexHandler);
            }
            this._isCompleted = true;
            // On completion the handler's status is reset to "Idle".
            this._indexHandler.Status = "Idle";
        }
        public void Dispose()
        {
            if (this._indexHandler != null)
            {
                this._indexHandler._indexEventHandler = null;
                // Unsubscribing with a new delegate works because delegates to the same method and
                // target compare equal.
                this._indexHandler.IndexCompleted -= new IndexHandler.IndexCompletedEventHandler(indexHandler_IndexCompleted);
            }
            _indexHandler = null;
        }
    }
}
