namespace BrariVan.Core.Search
{
	using System;

	/// <summary>
	/// Event data passed when a search operation has completed.
	/// </summary>
	[Serializable]
	public class SearchCompletedEventArgs : EventArgs
	{
		private SearchHandler _searchHandler = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchCompletedEventArgs"/> class.
		/// </summary>
		/// <param name="searchHandler"> The SearchHandler instance that raised the event.</param>
		public SearchCompletedEventArgs( SearchHandler searchHandler )
		{
			// The event carries the handler itself, so listeners read Results and IsCompleted from
			// it.
			_searchHandler = searchHandler;
		}

		public SearchHandler SearchHandler { get { return _searchHandler; } }

	}
}
