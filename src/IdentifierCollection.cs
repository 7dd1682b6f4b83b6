namespace BrariVan.Core.Search
{
	using System;
    using System.Collections.Generic;

	/// <summary>
	/// A list of identifiers.
	/// </summary>
	[Serializable]
	public class IdentifierCollection : List<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentifierCollection"/> class.
		/// </summary>
		public IdentifierCollection( )
		{
		}
	}
}
