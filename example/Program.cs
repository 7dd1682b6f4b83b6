namespace BrariVan.Core.Search.Example
{
	using System;
	using System.Data;
	using System.Threading;

	/// <summary>
	/// Indexes the sample database, searches the search named first on the command line for the words after it,
	/// and prints each table's rows that were found, or the errors of the search.
	/// </summary>
	public static class Program
	{
		public static int Main( string[] args )
		{
			if( args.Length < 2 )
			{
				Console.Error.WriteLine( "Usage: mono Example.exe SearchName word [word ...]" );
				return 1;
			}

			using( IndexHandler indexHandler = new IndexHandler( null ) )
			using( IndexEventHandler indexEventHandler = new IndexEventHandler( indexHandler ) )
			{
				indexHandler.Index();
				while( !indexEventHandler.IsCompleted ) Thread.Sleep( 50 );
				foreach( string error in indexHandler.Errors ) Console.Error.WriteLine( error );
			}

			using( SearchHandler searchHandler = new SearchHandler( null ) )
			using( SearchEventHandler searchEventHandler = new SearchEventHandler( searchHandler ) )
			{
				searchHandler.SearchName = args[0];
				searchHandler.SearchTerms = string.Join( " ", args, 1, args.Length - 1 );
				searchHandler.Search();
				while( !searchEventHandler.IsCompleted ) Thread.Sleep( 50 );

				SearchResults results = searchHandler.Results;
				// Each error is its message and stack trace, joined by '|'.
				foreach( string error in results.Errors ) Console.WriteLine( "Error: " + error.Split( '|' )[0] );

				using( Search search = SearchFactory.GetInstance( null ) )
				using( DataSet dataSet = search.GetSearchResultsAsDataSet( null, results ) )
				{
					foreach( DataTable table in dataSet.Tables )
					{
						Console.WriteLine( table.TableName + ":" );
						foreach( DataRow row in table.Rows ) Console.WriteLine( "  " + string.Join( " | ", row.ItemArray ) );
					}
				}
			}
			return 0;
		}
	}
}
