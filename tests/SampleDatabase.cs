/*
 * Rebuilds the sample SQLite database and search index in the test output folder, and runs the
 * component's index and search jobs to completion for the tests. Reset deletes Sample.db and the
 * Index folder, then replays Sample.sql through Execute, so every caller starts from the same rows
 * and no index. Index and Search each start a job and keep an event handler alive while WaitFor
 * polls its completion flag, then read the outcome from the handler. Searches only find rows after
 * Index has run on a fresh Reset. Keys turns one result table into a sorted identifier array that
 * tests can compare.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    /// <summary>
    /// The sample database in the test output folder, made anew from example/Sample.sql, and the component's jobs
    /// over it, waited for as a caller of the component waits.
    /// </summary>
    internal static class SampleDatabase
    {
        public static readonly string IndexPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Index");

        public static void Reset()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.db");
            // File.Delete does not throw when the file is missing, so a first run with no
            // Sample.db still works.
            File.Delete(path);
            // The old index goes too, so a later Index(false) builds from the replayed rows only.
            if (Directory.Exists(IndexPath)) Directory.Delete(IndexPath, true);
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.sql")));
        }

        public static void Execute(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.db")))
            {
                connection.Open();
                // The whole script runs as one command on a fresh connection, and the connection
                // closes once it has run.
                using (SqliteCommand command = new SqliteCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        public static IndexHandler Index(bool isIncremental)
        {
            IndexHandler indexHandler = new IndexHandler(null);
            indexHandler.IsIncremental = isIncremental;
            // The event handler is disposed only after the job reports completion, so completion
            // is never missed.
            using (IndexEventHandler eventHandler = new IndexEventHandler(indexHandler))
            {
                indexHandler.Index();
                WaitFor(() => eventHandler.IsCompleted);
            }
            // Indexing must succeed for any search test to mean anything, so errors fail the test
            // here, unlike Search.
            Assert.Empty(indexHandler.Errors);
            Assert.True(indexHandler.Complete);
            return indexHandler;
        }

        public static SearchResults Search(string searchName, string searchTerms)
        {
            SearchHandler searchHandler = new SearchHandler(null);
            searchHandler.SearchName = searchName;
            searchHandler.SearchTerms = searchTerms;
            // Search does not assert on errors, so tests such as an unknown search name can
            // inspect results.Errors themselves.
            using (SearchEventHandler eventHandler = new SearchEventHandler(searchHandler))
            {
                searchHandler.Search();
                WaitFor(() => eventHandler.IsCompleted);
            }
            return searchHandler.Results;
        }

        /// <summary>
        /// The keys found in the table, in order.
        /// </summary>
        public static string[] Keys(SearchResults results, string tableName)
        {
            TableData tableData;
            // A table with no hits is absent from the results and yields an empty array rather
            // than an exception.
            string[] keys = results.TryGetValue(tableName, out tableData) ? tableData.Identifiers.ToArray() : new string[0];
            // The sort compares strings, not numbers, so "10" would sort before "2".
            Array.Sort(keys);
            return keys;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 10 ms and fails the test with "timed out" once a minute has passed
                // without completion.
                Assert.True(stopwatch.Elapsed < TimeSpan.FromMinutes(1), "timed out");
                Thread.Sleep(10);
            }
        }
    }
}
