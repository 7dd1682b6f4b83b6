namespace BrariVan.Core.Search
{
	using System;
    using System.Collections.Generic;

	/// <summary>
	/// A list of search result identifiers.
	/// </summary>
	[Serializable]
	public class SearchResultIdCollection : List<int>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SearchResultIdCollection"/> class.
		/// </summary>
		public SearchResultIdCollection()
		{
		}
	}
}
