namespace BrariVan.Core.Search
{
	using System;
    using System.Collections.Generic;

	/// <summary>
	/// A list of error messages.
	/// </summary>
	[Serializable]
	public class ErrorMessageCollection : List<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorMessageCollection"/> class.
		/// </summary>
		public ErrorMessageCollection()
		{
		}
	}
}
