namespace BrariVan.Core.Search
{
	using System;
	using System.Threading;

	using BrariVan.Utility.Common;
	using BrariVan.Utility.Common.Logging;

	/// <summary>
	/// Defines a class that can notify when the SearchHandler object has completed a search operation
	/// </summary>
	[Serializable]
	public class SearchEventHandler : IDisposable
	{
		/// <summary>
		/// Cleared by IndexHandler.Index and SearchHandler.Search before each run, and set again
		/// when SearchCompleted fires, so single-process callers can poll it.
		/// </summary>
		internal bool					_isCompleted = false;			// Default value is false

		/// <summary>
		/// The instance of the Search Handler object that corresponds to the SearchEventHandler being instatiated.
		/// </summary>
		private SearchHandler			_searchHandler = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchEventHandler"/> class.
		/// </summary>
		public SearchEventHandler ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchEventHandler"/> class.
		/// </summary>
		/// <param name="searchHandler"></param>
		public SearchEventHandler ( SearchHandler searchHandler )
		{
			_searchHandler = searchHandler;
			// The handler registers itself as the handler's marshaller, so SearchHandler.Search
			// can reset its completion flag before each run.
			_searchHandler.SearchCompleted += new SearchHandler.SearchCompletedEventHandler( searchHandler_SearchCompleted );
			_searchHandler._searchEventHandler = this;
		}

		/// <summary>
		/// Describes if the search operation has completed.
		/// </summary>
		public bool IsCompleted { get { return _isCompleted; } }

		private void searchHandler_SearchCompleted( object sender, SearchCompletedEventArgs eventArgs )
		{
			if( Log.IsDebugLoggingEnabled )
				Log.Debug( "Search Completed in Thread(" + Thread.CurrentThread.ManagedThreadId + ") for: " + eventArgs.SearchHandler );

			// Notify waiters that the search is completed
			_isCompleted = true;
		}

		/// <summary>
		/// Performs any clean-up of resources
		/// </summary>
		public void Dispose()
		{
			if( _searchHandler != null )
			{
				// An equal delegate is built here, so this removes the subscription made in the
				// constructor.
				_searchHandler.SearchCompleted -= new SearchHandler.SearchCompletedEventHandler( searchHandler_SearchCompleted );

				// Remove the reference
				_searchHandler = null;
			}
		}
	}
}
