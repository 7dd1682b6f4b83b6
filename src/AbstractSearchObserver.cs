using BrariVan.Core.Credential;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// This is an object which can be registered with any Search service instance. Developers
    /// make use of an observer to capture functionality which will always applied.  When
    /// the Search service detects it has an observer, it will call that observer before and after
    /// it performs certain operations.
    /// <para/>
    /// For example, one search instance may be part of the web service, and another search instance may be embedded part of an
    /// engine class library that's embedded in a desktop client. We may like to make use of an observer to branch off
    /// code which will always track user activity, without regard how the Search instance has been called.
    /// <para/>
    /// It is possible to registere more than one observer with the Search service, but it is a mechanism a process
    /// will make use of within a single runtime. Developers need to be careful how they
    /// start observers to not cause stability issues by having too many observing threads, or
    /// more observers than there are cores to handle the workload.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public abstract class AbstractSearchObserver
    {
        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.PerformSearch"/> operation.
        /// </summary>
        /// <param name="searchHandler">The <see cref="SearchHandler"/> invoking the operation.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="SearchHandler.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PrePerformSearch(SearchHandler searchHandler);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.PerformSearch"/> operation.
        /// </summary>
        /// <param name="searchHandler">The <see cref="SearchHandler"/> used in the performed operation.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostPerformSearch(SearchHandler searchHandler);

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.PerformIndex"/> operation.
        /// </summary>
        /// <param name="indexHandler">The <see cref="IndexHandler"/> invoking the operation.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="IndexHandler.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PrePerformIndex(IndexHandler indexHandler);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.PerformIndex"/> operation.
        /// </summary>
        /// <param name="indexHandler">The <see cref="IndexHandler"/> used in the performed operation.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostPerformIndex(IndexHandler indexHandler);

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.PerformFullIndexOnRestart"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can stop an operation by throwing an exception in this method.
        /// </para>
        /// </remarks>
        public abstract void PrePerformFullIndexOnRestart();

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.PerformFullIndexOnRestart"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostPerformFullIndexOnRestart();

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.PerformIncrementalIndex"/> operation.
        /// </summary>
        /// <param name="indexHandler">The <see cref="IndexHandler"/> invoking the operation.</param>
        /// <param name="storedFields">The list of stored fields to include in the index operation.  For fields of type <see cref="FieldType.Blob"/> it's value should be a file path to the stored field value; otherwise, the field value should always be a string.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="IndexHandler.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PrePerformIncrementalIndex(IndexHandler indexHandler, string storedFields);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.PerformIncrementalIndex"/> operation.
        /// </summary>
        /// <param name="indexHandler">The <see cref="IndexHandler"/> used in the performed operation.</param>
        /// <param name="storedFields">The list of stored fields to include in the index operation.  For fields of type <see cref="FieldType.Blob"/> it's value should be a file path to the stored field value; otherwise, the field value should always be a string.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostPerformIncrementalIndex(IndexHandler indexHandler, string storedFields);

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.GetSearchResultsAsDataSet"/> operation.
        /// </summary>
        /// <param name="securityCredentials">This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.</param>
        /// <param name="searchResults">The <see cref="SearchResults"/> used in the operation.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="SearchHandler.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PreGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.GetSearchResultsAsDataSet"/> operation.
        /// </summary>
        /// <param name="securityCredentials">This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.</param>
        /// <param name="searchResults">The <see cref="SearchResults"/> used in the operation.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults);

        /// <summary>
        /// Invoked before performing a <see cref="Search.GetSearchResultsAsDataSet(securityCredentials, searchResults, tableDefinitions)"/> operation.
        /// </summary>
        /// <param name="securityCredentials">This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.</param>
        /// <param name="searchResults">The <see cref="SearchResults"/> used in the operation.</param>
        /// <param name="tableDefinitions">If the data was indexed into multiple tables, this parameter can be used in place of the single Table parameter in order to output multiple tables.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="SearchHandler.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PreGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.GetSearchResultsAsDataSet(securityCredentials, searchResults, tableDefinitions)"/> operation.
        /// </summary>
        /// <param name="securityCredentials">This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.</param>
        /// <param name="searchResults">The <see cref="SearchResults"/> used in the operation.</param>
        /// <param name="tableDefinitions">If the data was indexed into multiple tables, this parameter can be used in place of the single Table parameter in order to output multiple tables.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions);

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.GetCurrentFullIndexJobStatus"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can stop an operation by throwing an exception in this method.
        /// </para>
        /// </remarks>
        public abstract void PreGetCurrentFullIndexJobStatus();

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.GetCurrentFullIndexJobStatus"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostGetCurrentFullIndexJobStatus();

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.GetIncrementalIndexJobStatus"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can stop an operation by throwing an exception in this method.
        /// </para>
        /// </remarks>
        public abstract void PreGetIncrementalIndexJobStatus();

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.GetIncrementalIndexJobStatus"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostGetIncrementalIndexJobStatus();

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.EnableIndexing"/> operation.
        /// </summary>
        /// <param name="enable">Indicates whether to enable or disable indexing.</param>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="Search.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PreEnableIndexing(bool enable);

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.EnableIndexing"/> operation.
        /// </summary>
        /// <param name="enable">Indicates whether to enable or disable indexing.</param>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostEnableIndexing(bool enable);

        /// <summary>
        /// Invoked by the Search service before performing a <see cref="Search.GetIndexInfo"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can stop an operation by setting <see cref="Search.CancelOperation"/>.
        /// </para>
        /// </remarks>
        public abstract void PreGetIndexInfo();

        /// <summary>
        /// Invoked by the Search service after performing a <see cref="Search.GetIndexInfo"/> operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You can see that the operation was invoked and determine if it finished properly.  This method
        /// is only called by the Search service if no exceptions are thrown while processing the operation.
        /// </para>
        /// </remarks>
        public abstract void PostGetIndexInfo();
    }
}
