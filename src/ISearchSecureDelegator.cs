/*
 * Declares what SearchInterceptor forwards to: each Search operation with an extra leading
 * SecurityCredentials argument, plus IsRunning, instance information, Host and Port, and lifecycle
 * hooks. The interceptor fills that first argument from the credentials it kept at OnInit.
 */
using System;
using System.Data;
using BrariVan.Core.Credential;
using BrariVan.Framework.Component;

namespace BrariVan.Core.Search
{
    public interface ISearchSecureDelegator : IDisposable
    {
        InstanceInformation GetInstanceInformation();
        bool IsRunning { get; }
        string Host { get; set; }
        int Port { get; set; }
        SearchResults PerformSearch(SecurityCredentials credentials, SearchHandler searchHandler);
        void PerformIndex(SecurityCredentials credentials, IndexHandler indexHandler);
        void PerformFullIndexOnRestart(SecurityCredentials credentials);
        void PerformIncrementalIndex(SecurityCredentials credentials, IndexHandler indexHandler, string storedFields);
        /// <summary>
        /// The first credentials come from the interceptor's stored caller credentials. The second,
        /// which both overloads take, are passed through unchanged from the caller.
        /// </summary>
        DataSet GetSearchResultsAsDataSet(SecurityCredentials credentials, SecurityCredentials securityCredentials, SearchResults searchResults);
        DataSet GetSearchResultsAsDataSet(SecurityCredentials credentials, SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions);
        FullIndexJobStatus GetCurrentFullIndexJobStatus(SecurityCredentials credentials);
        IncrementalIndexJobStatus GetIncrementalIndexJobStatus(SecurityCredentials credentials);
        void EnableIndexing(SecurityCredentials credentials, bool enable);
        dtSearch.Engine.IndexInfo GetIndexInfo(SecurityCredentials credentials);
        /// <summary>
        /// SearchInterceptor forwards OnReinit, OnRegister, OnRelease and OnDispose here, but keeps
        /// its own OnInit data instead of forwarding it.
        /// </summary>
        void OnInit(object initData);
        void OnReinit(object initData);
        void OnRegister();
        void OnDispose();
        void OnRelease();
    }
}
