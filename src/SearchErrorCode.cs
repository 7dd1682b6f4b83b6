/*
 * Lists the search component's error codes as static, read-only instances of one sealed type, each
 * pairing a "Core.Search." code string with a default message template. Templates with {0} or {1}
 * expect that many arguments; SearchHandler throws a SearchException with InvalidSearchNameError
 * and the search name.
 */
namespace BrariVan.Core.Search
{
    using System;

    using BrariVan.Framework.ErrorHandling;

    [Serializable]
    public sealed class SearchErrorCode : ErrorCode
    {
        /// <summary>
        /// The private constructor keeps the set closed, so only the static fields below create
        /// instances.
        /// </summary>
        private SearchErrorCode( string code ) : base( code )
        {
        }

        [DefaultErrorMessage("Invalid data has been detected when building search results.")]
        public static readonly SearchErrorCode DataError = new SearchErrorCode("Core.Search.001");

        [DefaultErrorMessage("Invalid configuration data: {0}.")]
        public static readonly SearchErrorCode SearchConfigurationError = new SearchErrorCode("Core.Search.002");

        /// <summary>
        /// Raised by SearchHandler.BuildFileConditions when no search definition matches the search
        /// name.
        /// </summary>
        [DefaultErrorMessage("Invalid Search name was specified: {0}.")]
        public static readonly SearchErrorCode InvalidSearchNameError = new SearchErrorCode("Core.Search.003");
        
        [DefaultErrorMessage("Search Configuration error: No Search definition found for {0}.")]
        public static readonly SearchErrorCode NoSearchDefinitionFoundError = new SearchErrorCode("Core.Search.004");

        [DefaultErrorMessage("Search Configuration error: Invalid Search Definition: No Tables section for {0}.")]
        public static readonly SearchErrorCode NoTablesSectionForSearchDefinitionError = new SearchErrorCode("Core.Search.005");

        /// <summary>
        /// The only template that takes two arguments.
        /// </summary>
        [DefaultErrorMessage("Search Configuration error: Malformed Search configuration for {0}:{1}.")]
        public static readonly SearchErrorCode MalformedSearchConfigurationError = new SearchErrorCode("Core.Search.006");

        [DefaultErrorMessage("An error occurred when loading data for Search index creation")]
        public static readonly SearchErrorCode IndexCreationDataLoadError = new SearchErrorCode("Core.Search.007");
    }
}
