/*
 * Indexes database rows into the dtSearch index and answers searches from it. FullIndex reads
 * every configured table over ADO.NET and adds one document per row, while IncrementalIndex
 * replays change-log rows after the id kept in a file in the index folder. PerformSearch turns the
 * names of matching documents back into per-table key lists, which BuildDataSet then reads again
 * from the database. The search, index, status and info operations are wrapped in optional
 * observer Pre and Post calls, and most of them return early when the Pre call sets a cancel flag.
 * Configuration and connections are opened per call and disposed before it returns.
 */
namespace BrariVan.Core.Search
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;

	using BrariVan.Core.Credential;
	using BrariVan.Core.DataAccess;
	using BrariVan.Framework.Component;
	using BrariVan.Utility.Common;
	using BrariVan.Utility.Common.SqlCommand;

	using Engine = dtSearch.Engine;

	/// <summary>
	/// The native Search service: indexes the tables of the configured search definitions into the dtSearch index
	/// and searches it. Index documents are named db://SearchName/TableName#KeyColumn=Key, and their fields are
	/// "column\tvalue\t" pairs, key column first. Index job state is process-wide, since SearchFactory makes a new
	/// instance per call.
	/// </summary>
	public class SearchNative : Search
	{
		private static readonly Regex DocumentNamePattern = new Regex( @"^db://([^/]+)/([^#]+)#([^=]+)=(.*)$" );
		/// <summary>
		/// Both statuses start with indexing enabled. EnableIndexing flips the flag on these shared
		/// objects, so the change holds for every instance in the process.
		/// </summary>
		private static readonly FullIndexJobStatus _fullIndexJobStatus = new FullIndexJobStatus { IsIndexingEnabled = true };
		private static readonly IncrementalIndexJobStatus _incrementalIndexJobStatus = new IncrementalIndexJobStatus { IsIndexingEnabled = true };

		private SecurityCredentials _credentials;
		private bool _isRunning;
		/// <summary>
		/// Reported by GetInstanceInformation; the setter can replace the machine name.
		/// </summary>
		private string _host = Environment.MachineName;
		private int _port;
		private AbstractSearchObserver _observer;

		public override SearchResults PerformSearch( SearchHandler searchHandler )
		{
			if( _observer != null )
			{
				_observer.PrePerformSearch( searchHandler );
				// A cancelled search returns an empty result and skips PostPerformSearch.
				if( searchHandler.CancelOperation ) return new SearchResults();
			}

			SearchResults results = new SearchResults();
			using( GeneralConfiguration general = ConfigurationManager.General )
			using( SearchDefinitionsConfiguration definitions = ConfigurationManager.SearchDefinitions )
			{
				Engine.SearchJob searchJob = new Engine.SearchJob();
				// An empty or null handler path falls back to the configured location (see
				// GetIndexPath).
				searchJob.IndexPath = GetIndexPath( searchHandler.IndexPath, general );
				searchJob.Request = searchHandler.SearchTerms;
				searchJob.FileConditions = searchHandler.FileConditions;
				// The cap is on index documents; since each document stands for one row, it also
				// bounds the keys returned.
				searchJob.MaxFilesToRetrieve = general.MaxResultsToReturn;
				searchJob.StatusHandler = searchHandler;

				foreach( Engine.SearchResultsItem item in searchJob.Execute() )
				{
					Match documentName = DocumentNamePattern.Match( item.Filename );
					if( !documentName.Success )
					{
						// A name that does not match the document pattern is recorded as a
						// DataError message and skipped; the remaining hits are still read.
						results.Errors.Add( new SearchException( SearchErrorCode.DataError ).Message );
						continue;
					}
					string tableName = documentName.Groups[2].Value;
					string key = documentName.Groups[4].Value;

					TableData tableData;
					if( !results.TryGetValue( tableName, out tableData ) )
					{
						// The first hit for a table creates its entry, using the key column from
						// the document name as the identifier column. Entries are keyed by table
						// name alone, so the same table under two search definitions shares one
						// entry.
						tableData = new TableData( new TableDefinition( tableName, documentName.Groups[3].Value ) );
						SearchTableDefinition tableDefinition = FindTable( definitions.SearchDefinitions[documentName.Groups[1].Value], tableName );
						// With no matching table definition, the entry keeps no extra columns, and
						// BuildDataSet then selects only the identifier column.
						if( tableDefinition != null ) tableData.TableDefinition.Columns.AddRange( tableDefinition.Columns );
						results.Add( tableName, tableData );
					}
					// ResultsCount counts distinct keys per table, so a key seen twice adds
					// nothing.
					if( !tableData.Identifiers.Contains( key ) )
					{
						tableData.Identifiers.Add( key );
						results.ResultsCount++;
					}
				}
			}

			// Reached only when the Pre call did not cancel.
			if( _observer != null ) _observer.PostPerformSearch( searchHandler );
			return results;
		}

		public override void PerformIndex( IndexHandler indexHandler )
		{
			if( _observer != null )
			{
				_observer.PrePerformIndex( indexHandler );
				if( indexHandler.CancelOperation ) return;
			}
			// With indexing disabled, nothing is indexed, but PostPerformIndex is still called.
			if( _fullIndexJobStatus.IsIndexingEnabled ) FullIndex( indexHandler );
			if( _observer != null ) _observer.PostPerformIndex( indexHandler );
		}

		public override void PerformFullIndexOnRestart()
		{
			if( _observer != null ) _observer.PrePerformFullIndexOnRestart();
			if( _fullIndexJobStatus.IsIndexingEnabled )
			{
				// Uses the credentials stored by OnInit; the handler is disposed once the index is
				// built.
				using( IndexHandler indexHandler = new IndexHandler( _credentials ) )
				{
					FullIndex( indexHandler );
				}
			}
			if( _observer != null ) _observer.PostPerformFullIndexOnRestart();
		}

		public override void PerformIncrementalIndex( IndexHandler indexHandler, string storedFields )
		{
			if( _observer != null )
			{
				_observer.PrePerformIncrementalIndex( indexHandler, storedFields );
				if( indexHandler.CancelOperation ) return;
			}
			if( _incrementalIndexJobStatus.IsIndexingEnabled ) IncrementalIndex( indexHandler, storedFields );
			if( _observer != null ) _observer.PostPerformIncrementalIndex( indexHandler, storedFields );
		}

		public override DataSet GetSearchResultsAsDataSet( SecurityCredentials securityCredentials, SearchResults searchResults )
		{
			if( _observer != null )
			{
				_observer.PreGetSearchResultsAsDataSet( securityCredentials, searchResults );
				// No handler exists here, so the service's own CancelOperation decides; a
				// cancelled call returns null rather than an empty DataSet.
				if( CancelOperation ) return null;
			}
			DataSet dataSet = BuildDataSet( searchResults );
			if( _observer != null ) _observer.PostGetSearchResultsAsDataSet( securityCredentials, searchResults );
			return dataSet;
		}

		public override DataSet GetSearchResultsAsDataSet( SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions )
		{
			if( _observer != null )
			{
				_observer.PreGetSearchResultsAsDataSet( securityCredentials, searchResults, tableDefinitions );
				if( CancelOperation ) return null;
			}
			// Filter narrows the results to the given table definitions before any query runs.
			DataSet dataSet = BuildDataSet( searchResults.Filter( tableDefinitions ) );
			if( _observer != null ) _observer.PostGetSearchResultsAsDataSet( securityCredentials, searchResults, tableDefinitions );
			return dataSet;
		}

		public override FullIndexJobStatus GetCurrentFullIndexJobStatus()
		{
			if( _observer != null ) _observer.PreGetCurrentFullIndexJobStatus();
			// Nothing happens between Pre and Post. The shared status object itself is returned,
			// so the caller sees later progress without calling again.
			if( _observer != null ) _observer.PostGetCurrentFullIndexJobStatus();
			return _fullIndexJobStatus;
		}

		public override IncrementalIndexJobStatus GetIncrementalIndexJobStatus()
		{
			if( _observer != null ) _observer.PreGetIncrementalIndexJobStatus();
			if( _observer != null ) _observer.PostGetIncrementalIndexJobStatus();
			return _incrementalIndexJobStatus;
		}

		public override void EnableIndexing( bool enable )
		{
			if( _observer != null )
			{
				_observer.PreEnableIndexing( enable );
				if( CancelOperation ) return;
			}
			// The flags are read only before a job starts, so a job that is already running is not
			// stopped.
			_fullIndexJobStatus.IsIndexingEnabled = enable;
			_incrementalIndexJobStatus.IsIndexingEnabled = enable;
			if( _observer != null ) _observer.PostEnableIndexing( enable );
		}

		public override Engine.IndexInfo GetIndexInfo()
		{
			if( _observer != null )
			{
				_observer.PreGetIndexInfo();
				if( CancelOperation ) return null;
			}
			Engine.IndexInfo indexInfo;
			using( GeneralConfiguration general = ConfigurationManager.General )
			{
				// A null path means the configured DatabaseIndexLocation.
				indexInfo = Engine.IndexJob.GetIndexInfo( GetIndexPath( null, general ) );
			}
			if( _observer != null ) _observer.PostGetIndexInfo();
			return indexInfo;
		}

		//========================================================================
		// Indexing
		//========================================================================

		/// <summary>
		/// Builds the index anew from every configured table (only the handler's Tables when it names any).
		/// </summary>
		private void FullIndex( IndexHandler indexHandler )
		{
			indexHandler.Status = "Indexing";
			// IsRunning and PercentComplete live on the shared status, so callers of
			// GetCurrentFullIndexJobStatus can watch progress while this runs.
			_fullIndexJobStatus.IsRunning = true;
			_fullIndexJobStatus.PercentComplete = 0;
			try
			{
				using( GeneralConfiguration general = ConfigurationManager.General )
				using( SearchDefinitionsConfiguration definitions = ConfigurationManager.SearchDefinitions )
				using( DbConnection connection = OpenConnection( indexHandler.NonOLEConnectionString ) )
				using( DbConnection lookupConnection = OpenConnection( indexHandler.NonOLEConnectionString ) )
				{
					string indexPath = GetIndexPath( indexHandler.IndexPath, general );
					// CreateDirectory does nothing when the folder exists; the engine's create
					// action then sets up the index there before any table is added.
					Directory.CreateDirectory( indexPath );
					Engine.IndexJob createJob = new Engine.IndexJob();
					createJob.IndexPath = indexPath;
					createJob.ActionCreate = true;
					createJob.Execute();

					List<SearchTableDefinition> tables = new List<SearchTableDefinition>();
					foreach( SearchDefinition definition in definitions.SearchDefinitions )
					{
						// An empty Tables list selects every table of every definition; otherwise
						// tables are matched by name across all definitions.
						tables.AddRange( definition.SearchTableDefinitions.FindAll( table => indexHandler.Tables.Count == 0 || indexHandler.Tables.Contains( table.TableName ) ) );
					}
					for( int i = 0; i < tables.Count; i++ )
					{
						IndexTable( connection, lookupConnection, general, indexPath, tables[i] );
						// Example: with 4 tables the percentage goes 25, 50, 75, 100. With no
						// tables the loop body never runs, so there is no division by zero.
						_fullIndexJobStatus.PercentComplete = ( i + 1 ) * 100.0 / tables.Count;
					}

					// The highest change-log id is read after all tables are indexed, and it is
					// stored as the point IncrementalIndex resumes from.
					object maxDBChangeLogId = SqlCommandUtility.ExecuteScalar( connection, SearchConstants.GetMaxDBChangeLogIdSQL, null );
					// An empty log gives DBNull, which is stored as 0; a null result also gives 0,
					// since Convert.ToInt64 turns null into 0.
					WriteLastDBChangeLogId( indexPath, maxDBChangeLogId is DBNull ? 0 : Convert.ToInt64( maxDBChangeLogId ) );
				}
				// Set only on success. After an exception, PercentComplete keeps its last value
				// and LastRun keeps its old one, while the finally block still clears IsRunning
				// and resets the handler's Status.
				_fullIndexJobStatus.PercentComplete = 100;
				_fullIndexJobStatus.LastRun = DateTime.Now;
			}
			finally
			{
				_fullIndexJobStatus.IsRunning = false;
				indexHandler.Status = "Idle";
			}
		}

		/// <summary>
		/// Hands the table's rows to the engine, FullIndexBlockSize at a time, at most MaxRows rows and, in
		/// development, at most DevelopmentNumRowsToIndex.
		/// </summary>
		private void IndexTable( DbConnection connection, DbConnection lookupConnection, GeneralConfiguration general, string indexPath, SearchTableDefinition table )
		{
			int maxRows = table.MaxRows;
			// The smaller positive limit wins, and 0 means no limit. Example: MaxRows 0 with
			// DevelopmentNumRowsToIndex 500 gives 500; MaxRows 100 with 500 gives 100; a
			// development limit of 0 leaves MaxRows.
			if( general.DevelopmentNumRowsToIndex > 0 && ( maxRows == 0 || general.DevelopmentNumRowsToIndex < maxRows ) ) maxRows = general.DevelopmentNumRowsToIndex;
			// Must be positive: a zero makes the modulo below throw, which surfaces as an
			// IndexCreationDataLoadError.
			int blockSize = general.FullIndexBlockSize;
			try
			{
				Engine.IndexJob indexJob = new Engine.IndexJob();
				indexJob.IndexPath = indexPath;
				using( DbCommand command = SqlCommandUtility.CreateCommand( connection, BuildSelectSQL( table ), null ) )
				using( DbDataReader reader = command.ExecuteReader() )
				{
					// One slot more than the configured columns, because the select puts the key
					// column first; values[0] is the key.
					object[] values = new object[table.Columns.Count + 1];
					// The limit is checked before Read, so no row past maxRows is fetched; rows
					// counts from 1.
					for( int rows = 1; ( maxRows == 0 || rows <= maxRows ) && reader.Read(); rows++ )
					{
						reader.GetValues( values );
						indexJob.AddDocument( GetDocumentName( table, values[0] ), BuildDocumentFields( lookupConnection, table, values ) );
						// Example: with blockSize 100 the engine runs after rows 100 and 200, and
						// the call after the loop sends the rest.
						if( rows % blockSize == 0 ) indexJob.Execute();
					}
				}
				indexJob.Execute();
			}
			catch( Exception e )
			{
				// Any failure, from the database or the engine, is rethrown as a SearchException
				// with the original as its inner exception, which ends the whole full index.
				throw new SearchException( e, SearchErrorCode.IndexCreationDataLoadError );
			}
		}

		/// <summary>
		/// Applies the change log entries after the id stored in the index folder, IncrementalIndexBlockSize at a
		/// time, storing the last applied id after each block. The Inventory search's WORKSTAT documents follow the
		/// workstation change query, which also sees changes of their components.
		/// </summary>
		private void IncrementalIndex( IndexHandler indexHandler, string storedFields )
		{
			// LastCheck is set on every call; LastRun is set only when change rows were found.
			_incrementalIndexJobStatus.LastCheck = DateTime.Now;
			_incrementalIndexJobStatus.IsRunning = true;
			try
			{
				using( GeneralConfiguration general = ConfigurationManager.General )
				using( SearchDefinitionsConfiguration definitions = ConfigurationManager.SearchDefinitions )
				using( DbConnection connection = OpenConnection( indexHandler.NonOLEConnectionString ) )
				{
					string indexPath = GetIndexPath( indexHandler.IndexPath, general );
					// With no stored id this is 0, and every change-log row is read.
					long lastDBChangeLogId = ReadLastDBChangeLogId( indexPath );
					int blockSize = general.IncrementalIndexBlockSize;
					Engine.IndexJob indexJob = new Engine.IndexJob();
					indexJob.IndexPath = indexPath;
					indexJob.StoredFields = storedFields;

					SearchTableDefinition workStat = FindTable( definitions.SearchDefinitions[SearchConstants.InventorySearchName], SearchConstants.WorkStatTableName );
					if( workStat != null )
					{
						Dictionary<string, object> parameters = new Dictionary<string, object>();
						// The same id goes in under three parameter names, one per placeholder in
						// the workstation query.
						parameters[SearchConstants.LastDBChangeLogId1ParameterName] = lastDBChangeLogId;
						parameters[SearchConstants.LastDBChangeLogId2ParameterName] = lastDBChangeLogId;
						parameters[SearchConstants.LastDBChangeLogId3ParameterName] = lastDBChangeLogId;
						// These changes go into the same job and reach the engine at the first
						// block Execute below.
						foreach( DataRow change in SqlCommandUtility.ExecuteDataTable( connection, SearchConstants.GetDBChangeLogValuesByIdRangeForWorkStatSQL, parameters ).Rows )
						{
							ApplyChange( connection, indexJob, workStat, change["SearchKey"], change["DIU"] );
						}
					}

					DataTable changes = SqlCommandUtility.ExecuteDataTable( connection, SearchConstants.GetAllDBChangeLogValuesByIdRangeSQL,
						new Dictionary<string, object> { { SearchConstants.DBChangeLogIdParameterName, lastDBChangeLogId } } );
					for( int i = 0; i < changes.Rows.Count; i++ )
					{
						DataRow change = changes.Rows[i];
						string tableName = Convert.ToString( change["PkTableName"] );
						foreach( SearchDefinition definition in definitions.SearchDefinitions )
						{
							// A change applies to every search definition that holds the table.
							// The workstation table was handled above, so it is skipped here by
							// reference.
							SearchTableDefinition table = definition.ContainsDatabaseTable( tableName ) ? FindTable( definition, tableName ) : null;
							if( table != null && table != workStat ) ApplyChange( connection, indexJob, table, change["SearchKey"], change["DIU"] );
						}
						// Example: 250 rows with blockSize 100 execute after i = 99, 199 and 249.
						// The row's HighChangeLogId is stored after each block, so a failed run
						// resumes after the last completed block.
						if( ( i + 1 ) % blockSize == 0 || i == changes.Rows.Count - 1 )
						{
							indexJob.Execute();
							WriteLastDBChangeLogId( indexPath, Convert.ToInt64( change["HighChangeLogId"] ) );
						}
					}
					if( changes.Rows.Count > 0 ) _incrementalIndexJobStatus.LastRun = DateTime.Now;
				}
			}
			finally
			{
				_incrementalIndexJobStatus.IsRunning = false;
			}
		}

		/// <summary>
		/// 'D' removes the row's document; any other change reads the row again and replaces its document.
		/// </summary>
		private void ApplyChange( DbConnection connection, Engine.IndexJob indexJob, SearchTableDefinition table, object key, object diu )
		{
			string documentName = GetDocumentName( table, key );
			// "D".Equals matches only the string "D"; any other value, such as "d" or a char,
			// counts as an insert or update.
			if( "D".Equals( diu ) )
			{
				indexJob.RemoveDocument( documentName );
				return;
			}
			// The @@key marker becomes @key, which is bound to the change's key.
			string sql = BuildSelectSQL( table ) + " where " + table.PrimaryKeyColumnName + " = @@key";
			// If the row no longer exists, nothing is added, and the document already in the index
			// stays as it is.
			foreach( DataRow row in SqlCommandUtility.ExecuteDataTable( connection, sql, new Dictionary<string, object> { { "key", key } } ).Rows )
			{
				// The same connection can serve the lookups here, since ExecuteDataTable has
				// already read all rows.
				indexJob.AddDocument( documentName, BuildDocumentFields( connection, table, row.ItemArray ) );
			}
		}

		/// <summary>
		/// The key and configured columns of a row, then its localized columns and, for the Inventory search's
		/// workstations, the asset's properties, as "column\tvalue\t" pairs.
		/// </summary>
		private string BuildDocumentFields( DbConnection connection, SearchTableDefinition table, object[] values )
		{
			StringBuilder fields = new StringBuilder();
			// values follows BuildSelectSQL's order: the key first, then table.Columns in order.
			AppendField( fields, table.PrimaryKeyColumnName, values[0] );
			for( int i = 0; i < table.Columns.Count; i++ )
			{
				AppendField( fields, table.Columns[i], values[i + 1] );
			}
			foreach( string localizedColumn in table.LocalizedColumns )
			{
				// The format arguments, in order, are the key column, the localized column, the
				// table name and the key value.
				string sql = string.Format( SearchConstants.GetLocalizedColumnValuesSQL, table.PrimaryKeyColumnName, localizedColumn, table.TableName, values[0] );
				foreach( DataRow row in SqlCommandUtility.ExecuteDataTable( connection, sql, null ).Rows )
				{
					AppendField( fields, localizedColumn, row["LocalizedStringValue"] );
				}
			}
			if( table.Parent.Name == SearchConstants.InventorySearchName && table.TableName == SearchConstants.WorkStatTableName )
			{
				Dictionary<string, object> parameters = new Dictionary<string, object> { { SearchConstants.AssetIdParameterName, values[0] } };
				foreach( DataRow row in SqlCommandUtility.ExecuteDataTable( connection, SearchConstants.GetPropertyValuesForAssetSQL, parameters ).Rows )
				{
					// Each property becomes a field named by its composite name, with the value
					// "description value"; DBNull parts turn into empty strings.
					AppendField( fields, Convert.ToString( row["compositepropertyname"] ), row["componentdescription"] + " " + row["componentvalue"] );
				}
			}
			return fields.ToString();
		}

		private static void AppendField( StringBuilder fields, string column, object value )
		{
			// Tabs inside a value become spaces so the tab separators stay unambiguous; null and
			// DBNull give an empty value. Example: column Name with value "a\tb" appends "Name\ta
			// b\t".
			fields.Append( column ).Append( '\t' ).Append( Convert.ToString( value ).Replace( "\t", " " ) ).Append( '\t' );
		}

		private static string BuildSelectSQL( SearchTableDefinition table )
		{
			return BuildSelectSQL( table.TableName, table.PrimaryKeyColumnName, table.Columns );
		}

		/// <summary>
		/// Selects the key column, then the given columns, of the table.
		/// </summary>
		private static string BuildSelectSQL( string tableName, string keyColumn, List<string> columns )
		{
			// Works on a copy, so the definition's column list is left unchanged. Example: table
			// T, key Id and columns A and B give "select Id, A, B from T".
			List<string> selected = new List<string>( columns );
			selected.Insert( 0, keyColumn );
			return "select " + string.Join( ", ", selected ) + " from " + tableName;
		}

		private static string GetDocumentName( SearchTableDefinition table, object key )
		{
			return "db://" + table.Parent.Name + "/" + table.TableName + "#" + table.PrimaryKeyColumnName + "=" + key;
		}

		private static SearchTableDefinition FindTable( SearchDefinition definition, string tableName )
		{
			// A null definition gives null; otherwise this returns the first table with exactly
			// that name, or null if there is none.
			return definition == null ? null : definition.SearchTableDefinitions.Find( table => table.TableName == tableName );
		}

		private static long ReadLastDBChangeLogId( string indexPath )
		{
			string path = Path.Combine( indexPath, SearchConstants.LastDBChangeLogIdFileName );
			// A missing file means 0; content that is not a number makes long.Parse throw.
			return File.Exists( path ) ? long.Parse( File.ReadAllText( path ).Trim() ) : 0;
		}

		private static void WriteLastDBChangeLogId( string indexPath, long lastDBChangeLogId )
		{
			// Overwrites the file each time, so it holds only the latest id.
			File.WriteAllText( Path.Combine( indexPath, SearchConstants.LastDBChangeLogIdFileName ), lastDBChangeLogId.ToString() );
		}

		//========================================================================
		// Results as DataSets
		//========================================================================

		/// <summary>
		/// A DataTable per result table, named after it, with the identifier column and the definition's columns
		/// of the rows found.
		/// </summary>
		private DataSet BuildDataSet( SearchResults searchResults )
		{
			DataSet dataSet = new DataSet();
			using( GeneralConfiguration general = ConfigurationManager.General )
			using( DbConnection connection = OpenConnection( general.IndexConnectionString ) )
			{
				foreach( TableData tableData in searchResults.Values )
				{
					TableDefinition definition = tableData.TableDefinition;
					Dictionary<string, object> parameters = new Dictionary<string, object>();
					foreach( string identifier in tableData.Identifiers )
					{
						// Parameters are named id0, id1 and so on, in order. Example: keys "7" and
						// "9" give "in (@id0, @id1)"; no keys give "in (null)", which matches no
						// rows, so the table still gets its columns.
						parameters["id" + parameters.Count] = identifier;
					}
					string identifiers = parameters.Count == 0 ? "null" : "@@" + string.Join( ", @@", parameters.Keys );
					// Keys are bound as strings, just as they were parsed from document names.
					string sql = BuildSelectSQL( definition.TableName, definition.IdentifierColumn, definition.Columns ) + " where " + definition.IdentifierColumn + " in (" + identifiers + ")";
					DataTable table = SqlCommandUtility.ExecuteDataTable( connection, sql, parameters );
					table.TableName = definition.TableName;
					dataSet.Tables.Add( table );
				}
			}
			return dataSet;
		}

		private static DbConnection OpenConnection( string connectionString )
		{
			using( ConnectionInformationConfiguration connectionInformation = DataAccess.ConfigurationManager.ConnectionInformationConfiguration )
			{
				// The configuration object is disposed here; the caller owns the returned
				// connection and disposes it.
				return connectionInformation.Search.OpenConnection( connectionString );
			}
		}

		/// <summary>
		/// The given index path, else the configured DatabaseIndexLocation; a relative path is taken from the
		/// application's base directory.
		/// </summary>
		private static string GetIndexPath( string indexPath, GeneralConfiguration general )
		{
			// Path.Combine keeps an absolute second path as it is. Example: base directory C:\App\
			// with "Index" gives C:\App\Index, while D:\Idx stays D:\Idx.
			return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, ValueUtility.IsNotEmptyOrNullString( indexPath ) ? indexPath : general.DatabaseIndexLocation );
		}

		//========================================================================
		// IService Components
		//========================================================================
		public override void OnInit( object initData )
		{
			// initData must be SecurityCredentials or null; any other type makes the cast throw.
			_credentials = (SecurityCredentials)initData;
			_isRunning = true;
		}

		public override void OnReinit( object initData )
		{
			OnInit( initData );
		}

		public override void OnRegister()
		{
		}

		public override void OnRelease()
		{
		}

		public override void OnDispose()
		{
			Dispose();
		}

		public override void Dispose()
		{
			// Clears this instance only; the static job statuses and their indexing flags are
			// kept.
			_isRunning = false;
			_credentials = null;
			_observer = null;
		}

		public override InstanceInformation GetInstanceInformation()
		{
			InstanceInformation instanceInformation = new InstanceInformation();
			// Reports the namespace of the Search base type as the component name and Native as
			// the instance type.
			instanceInformation.ComponentName = typeof( Search ).Namespace;
			instanceInformation.InstanceType = ComponentInstanceType.Native.ToString();
			instanceInformation.Host = Host;
			instanceInformation.Port = Port;
			return instanceInformation;
		}

		public override bool IsRunning { get { return _isRunning; } }

		public override AbstractSearchObserver Observer { get { return _observer; } set { _observer = value; } }

		public override string Host { get { return _host; } set { _host = value; } }

		public override int Port { get { return _port; } set { _port = value; } }
	}
}
