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
            Assert.Equal("xfilter(name \"db://Tickets*\" name \"db://Inventory*\" )", new SearchHandler(null) { SearchName = "Tickets" }.FileConditions);
            SearchException error = Assert.Throws<SearchException>(() => new SearchHandler(null) { SearchName = "Nowhere" }.FileConditions);
            Assert.Equal("Invalid Search name was specified: Nowhere.", error.Message);
        }

        [Fact]
        public void ExceptionMessageComesFromTheCodeAndItsParameters()
        {
            InvalidOperationException cause = new InvalidOperationException("no table");
            SearchException error = new SearchException(cause, SearchErrorCode.MalformedSearchConfigurationError, "Inventory", "WORKSTAT");
            Assert.Equal("Search Configuration error: Malformed Search configuration for Inventory:WORKSTAT.", error.Message);
            Assert.Same(cause, error.InnerException);
            Assert.Equal("The component could not be initialized.", new SearchException(ErrorCode.ComponentInitializationError).Message);
        }
    }
}
