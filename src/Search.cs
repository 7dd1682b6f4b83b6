namespace BrariVan.Core.Search
{
	using System.Data;

	using BrariVan.Core.Configuration;
	using BrariVan.Core.Credential;
	using BrariVan.Framework.Component;
	using BrariVan.Utility.Common.Logging;
	using BrariVan.Utility.CodeGeneration;

	using Engine = dtSearch.Engine;


	/// <summary>
	/// The component name and the type "Service" tag this abstract class as the Search service;
	/// concrete instances come from SearchFactory.GetInstance.
	/// </summary>
	[ComponentName( "Search" )]
	[ComponentType( "Service" )]
	public abstract class Search : IService
	{
		//========================================================================
        //  Logging
		//========================================================================
		private static LoggingCategory _serviceLoggingCategory;
		public static LoggingCategory ServiceLoggingCategory
		{
			get
			{
                // This lazy creation has no lock, so two threads racing here may each build a
                // category and the last one stored wins.
                if ( _serviceLoggingCategory == null )
                {
                    _serviceLoggingCategory = new LoggingCategory("Search");
                }
				return _serviceLoggingCategory;
			}
		}

		//========================================================================
        //  Configuration Manager
		//========================================================================
		
		private static SearchConfigurationManager _configurationManager;

		/// <summary>
		/// Static property to get a copy of the Configuration Manager object to access all the component
		/// configuration on thehte system.
		/// </summary>
		public static SearchConfigurationManager ConfigurationManager
		{
			get
			{
				// Also created lazily without a lock; callers such as
				// SearchHandler.BuildFileConditions read search definitions through this single
				// shared instance.
				if( _configurationManager == null )
				{
					_configurationManager = new SearchConfigurationManager();
				}

				return _configurationManager;
			}
		}

		// ========================================================================
		//  Configuration
		// ========================================================================
		
		/// <summary>
		/// Static property to get a copy of the ComponentConfiguration object deserialized
		/// from the current configuration snapshot.
		/// </summary>
		public static ConfigurationSection Configuration
		{
			get
			{
				// This is read afresh on every access, unlike ConfigurationDefault, so callers see
				// the current snapshot.
				return RampComponentConfiguration.GetComponentConfiguration( "BrariVan.Core.Search" );
			}
		}


		// ========================================================================
		//  RemoteConfiguration
		// ========================================================================

		/// <summary>
		/// Static property to get a copy of the ComponentConfiguration object deserialized from 
		/// the Remote configuration snapshot.
		/// </summary>
		public static ConfigurationSection RemoteConfiguration
		{
			get { return RampComponentConfiguration.GetComponentRemoteConfiguration( "BrariVan.Core.Search" ); }
		}

		// ========================================================================
		//  ConfigurationDefault
		// ========================================================================
		
		private static ConfigurationSection _componentConfigurationDefault = null;

		/// <summary>
		/// Static property to get a copy of the deafult ComponentConfiguration object.
		/// </summary>
		public static ConfigurationSection ConfigurationDefault
		{
			get 
			{
				// The default is cached after its first load, and a null result is fetched again
				// on the next access.
				if( _componentConfigurationDefault == null )
				{
					_componentConfigurationDefault = RampComponentConfiguration.GetComponentConfigurationDefault( "BrariVan.Core.Search" );
				}
				
				return _componentConfigurationDefault;
			}
		}

		/// <summary>
		/// Used by configuration to save the Core.Search component configuration to a snapshot
		/// </summary>
		/// <param name="componentConfiguration"> The instance of the ComponentConfiguration to save to the snapshot.</param>
		public static void SaveConfiguration( ConfigurationSection componentConfiguration )
		{
          // Writes under the same component key that the Configuration getters read from.
          RampComponentConfiguration.SaveComponentConfiguration( "BrariVan.Core.Search", componentConfiguration );
		}

		/// <summary>
		/// Used by configuration to save the Core.Search component configuration to the remote snapshot
		/// </summary>
		/// <param name="componentConfiguration"> The instance of the ComponentConfiguration to save to the snapshot.</param>
		public static void SaveRemoteConfiguration( ConfigurationSection componentConfiguration )
		{
			// Writes under the same key that RemoteConfiguration reads from.
			RampComponentConfiguration.SaveComponentRemoteConfiguration( "BrariVan.Core.Search", componentConfiguration );
		}

		/// <summary>
		/// Performs a search operation on the configured index for the configured search name.
		/// </summary>
		/// <param name="searchHandler">A search handler object used to derive the search operation and configuration.</param>
		/// <returns>The search results object found in the dtSearch index.</returns>
		[ComponentMethodType("visible")]
		public abstract SearchResults PerformSearch(SearchHandler searchHandler);

		/// <summary>
		/// Performs the index operation.
		/// </summary>
		[ComponentMethodType("visible")]
		public abstract void PerformIndex(IndexHandler indexHandler);

        /// <summary>
        /// Performs the full index operation on restart.
        /// </summary>
        [ComponentMethodType("visible")]
        public abstract void PerformFullIndexOnRestart();

        /// <summary>
        /// Performs the incremental index operation.
        /// </summary>
        [ComponentMethodType("visible")]
        public abstract void PerformIncrementalIndex(IndexHandler indexHandler, string storedFields);


		/// <summary>
		/// Converts the specified search results to a <see cref="System.Data.DataTable"/> for easy loading into
		/// some client controls.
		/// </summary>
		/// <param name="securityCredentials">The security credentials necessary to access the data.</param>
		/// <param name="searchResults">The dtSearch dataset to convert to a DataTable.</param>
		/// <returns>A dataset containing the DataTable derived from the dtSearch dataset.</returns>
		[ComponentMethodType("visible")]
		public abstract DataSet GetSearchResultsAsDataSet( SecurityCredentials securityCredentials, SearchResults searchResults );

		/// <summary>
		/// Converts the specified search results to a <see cref="System.Data.DataTable"/> for easy loading into
		/// some client controls.
		/// </summary>
		/// <param name="securityCredentials">The security credentials necessary to access the data.</param>
		/// <param name="searchResults">The dtSearch dataset to convert to a DataTable.</param>
		/// <param name="tableDefinitions">The table definitions to map the search results to.</param>
		/// <returns>A dataset containing the DataTable derived from the dtSearch dataset.</returns>
		[ComponentMethodType("visible")]
		public abstract DataSet GetSearchResultsAsDataSet( SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions );

		/// <summary>
		/// Reports the state of the current full index job.
		/// </summary>
		[ComponentMethodType("visible")]
		public abstract FullIndexJobStatus GetCurrentFullIndexJobStatus();

		[ComponentMethodType("visible")]
		public abstract IncrementalIndexJobStatus GetIncrementalIndexJobStatus();

		/// <summary>
		/// Turns indexing on or off for this service.
		/// </summary>
		[ComponentMethodType("visible")]
		public abstract void EnableIndexing(bool enable);

		/// <summary>
		/// Gets instance information from the current index..
		/// </summary>
		/// <returns>Instance information from the current index.</returns>
		[ComponentMethodType("visible")]
		public abstract Engine.IndexInfo GetIndexInfo();

		//========================================================================
		// IService Components
		//========================================================================
		public abstract void OnDispose();
		public abstract void OnInit( object initData );
		public abstract void OnReinit( object initData );
		public abstract void OnRegister();
		public abstract void OnRelease();
		public abstract InstanceInformation GetInstanceInformation();
		public abstract void Dispose();

		/// <summary>
		/// Describes the availaibility of this service.
		/// </summary>
		public abstract bool IsRunning{get;}

		/// <summary>
		/// Sets or gets the observer for this search service.
		/// </summary>
		public abstract AbstractSearchObserver Observer { get; set; }

		/// <summary>
		/// Defines the host that this service is running on.
		/// </summary>
		public abstract string Host {get;	set;	}
		
		/// <summary>
		/// Defines the port that this service is running on.
		/// </summary>
		public abstract int Port {get;set;}

		/// <summary>
		/// Set by an observer's Pre method to stop the operation.
		/// </summary>
		public bool CancelOperation { get; set; }
	}
}
