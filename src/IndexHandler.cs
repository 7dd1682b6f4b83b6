namespace BrariVan.Core.Search
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using dtSearch.Engine;

	using BrariVan.Core.Configuration;
	using BrariVan.Core.Credential;
	using BrariVan.Core.DataAccess;
	using BrariVan.Utility.Common;
	using BrariVan.Utility.Common.Logging;
	using BrariVan.Utility.Threading;

	/// <summary>
	/// The ThreadWorker is marked NonSerialized, so a deserialized copy starts with no worker, and
	/// AbortIndex does nothing on it until Index is called again.
	/// </summary>
	[Serializable]
	public class IndexHandler : IThreadable, IDisposable
	{
        /// <summary>
        /// Matching is case-sensitive, so "provider=" is not recognised as a Provider entry.
        /// </summary>
        private String ProviderConnectionStringStartToken = "Provider=";
        private String ProviderConnectionStringEndToken = ";";
        private String OLEDBSQLProviderConnectionStringParameter = "Provider=sqloledb;";

        private SecurityCredentials _credentials = null;
		private string _connectionString = null;
        private string _nonOLEConnectionString = null;
		private string _indexPath = null;
        private bool _isIncremental = false;
        private string _storedFields = null;
        private List<string> _tables = new List<string>();
		private bool _complete = false;

		/// <summary>
		/// Thread management object that initiates the new thread.
		/// </summary>
		[NonSerialized]
		private ThreadWorker _worker = null;

		/// <summary>
		/// Set only by outside callers; Run never changes it.
		/// </summary>
		private string _status = "Idle";
		private List<string> _errors = new List<string>();

		private bool _currentlyIndexing = false;

		/// <summary>
		/// Used to marshal event between this instance and the Web Tier
		/// </summary>
		internal IndexEventHandler _indexEventHandler = null;

		// Notifies all listerns when the Indexing thread has completed.
		public delegate void IndexCompletedEventHandler( object sender, IndexCompletedEventArgs eventArgs );
		/// <summary>
		/// Raised on the worker thread from Run's finally block, so handlers run off the caller's
		/// thread.
		/// </summary>
		public event IndexCompletedEventHandler IndexCompleted;

		/// <summary>
		/// Initializes a new instance of the <see cref="IndexHandler"/> class, as the web service's XML serializer needs.
		/// </summary>
		public IndexHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IndexHandler"/> class.
		/// </summary>
		/// <param name="credentials"> Provides credential information</param>
		public IndexHandler( SecurityCredentials credentials )
		{
			_credentials = credentials;			
            // The setter below normalises this configured value to the sqloledb OLE DB form.
            this.ConnectionString = DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Search.ConnectionString;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IndexHandler"/> class.
		/// </summary>
		/// <param name="credentials">Provides credential information</param>
		/// <param name="connectionString">The db connection string used to scan for the info indexed</param>
		public IndexHandler( SecurityCredentials credentials,
							   string connectionString )
		{
			_credentials = credentials;
			this.ConnectionString = connectionString;
		}

		/// <summary>
		/// Used to notify listeners that the thread has completed.
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnIndexCompleted( IndexCompletedEventArgs args )
		{
			if( IndexCompleted != null )
				IndexCompleted( this, args );
		}

		/// <summary>
		/// Indicates to attached Threads that look to the IndexHandler to find out when it is complete.
		///  (Used when the thread is aborted and the IndexCompleted event will not be hit).
		/// </summary>
		public bool Complete
		{
			get { return _complete; }
			set { _complete = value; }
		}

        public string NonOLEConnectionString
        {
            get 
            {
                // Only a string that contains the sqloledb provider text is trimmed, and the trim
                // removes as many characters from the front as that text is long, so it assumes
                // the provider sits first, which the ConnectionString setter ensures.
                if ((_connectionString == null) || (!_connectionString.Contains(OLEDBSQLProviderConnectionStringParameter)))
                    return _connectionString;
                else 
                    return _connectionString.Substring(OLEDBSQLProviderConnectionStringParameter.Length);
            }
        }

		/// <summary>
		/// <para>The db connection string used to scan for the info indexed. If not set or not applicable (hybrid cases)</para> set to <c>null</c>.
		/// </summary>
		/// <value>A string identifying the database connection string to scan for indexable content.</value>
        public string ConnectionString
        {
            get 
            {
                return _connectionString; 
            }
            set 
            {
                // A null value clears both the OLE and the raw copies so that neither keeps a
                // stale string.
                if (value == null)
                {
                    _connectionString = null;
                    _nonOLEConnectionString = null;
                }
                else
                {
                    // This field keeps the value exactly as given, Provider entry and all;
                    // NonOLEConnectionString works from _connectionString instead.
                    _nonOLEConnectionString = value;
                    //Are we using an ADO Connection string(with Provider = sqloledb) ?
                    if (!value.Contains(ProviderConnectionStringStartToken))
                    {
                        //No we are not.  Assume we will be using OLE Db connection to SQL Server 
                        // and prefix with Provider = sqloledb
                        _connectionString = OLEDBSQLProviderConnectionStringParameter + value;
                    }
                    else
                    {
                        //This is an ADO Server connection string.  Have to strip Provider statement
                        //For now only SQL Server type Connection strings are available
                        int providerStartPosition = value.IndexOf(ProviderConnectionStringStartToken);
                        int providerEndPosition = value.IndexOf(ProviderConnectionStringEndToken, providerStartPosition);
                        // A leading Provider keeps only the text after its first ';'. Example:
                        // "Provider=SQLNCLI;Data Source=x" becomes "Provider=sqloledb;Data
                        // Source=x". A Provider with no ';' is the whole string.
                        if (providerStartPosition == 0 && providerEndPosition > 0)
                        {
                            //Has to but first parameter and we will append the OLEDB Sql Provider to the connection string before it.
                            _connectionString = OLEDBSQLProviderConnectionStringParameter +
                                value.Substring(providerEndPosition + 1);
                        }
                        else if (providerEndPosition > providerStartPosition)
                        {
                            //In the Middle of the connection string
                            _connectionString = OLEDBSQLProviderConnectionStringParameter +
                                value.Substring(0, providerStartPosition) +
                                value.Substring(providerEndPosition + 1);
                        }
                        else
                        {
                            //At the end of the connection string, no end token
                            _connectionString = OLEDBSQLProviderConnectionStringParameter +
                                value.Substring(0, providerStartPosition);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// The absolute path to where to write the index
		/// </summary>
		/// <value>
		/// Represents the physical path where the new index files can be constructed or where the previous index files (used to build the current index incrementally) can be found.
		/// </value>
		public virtual string IndexPath { get { return _indexPath; } set { _indexPath = value; } }

        /// <summary>
        /// Determines whether or not to just update the index (vs. rebuild).
        /// </summary>
        public bool IsIncremental
        {
            get { return _isIncremental; }
            set { _isIncremental = value; }
        }

		/// <summary>
		/// Contains the stored fields names that will be used in the index.
		/// </summary>
		public string StoredFields { get { return _storedFields; } set { _storedFields = value; } }

		/// <summary>
		/// <para>Describes the current execution state of the index operation.</para>
		/// </summary>
		/// <value>A string representing the name of the current state of the index operation e.g. "Idle" or "Indexing" or "Merging"</value>
		public string Status { get { return _status; } set { _status = value; } }

        /// <summary>
        /// Gets the list of tables to search
        /// </summary>
        public List<string> Tables { get { return _tables; } }

		/// <summary>
		/// <para>Represents a list of exceptions encountered during indexing e.g. file open exception.</para>
		/// </summary>
		/// <value>Contains the messages of the exceptions together with their stack traces.</value>
		public List<string> Errors					 { get { return _errors; } }

		/// <summary>
		/// Set by an observer's Pre method to stop the index operation.
		/// </summary>
		public bool CancelOperation { get; set; }

		/// <summary>
		/// Indexes the computer assigned to this instance based on setting in the IndexHandler.
		/// </summary>
 		public void Index()
		{
			// Create a new worker thread
			_worker = new ThreadWorker( "IndexWorker", this );
			// OnWorkerFinished clears _worker when the thread ends, which is how AbortIndex tells
			// that there is nothing left to abort.
			_worker.WorkerThreadFinishedEvent += new System.EventHandler<ThreadFinishedEventArgs>( this.OnWorkerFinished );

			// if in single process mode, the search complete event indicator must be reset
			if( _indexEventHandler != null )
				_indexEventHandler._isCompleted = false;
	
			// This logs the id of the calling thread, not the id of the index thread that is about
			// to start.
			if( Log.IsDebugLoggingEnabled )
				Log.Debug( "Starting index thread for: " + Thread.CurrentThread.ManagedThreadId );

			// Start the worker thread with at the top-level, i.e not pooled
			_worker.StartThread();
		}

		/// <summary>
		/// Attempts to abort the current index operation.
		/// </summary>
		public void AbortIndex()
		{
			// Check to see if it the worker is still running, will be null when finished normally
			if( _worker != null )
			{
				if( Log.IsDebugLoggingEnabled )
					Log.Debug( "Aborting index thread for: " + Thread.CurrentThread.ManagedThreadId );

				// Attempt the thread abort
				_worker.Abort();
			}
		}

		/// <summary>
		/// Provides a quick representation of object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "IndexHandler: ";
		}

		/// <summary>
		/// Clean-up resources.
		/// </summary>
		public void Dispose()
		{
			// Remove the thread event handler
			if( _worker != null )
			{
				// A new delegate over the same target and method compares equal, so this removes
				// the handler that Index added.
				_worker.WorkerThreadFinishedEvent -= new System.EventHandler<ThreadFinishedEventArgs>( this.OnWorkerFinished );
				_worker = null;
			}
			
			// Remove all the listeners from the IndexCompleted event
			IndexCompleted = null;

			// clear the errors collection
			if( _errors != null )
			{
				_errors.Clear();
				// After Dispose, Errors and Tables return null, and a Run still in progress would
				// throw when it tries to record an error.
				_errors = null;
			}
			
			// clear the tables collection
			if( _tables != null )
			{
				_tables.Clear();
				_tables = null;
			}

			// remove the credentials
			_credentials = null;	

			// remove the event handler
			_indexEventHandler = null;
		}

		/// <summary>
		/// Called when th worked thread has finsished.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="args">The arguments that containt the worker thred that raised the event.</param>
		private void OnWorkerFinished( object sender, ThreadFinishedEventArgs args )
		{
			ThreadWorker worker = args.Worker;
			// If an error occurred simply return here, it's the worker's job to handle
			if( worker.Error != null )
				return;

			// If abort was requested we want to trust that the worker
			// completed cleanup before exiting
			if( worker.IsAbortRequested )
			{
				_worker = null;

				return;
			}

			// Reset flag to false since indexing is complete
			_currentlyIndexing = false;			

			// get rid of worked thread
			_worker = null;
		}

		/// <summary>
		/// <para>The main method of the index thread.</para>
		/// <para>This is the method that will be execute as the index thread.</para>
		/// </summary>
		/// <param name="worker"> Identifies the thread itself - See <see cref="BrariVan.Utility.Threading.ThreadWorker"/>.</param>
		public void Run( ThreadWorker worker )
		{
			try
			{
				using( Search searchService = SearchFactory.GetInstance( _credentials ) )
				{
					// set the indexing flag to true
					_currentlyIndexing = true;
					
					// Both a full rebuild and an incremental run set Complete on success.
					if( IsIncremental == false )
					{
						searchService.PerformIndex( this );
					}
					else
					{
                        searchService.PerformIncrementalIndex(this, StoredFields);
					}
					this.Complete = true;
					
					// set the indexing flag to false
					_currentlyIndexing = false;

					// perform the abort here, if needed
					if ( worker.IsAbortRequested )
						worker.AbortExecution();
				}
			}
			catch( Exception ex )
			{
				// Set the indexing flag to false here if this was hit
				if ( _currentlyIndexing )
					_currentlyIndexing = false;
				// Complete is set on failure as well, so threads polling it stop waiting even
				// though IndexCompleted also fires.
				_complete = true;

				// The message and stack trace are joined with ':' into one entry of Errors.
				_errors.Add( ex.Message + ":" + ex.StackTrace );
			}	
			finally 
			{
				// The finally block means IndexCompleted fires exactly once per Run, whether it
				// succeeded or failed.
				OnIndexCompleted( new IndexCompletedEventArgs( this ) );
			}
		}
	}
}
