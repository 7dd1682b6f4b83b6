/*
 * Unit tests of SearchHandler properties and SearchException messages that need no database or
 * index. They pin down the name filter produced for a search name, the engine form that
 * SearchTerms returns for entered text, and the message built from an error code and its
 * parameters.
 */
using System;
using BrariVan.Framework.ErrorHandling;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    public class SearchHandlerTests
    {
        [Fact]
        public void FileConditionsSelectTheSearchAndItsIncludedSearches()
        {
            // Tickets is expected to include Inventory, so the filter lists a name pattern for
            // each, in that order.
            Assert.Equal("xfilter(name \"db://Tickets*\" name \"db://Inventory*\" )", new SearchHandler(null) { SearchName = "Tickets" }.FileConditions);
            // An unknown search name fails when FileConditions is read, not when SearchName is
            // set.
            SearchException error = Assert.Throws<SearchException>(() => new SearchHandler(null) { SearchName = "Nowhere" }.FileConditions);
            Assert.Equal("Invalid Search name was specified: Nowhere.", error.Message);
        }

        /// <summary>
        /// The cases show the expected rewriting. A bare word gains a trailing * and adjacent terms
        /// are joined by AND, so "printer chicago" gives " printer*  AND  chicago* ". A leading *
        /// is dropped and an inner one is kept ("*print fo*o"). Quoted phrases get no * and their
        /// punctuation becomes spaces. Text with an unbalanced quote, a leading AND or a trailing
        /// OR is returned exactly as entered.
        /// </summary>
        [Theory]
        [InlineData("printer chicago", " printer*  AND  chicago* ")]
        [InlineData("*print fo*o", " print*  AND  fo*o ")]
        [InlineData("printer OR not chicago", " printer*  OR  not  chicago* ")]
        [InlineData("\"slow network\" office", "\"slow network\" AND  office* ")]
        [InlineData("\"slow/network.\"", "\"slow network \"")]
        [InlineData("printer \"chicago\" office", " printer*  AND \"chicago\" AND  office* ")]
        [InlineData("(printer OR slow) chicago", " (printer*  OR  slow*)  AND  chicago* ")]
        [InlineData("(printer)", " (printer*) ")]
        [InlineData("( printer )", "( printer* )")]
        [InlineData("\"slow network", "\"slow network")]
        [InlineData("  AND printer", "  AND printer")]
        [InlineData("printer OR  ", "printer OR  ")]
        public void SearchTermsAreBuiltForTheEngine(string entered, string built)
        {
            Assert.Equal(built, new SearchHandler(null) { SearchTerms = entered }.SearchTerms);
        }

        [Fact]
        public void ExceptionMessageComesFromTheCodeAndItsParameters()
        {
            InvalidOperationException cause = new InvalidOperationException("no table");
            // The two parameters are joined by a colon in the message, giving
            // "Inventory:WORKSTAT".
            SearchException error = new SearchException(cause, SearchErrorCode.MalformedSearchConfigurationError, "Inventory", "WORKSTAT");
            Assert.Equal("Search Configuration error: Malformed Search configuration for Inventory:WORKSTAT.", error.Message);
            Assert.Same(cause, error.InnerException);
            // A code given with no parameters or cause still yields its own fixed message.
            Assert.Equal("The component could not be initialized.", new SearchException(ErrorCode.ComponentInitializationError).Message);
        }
    }
}
