/*
 * Integration tests that search the sample data end to end through indexing and SearchHandler.
 * xUnit creates a new instance for each test, so the constructor resets the database and builds a
 * full, non-incremental index before every test. The tests then check which row keys come back per
 * table, the table definitions carried with them, and how errors are reported.
 */
using System;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    public class SearchTests
    {
        public SearchTests()
        {
            SampleDatabase.Reset();
            SampleDatabase.Index(false);
        }

        [Fact]
        public void SearchFindsTheRowsOfItsTablesAndIncludedSearches()
        {
            // Tickets includes Inventory, so workstation rows come back alongside the ticket.
            SearchResults results = SampleDatabase.Search("Tickets", "chicago");
            Assert.Empty(results.Errors);
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(results, "TICKET"));
            Assert.Equal(new[] { "1", "3" }, SampleDatabase.Keys(results, "WORKSTAT"));
            // The count of 3 is the hits across all tables: one ticket plus two workstations.
            Assert.Equal(3, results.ResultsCount);
            TableDefinition workstat = results["WORKSTAT"].TableDefinition;
            Assert.Equal("WS_NUM", workstat.IdentifierColumn);
            Assert.Equal(new[] { "WS_NAME", "MODEL", "LOCATION" }, workstat.Columns);

            // Inventory does not include Tickets, so no TICKET table appears in its results.
            results = SampleDatabase.Search("Inventory", "chicago");
            Assert.Equal(new[] { "1", "3" }, SampleDatabase.Keys(results, "WORKSTAT"));
            Assert.False(results.ContainsKey("TICKET"));
        }

        [Fact]
        public void LocalizedValuesAndAssetPropertiesAreSearched()
        {
            // The displayed value "Hardware" is expected to match, while the code CAT_HW is not;
            // CAT_NET is expected to match ticket 3.
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "Hardware"), "TICKET"));
            Assert.Empty(SampleDatabase.Keys(SampleDatabase.Search("Tickets", "CAT_HW"), "TICKET"));
            Assert.Equal(new[] { "3" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "CAT_NET"), "TICKET"));
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(SampleDatabase.Search("Inventory", "16GB"), "WORKSTAT"));
            // A quoted phrase and a bare word must both match the same workstation.
            Assert.Equal(new[] { "2" }, SampleDatabase.Keys(SampleDatabase.Search("Inventory", "\"operating system\" ubuntu"), "WORKSTAT"));
        }

        [Fact]
        public void TermsCombineWithConjunctionsPhrasesAndParentheses()
        {
            Assert.Equal(new[] { "1", "3" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "print OR slow"), "TICKET"));
            Assert.Equal(new[] { "1" }, SampleDatabase.Keys(SampleDatabase.Search("Tickets", "(print OR slow) chicago"), "TICKET"));
            // NOT removes every ticket that also mentions springfield, leaving none.
            Assert.Empty(SampleDatabase.Keys(SampleDatabase.Search("Tickets", "network NOT springfield"), "TICKET"));
        }

        [Fact]
        public void UnknownSearchNameEndsInAnError()
        {
            SearchResults results = SampleDatabase.Search("Nowhere", "chicago");
            // The failure is carried in Errors rather than thrown, and no table data is returned;
            // the message is followed by a "|" and more text.
            Assert.Empty(results);
            Assert.StartsWith("Invalid Search name was specified: Nowhere.|", results.Errors[0]);
        }
    }
}
