namespace BrariVan.Core.Search
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	using dtSearch.Engine;

	using BrariVan.Core.Configuration;
	using BrariVan.Core.Credential;
	using BrariVan.Framework.ErrorHandling;
	using BrariVan.Utility.Common;
	using BrariVan.Utility.Common.Logging;
	using BrariVan.Utility.Threading;

	/// <summary>
	/// Provides the components that will perform the search operation found
	/// in the xml configuration file.
	/// </summary>
	[Serializable]
	public class SearchHandler : ISearchStatusHandler, IThreadable, IDisposable
	{
		private SearchResults			_searchResults;							// The reference to the results of the search
		
		/// <summary>
		/// Each of these characters is placed inside a regex character class, so a run of them
		/// collapses to one space. Example: "foo.bar/baz" becomes "foo bar baz".
		/// </summary>
		private string					DTSearchSpaceCharacters =  "!#$&()+,./:;<=>?^`{|}."; // the characters to be treated as search delimiters by dtSearch
        private bool _currentlySearching = false;
		private int _searchResultsCount = 0;
		
		/// <summary>
		/// <para>Identifies whether this search has completed.</para>
		/// </summary>
		/// <value>Returns true upon completion of the search.</value>
		private bool					_isCompleted = true;

		/// <summary>
		/// <para>Identifies the path of the search index.</para>
		/// </summary>
		/// <value></value>
		private string					_indexPath = null;
		private string					_searchName = null;			// search name to search against
		
		/// <summary>
		/// Thread management object that initiates the new thread.
		/// </summary>
		[NonSerialized]
		private ThreadWorker _worker = null;

		/// <summary>
		/// <para>Identifies the search terms to perform the dtSearch dtWord search operation.</para>
		/// </summary>
		/// <value>A string representing a search term or terms e.g. "Illinois".</value>
		private string					_searchTerms = null;

		/// <summary>
		/// The prefix is put in front of the built terms with no space added between them.
		/// </summary>
		private string					_searchPrefix = null;		// dtSearch search prefix i.e. w/1/0/2
		private SecurityCredentials		_credentials = null;
		
		/// <summary>
		/// Used to marshal event between this instance and the Web Tier
		/// </summary>
		internal SearchEventHandler			_searchEventHandler = null;

		// Notifies all listerns when the Search thread has completed.
		public delegate void SearchCompletedEventHandler( object sender, SearchCompletedEventArgs eventArgs );
		public event SearchCompletedEventHandler SearchCompleted;

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchHandler"/> class, as the web service's XML serializer needs.
		/// </summary>
		public SearchHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchHandler"/> class.
		/// </summary>
		/// <param name="credentials">The instance ot the <see cref="SecurityCredentials"/> to use during the search operation that are being configured in this class.</param>
		public SearchHandler( SecurityCredentials credentials )
		{
			_credentials = credentials;
		}

		/// <summary>
		/// Used to notify listeners that the thread has completed.
		/// </summary>
		/// <param name="args"></param>
		protected virtual void OnSearchCompleted( SearchCompletedEventArgs args )
		{
			if( SearchCompleted != null )
				SearchCompleted ( this, args );
		}

		/// <summary>
		/// Called when the search worked thread has finsished.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="args">The arguments that containt the worker thred that raised the event.></param>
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

			// Reset flag to false since search is complete
			_currentlySearching = false;			

			// get rid of worked thread
			_worker = null;
		}

		/// <summary>
		/// Callback method that is used during the search operation.
		/// </summary>
		public AbortValue CheckForAbort()
		{
			// Always let the search continue
			return AbortValue.Continue;
		}

		/// <summary>
		/// <para>Callback method that is used during the search operation.</para>
		/// <para>This method will increment the number of search items found.</para>
		/// </summary>
		/// <param name="item">The search item found during the search operation.</param>
		public void OnFound( SearchResultsItem item )
		{
			// This is not reset until the next Run, so it holds the count from the last search.
			_searchResultsCount ++;
		}

		/// <summary>
		/// <para>Callback method that is used during the search operation.</para>
		/// <para>This method is empty and will not be used.</para>
		/// </summary>
		/// <param name="filename">The filename of the search item found during the search operation.</param>
		public void OnSearchingFile( string filename )
		{
		}

		/// <summary>
		/// Callback method that is used during the search operation.
		/// </summary>
		/// <param name="index">The name of the index being searched during the search operation.</param>
		public void OnSearchingIndex( string index )
		{
		}

		/// <summary>
		/// <para>The main method of the search thread.</para>
		/// <para>This is the method that will be execute as the search thread.</para>
		/// </summary>
		/// <param name="worker"> Identifies the thread itself - See <see cref="BrariVan.Utility.Threading.ThreadWorker"/>.</param>
		public virtual void Run( ThreadWorker worker )
		{
			// The service is disposed only after the finally block has raised SearchCompleted, so
			// listeners run while it is still alive.
			using( Search searchService = SearchFactory.GetInstance( _credentials ) )
			{
				try
				{
					// set the searching flag to true
					_currentlySearching = true;
					// Reset at the start so that callers polling IsCompleted see the search as
					// running.
					_isCompleted = false;
					_searchResultsCount = 0;

					// Inside this call the engine may call back OnFound, which increments
					// _searchResultsCount.
					_searchResults = searchService.PerformSearch( this );

					// set the searching flag to false
					_currentlySearching = false;
					_isCompleted		= true;

					// perform the abort here, if needed
					if ( worker.IsAbortRequested )
					{
						// On abort the count is zeroed, but _searchResults keeps whatever the
						// service returned.
						_searchResultsCount = 0;
						worker.AbortExecution();
					}
				}
				catch( Exception ex )
				{
					// Set the search flag to false here if this was hit
					if ( _currentlySearching )
						_currentlySearching = false;
					_isCompleted = true;
					_searchResultsCount = 0;

					// Create a new results object to help clean-up
					_searchResults = new SearchResults();

					_searchResults.Errors.Add( ex.Message + "|" + ex.StackTrace );
				}
				finally
				{
					// SearchCompleted fires exactly once per run, on the worker thread.
					OnSearchCompleted( new SearchCompletedEventArgs( this ) );
				}
			}
		}

		/// <summary>
		/// <para>The name of the search corresponding to the search defintion in the xml search configuration file.</para>
		/// </summary>
		/// <value>A string representing the name (key) of the search found in the xml configuration.</value>
		public string SearchName { get { return _searchName; } set { _searchName = value; } }

		/// <summary>
		/// <para>The dtSearch prefix that will be inserted in front of the search terms for proximity searches.</para>
		/// <para>For more information about contructing search terms, please follow the
		/// link to the dtSearch web page in the link section where you will find a comprehensive
		/// dtSearch search syntax help document.</para>
		/// </summary>
		/// <remarks>
		/// The dtSearch dtWord search is applied to the search terms by dtSearch by using the '!' prefix
		/// e.g. &quot'!Illinois'. The '!' prefix tells dtSearch to perform a dtWord search.
		/// The SearchPrefix in this case would be addded in the front of the dtWord search prefix i.e.
		/// w/1/0/2 '!illinois' without the single quotes. Therefore it is suggested to set the search
		/// prefix before invoking the search on the observer.
		/// </remarks>
		/// <value>A string representing the search prefix e.g. "w/1/0/2" for proximity searches.</value>
		public string SearchPrefix { get { return _searchPrefix; } set { _searchPrefix = value; } }

		/// <summary>
		/// <para>Provides the file conditions built from the configured search definition.
		/// For example the file conditions may be used to
		/// tell dtSearch to only search in certain directories.</para>
		/// </summary>
		/// <value>A string representing the xfilter dtSearch file condition e.g. xfilter("name *illinois*db").</value>
		public string FileConditions{ get { return BuildFileConditions( ); } }

		/// <summary>
		/// <para>Provides the search terms to be placed in the search handler object and used
		/// by dtSearch for search operation.</para>
		/// </summary>
		/// <value>A string representing a search term or terms e.g. "Illinois Hong Kong."</value>
		public virtual string SearchTerms
		{
			set 
			{
				_searchTerms = value;
			}

			get
			{
				// Every read rebuilds the terms from the raw input, so the output follows the
				// settings at the time of the read.
				if( SearchPrefix != null )
					return SearchPrefix + BuildSearchTerms( _searchTerms );
				else
					return BuildSearchTerms( _searchTerms );
			}
		}

		/// <summary>
		/// <para>The results (List) of the search operation.</para>
		/// </summary>
		/// <value>See <see cref="BrariVan.Core.Search.SearchResults"/> for more information.</value>
		public virtual SearchResults Results
		{
			set
			{
				_searchResults = value;
			}

			get
			{
				return _searchResults; 
			}
		}

		/// <summary>
		/// <para>Checks if we are currenlty in a search operation.</para>
		/// </summary>
		protected bool CurrentlySearching { get { return _currentlySearching; } set { _currentlySearching = value; } }

		/// <summary>
		/// <para>Counts the number of results found during the search operation.</para>
		/// </summary>
		protected int SearchResultsCount { get { return _searchResultsCount; } set { _searchResultsCount = value; } }

		/// <summary>
		/// <para>Identifies if the search operation has completed.</para>
		/// </summary>
		public bool IsCompleted { get { return _isCompleted; } set { _isCompleted = value; } }

		/// <summary>
		/// Set by an observer's PrePerformSearch to stop the search.
		/// </summary>
		public bool CancelOperation { get; set; }

		/// <summary>
		/// The path of the search dtSearch index where the dtSearch create index operation has written its files and where the dtSearch search operation will search from.
		/// </summary>
		public string IndexPath { get { return _indexPath; } set { _indexPath = value; } }

		/// <summary>
		/// Build the fie conditions for the dtSearch search operation. This is done
		/// using the search definition of the configured search name.
		/// </summary>
		private string BuildFileConditions()
		{
			StringBuilder	strbld = new StringBuilder( "xfilter(" );   // String builder object for building file conditions 

			// Load the search definition for the selected search name
			using( SearchDefinition searchDefinition = BrariVan.Core.Search.Search.ConfigurationManager.SearchDefinitions.SearchDefinitions[_searchName] )
			{
				// if no search definition for this name, throw an exception
				if ( searchDefinition == null )
				{
					// A search name with no definition throws here, whenever FileConditions is
					// read.
					throw new SearchException( SearchErrorCode.InvalidSearchNameError, _searchName );
				}

				strbld.Append( "name \"db://" + _searchName + "*\" " );

				// Loop through each search definition in the collection
				foreach( string includedSearch in searchDefinition.IncludedSearches )
				{
					strbld.Append( "name \"db://" + includedSearch + "*\" " );
				}

				// close the xfilter
				strbld.Append( ")" );
			}
			return strbld.ToString();
		}

		/// <summary>
		/// <para>Builds the search terms off the supplied search term for use in the dtSearch search operation.</para>
		/// </summary>
		/// <remarks>
		/// Currently supports AND, OR, and NOT primitives.<br/>
		/// For more information about contructing search terms, please follow the
		/// link to the dtSearch web page in the link section where you will find a comprehensive
		/// dtSearch search syntax help document.
		/// </remarks>
		private string BuildSearchTerms( string searchTerms )
		{
			// initliaze a built of string builder to accumulate the search terms built out 
			StringBuilder strbld = new StringBuilder( );

				// If quotes aren't balanced, just return the out-of-the box terms.
			if ( ContainsUnbalancedQuotes( searchTerms ) )
			{
				return searchTerms;
			}
		
				// If the search terms start or end with a Boolean conjunction, just return the out-of-the box terms
			if ( StartsOrEndsWithConjunction( searchTerms ) )
			{
				return searchTerms;
			}

			// If the search is a single search term, send back out-of-the-box search terms
			if( IsSingleSearchTerm( searchTerms ) )
			{				
				// A single quoted phrase only has its delimiter characters replaced; no AND and no
				// wildcard are added.
				return Regex.Replace( searchTerms, "[" + DTSearchSpaceCharacters + "]+", " ", RegexOptions.IgnorePatternWhitespace );
			}

			// begin parsing the search terms inot dtSearch ready search strings

			try
			{
				string  lastSearchTerm = "";			// Hold the last search term here for exception comparison

				bool	stillWithinQuotes = false;		// Indicated that we are still within a quoted search term
				string	quotedSearchTerm = "";			// The quote search term holder

				// Loop through each search term entry in the string
				foreach( string strSearchTerm in searchTerms.Trim().Split( new Char[]{ ' ' } ) )
				{
					// Toss empty string and spaces
					if ( String.IsNullOrEmpty( strSearchTerm ) || strSearchTerm.Equals( " " ) )
					{
						if ( stillWithinQuotes )
							quotedSearchTerm += " ";
						else
							strbld.Append( " " );

						continue;
					}

					// Keep (,) parenthesis, may want to keep other special delimiters, untill now, they will be dropped from searchTerms to be searched
					if( IsParenthesis( strSearchTerm ) )
					{
						// Only a bare "(" or ")" is kept as-is; a parenthesis attached to a word
						// is handled further down.
						strbld.Append( strSearchTerm );
						lastSearchTerm = strSearchTerm;
						continue;
					}
                        

					// Handle quote delimited search termed here
					if( strSearchTerm.StartsWith( "\"" ) && !stillWithinQuotes )
					{
						stillWithinQuotes = true;
						// A quoted phrase is gathered token by token until a token ending in '"'
						// is reached; a token such as "foo" opens and closes its phrase at once.
						quotedSearchTerm = strSearchTerm.Substring( 1 );

						// Add an operator before the quoted term unless a conjunction or '(' precedes it.
						if ( !strbld.ToString().Equals( "" ) && !IsConjunction( lastSearchTerm ) && !"(".Equals( lastSearchTerm ) )
							strbld.Append( " AND " );

						lastSearchTerm = strSearchTerm;
						if ( quotedSearchTerm.EndsWith( "\"" ) )
						{
							stillWithinQuotes = false;
							strbld.Append( "\"" + Regex.Replace( quotedSearchTerm.Substring( 0, quotedSearchTerm.Length - 1 ), "[" + DTSearchSpaceCharacters + "]+", " ", RegexOptions.IgnorePatternWhitespace ) + "\"" );
						}
						continue;
					}
					
					// Check for ending '"'
					if( strSearchTerm.EndsWith( "\"" ) && stillWithinQuotes != false )
					{
						stillWithinQuotes = false;
						quotedSearchTerm = quotedSearchTerm + " " + strSearchTerm.Substring( 0, strSearchTerm.Length - 1 );

						// Replace the delimiting characters with a space to keep dtSearch from erroring with unknow symbols, still a problem....
						quotedSearchTerm = Regex.Replace( quotedSearchTerm, "[" + DTSearchSpaceCharacters + "]+", " ", RegexOptions.IgnorePatternWhitespace );

						// append the search term in quotes used for a proximity search
						strbld.Append( "\"" + quotedSearchTerm + "\"" );
						lastSearchTerm = strSearchTerm;
						continue;
					}

					// If still within quotes, keep appending search terms
					if( stillWithinQuotes )
					{
						quotedSearchTerm = quotedSearchTerm + " " + strSearchTerm;
						lastSearchTerm = strSearchTerm;
						continue;
					}

					// Add an operator only for terms that are not delimited by quotes i.e. cannabis illinois.
					if (!IsConjunction(strSearchTerm) &&
						!"".Equals(strbld.ToString()) &&
						!IsConjunction(lastSearchTerm) && !"(".Equals(lastSearchTerm))
						strbld.Append(" AND ");

					bool isLeftParenth = strSearchTerm.StartsWith("(");
					bool isRightParenth = strSearchTerm.EndsWith(")");

					String searchTerm = strSearchTerm;
					// A token wrapped on both sides such as "(foo)" loses both parentheses, which are
					// put back around its wildcard term: "(foo*)".
					if (isLeftParenth)
					{
						searchTerm = searchTerm.Substring(1);
					}
					if (isRightParenth)
					{
						searchTerm = searchTerm.Substring(0, searchTerm.Length - 1);
					}

					// Handle search normal search term
					if (!IsConjunction(strSearchTerm))
					{
						//Allow user to enter a wildcard in front.  This removes it if they are using wildcards
						if (searchTerm.StartsWith("*"))
						{
							searchTerm = searchTerm.Substring(1);
						}
						// A trailing wildcard is added only when the term has no '*' yet. Example:
						// "*foo" gives "foo*", and "fo*o" stays as it is.
						if (!searchTerm.Contains("*") && !searchTerm.EndsWith("*"))
						{
							searchTerm = string.Format("{0}{1}", searchTerm, "*");
						}
						if (isLeftParenth)
						{
							strbld.Append(" (");
							strbld.Append(searchTerm + (isRightParenth ? ") " : " "));
						}
						else if (isRightParenth)
						{
							strbld.Append(" " + searchTerm + ") ");
						}
						else
						{
							strbld.Append(" " + searchTerm + " ");
						}						
					}
					else // Handle dtSearch conjunctions i.e. AND, OR, NOT
					{
						strbld.Append( " " + searchTerm + " " );
					}

					// record the last search term for comparisons to delmit only single terms in dtSearch
					if ( !String.IsNullOrEmpty( strSearchTerm ) && !strSearchTerm.Equals( " " ) )
						lastSearchTerm = strSearchTerm;
				}	// end foreach

			}
			catch( Exception ex )
			{
				// On any parsing error the raw terms are returned unchanged, so a search still
				// runs.
				Log.Error( "Error parsing Search terms: " + searchTerms );
				Log.Error( ErrorUtility.GetExceptionReport( ex ) );
				return searchTerms;
			}

			if ( Log.IsDebugLoggingEnabled )
				Log.Debug( String.Format( "Built search terms: {0}", strbld.ToString() ) );

			// return the result
			return strbld.ToString();

		}
		

		/// <summary>
		/// <para>Checks ot see if the search terms are a single quote delimited search term.</para>
		/// <para>Will return true if they are a single quote delimited search term else it will
		/// return false.</para>
		/// </summary>
		/// <remarks>NOTE - Does not check for balanced quotes!</remarks>
		/// <param name="searchTerms">The search terms to check.</param>
		/// <returns>True if search is a single qute delimited search term else false.</returns>
		private bool IsSingleSearchTerm( string searchTerms )
		{
			if( String.IsNullOrEmpty( searchTerms ) )
				return false;

			// Is the search itself delimited with quotes, if not, toss it out of the box
			if( searchTerms.Substring( 0, 1 ).Equals( "\"" ) &&
					searchTerms.Substring( searchTerms.Length - 1, 1 ).Equals( "\"" ) &&
					CharCount( searchTerms, '"' ) == 2 )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the count of charaacters such as quotes to determine if a full quote delimited search term is to be searched
		/// as is, rather than let dtSearch split the words up and search them independently
		/// </summary>
		/// <param name="s"></param>
		/// <param name="searchChar"></param>
		/// <returns></returns>
		private int CharCount( string s, char searchChar )
		{
			int count = 0;

			foreach( char c in s )
			{
				if( c.Equals( searchChar ) )
					count++;
			}

			return count;
		}

		private bool IsParenthesis( string s )
		{
			return "(".Equals( s ) || ")".Equals( s );
		}

		/// <summary>
		/// Determines whether the search terms contain an odd number of quotes.
		/// </summary>
		private bool ContainsUnbalancedQuotes( string s )
		{
			if ( s == null )
				return false;

			// Splitting on n quotes gives n+1 parts, so an even number of parts means an odd
			// number of quotes.
			return ( s.Split( new Char[]{'"'} ).Length % 2 == 0 );
		}

		/// <summary>
		/// Determines if the search terms start or end with a Boolean conjunction,
		/// which the dtSearch engine cannot handle.
		/// </summary>
		private bool StartsOrEndsWithConjunction( string s )
		{
			if ( s == null )
				return false;

			// Trimmed first, so leading or trailing spaces do not hide a conjunction at that edge.
			string[] searchTerms = s.Trim().Split( new Char[] { ' ' } );

			if( searchTerms.Length == 0 )
				return false;

			return (	IsConjunction( searchTerms[0] ) ||
						IsConjunction( searchTerms[ searchTerms.Length - 1 ] )
						);
		}

		
		/// <summary>
		/// <para>Determines if the search term is a dtSearch conjunction and will check
		/// for the AND, OR, NOT operators defined as a Boolean primitives.</para>
		/// </summary>
		/// <param name="s">The search term to check for conjunction</param>
		/// <returns>True if the search term is a conjunction else will return false.</returns>
		private bool IsConjunction( string s )
		{
			if ( s == null )
				return false;

			// Matching ignores case, and any token starting with "w/" or "pre/" counts as a
			// proximity operator.
			s = s.Trim().ToLower();
			return ( s.Equals( "and" ) ||
				s.Equals( "or" ) ||
				s.Equals( "not" ) ||
				s.Equals( "contains" ) ||
				s.StartsWith( "w/" ) ||
				s.StartsWith( "pre/" )
				);
		}

		/// <summary>
		/// Provides a quick representation of object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "SearchHandler: ";
		}


		public void Dispose()
		{
			// Clean up the search here...
			if( _searchResults != null )
			{
				// Disposing the results leaves Results null afterwards.
				_searchResults.Dispose();
				_searchResults = null;
			}
		
			if( _worker != null )
			{
				_worker.WorkerThreadFinishedEvent -= new System.EventHandler<ThreadFinishedEventArgs>( this.OnWorkerFinished );
				_worker = null;
			}

			_credentials = null;

			// Clear the delegate handlers
			SearchCompleted = null;

			// Remove any event marshalling instances
			if( _searchEventHandler != null )
				_searchEventHandler = null; 

		}

		/// <summary>
		/// <para>Performs search operation asynchronously</para>
		/// <para>The method basically kicks off a new search thread will place the 'run' method
		/// off on the new thread to perform the security search.</para>
		/// </summary>
		public void Search( )
		{
			// Create a new worker thread
			_worker = new ThreadWorker( "SearchWorker", this );
			// OnWorkerFinished clears _worker, which is how AbortSearch tells a finished search
			// from a running one.
			_worker.WorkerThreadFinishedEvent += new System.EventHandler<ThreadFinishedEventArgs>( this.OnWorkerFinished );

			// if in single process mode, the search complete event indicator must be reset
			if( _searchEventHandler != null )
				_searchEventHandler._isCompleted = false; 

			if( Log.IsDebugLoggingEnabled )
				Log.Debug( "Starting search thread for: " + _searchTerms );

			// Start the worker thread with a pooled thread
			_worker.StartPooledThread( );
		}

		/// <summary>
		/// Attempts to abort the current search.
		/// </summary>
		public void AbortSearch( )
		{
			// Check to see if it the worker is still running, will be null when finished normally
			if( _worker != null )
			{
				if( Log.IsDebugLoggingEnabled )
					Log.Debug( "Aborting search thread for: " + _searchTerms );

				// Attempt the thread abort
				_worker.Abort();
			}
		}
	
	}
}
