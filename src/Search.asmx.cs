using System.Web.Services;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common;
using Logging = BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// The SearchWebService descibes the Web Service operations provided by the Search service. The <see cref="Search"/> class provides the corresponding client proxy methods when attempting to consume the Web Service.
    /// <para/>
    /// <para/>
    /// All Web Service methods take <see cref="SecurityCredentials"/> as an argument so that it can authenticate the client call. The <see cref="SearchFactory"/> accepts credentials when a <see cref="Search"/> instance is created.  The <see cref="Search"/> instance provides the credentials during any Web Service method call that requests the proxy perform an operation against the remote Web Service.
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [System.Diagnostics.DebuggerNonUserCode]
    [WebService(Namespace = "http://tempuri.org/")]
    public class SearchWebService : System.Web.Services.WebService
    {
        /// <summary>
        /// Results are returned as binary-formatter bytes, so every returned type must be
        /// serializable and the client must deserialize with matching types.
        /// </summary>
        private WebServicePayload GetPayload(object o)
        {
            WebServicePayload payload = new WebServicePayload();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            f.Serialize(s, o);
            payload.Payload = s.ToArray();

            return payload;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="searchHandler">
        /// 
        /// This specifies handlers used by the Search service to process the search request.
        /// 
        /// </param>
        /// <returns> Returns the search results collection.</returns>
        [WebMethod(MessageName = "PerformSearchSearchHandlersearchHandler")]
        public WebServicePayload PerformSearch(SecurityCredentials credentials, SearchHandler searchHandler)
        {
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                SearchResults result;
                // A fresh service is created and disposed per call, using the credentials the
                // client sent.
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.PerformSearch(searchHandler);
                }
                // Serialized after the service is disposed; the result must not depend on the
                // service still being alive.
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                // Non-BaseException errors are wrapped so clients always receive a search
                // exception type.
                throw new SearchException(e);
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="indexHandler">
        /// 
        /// This specifies handlers used by the Search service to process the index request.
        /// 
        /// </param>
        [WebMethod(MessageName = "PerformIndexIndexHandlerindexHandler")]
        public void PerformIndex(SecurityCredentials credentials, IndexHandler indexHandler)
        {
            // Same pattern as PerformSearch: per-call service, pass-through of BaseException,
            // wrapping of anything else.
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    service.PerformIndex(indexHandler);
                }
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        [WebMethod(MessageName = "PerformFullIndexOnRestart")]
        public void PerformFullIndexOnRestart(SecurityCredentials credentials)
        {
            // Same per-call pattern, with no handler argument.
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    service.PerformFullIndexOnRestart();
                }
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="indexHandler">
        /// 
        /// This specifies handlers used by the Search service to process the index request.
        /// 
        /// </param>
        /// <param name="storedFields">
        /// 
        /// This specifies the fields in the index used to retrieve the document data.
        /// 
        /// </param>
        [WebMethod(MessageName = "PerformIncrementalIndexIndexHandlerindexHandlerstringstoredFields")]
        public void PerformIncrementalIndex(SecurityCredentials credentials, IndexHandler indexHandler, string storedFields)
        {
            // Same per-call pattern; stored fields are passed through unchanged.
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    service.PerformIncrementalIndex(indexHandler, storedFields);
                }
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="securityCredentials">
        /// 
        /// This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.
        /// 
        /// </param>
        /// <param name="searchResults">
        /// 
        /// This specifies the set of results that this operation will be performed against.
        /// 
        /// </param>
        /// <returns> Returns a System.Data.DataSet based on the results.</returns>
        [WebMethod(MessageName = "GetSearchResultsAsDataSetSecurityCredentialssecurityCredentialsSearchResultssearchResults")]
        public WebServicePayload GetSearchResultsAsDataSet(SecurityCredentials credentials, SecurityCredentials securityCredentials, SearchResults searchResults)
        {
            // Credentials authorize the call; securityCredentials is the separate value matched
            // against each result.
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                System.Data.DataSet result;
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.GetSearchResultsAsDataSet(securityCredentials, searchResults);
                }
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="securityCredentials">
        /// 
        /// This specifies the information that must be matched for a document result(from the SearchResults) to be returned as part of this operation.
        /// 
        /// </param>
        /// <param name="searchResults">
        /// 
        /// This specifies the set of results that this operation will be performed against.
        /// 
        /// </param>
        /// <param name="tableDefinitions">
        /// 
        /// If the data was indexed into multiple tables, this parameter can be used in place of the single Table parameter in order to output multiple tables.
        /// 
        /// </param>
        /// <returns> Returns a System.Data.DataSet based on the results.</returns>
        [WebMethod(MessageName = "GetSearchResultsAsDataSetSecurityCredentialssecurityCredentialsSearchResultssearchResultsTableDefinitionCollectiontableDefinitions")]
        public WebServicePayload GetSearchResultsAsDataSet(SecurityCredentials credentials, SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions)
        {
            // Same as the overload above, with table definitions to split the output across
            // several tables.
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                System.Data.DataSet result;
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.GetSearchResultsAsDataSet(securityCredentials, searchResults, tableDefinitions);
                }
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <returns> The current status of this search job.</returns>
        [WebMethod(MessageName = "GetCurrentFullIndexJobStatus")]
        public WebServicePayload GetCurrentFullIndexJobStatus(SecurityCredentials credentials)
        {
            // Status object is serialized to bytes after the service is disposed.
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                FullIndexJobStatus result;
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.GetCurrentFullIndexJobStatus();
                }
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <returns> The current status of this search job.</returns>
        [WebMethod(MessageName = "GetIncrementalIndexJobStatus")]
        public WebServicePayload GetIncrementalIndexJobStatus(SecurityCredentials credentials)
        {
            // Same per-call pattern as the full-index status method.
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                IncrementalIndexJobStatus result;
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.GetIncrementalIndexJobStatus();
                }
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <param name="enable">
        /// 
        /// Indicates whether to enable or disable indexing.
        /// 
        /// </param>
        [WebMethod(MessageName = "EnableIndexingboolenable")]
        public void EnableIndexing(SecurityCredentials credentials, bool enable)
        {
            // Same per-call pattern; nothing is returned.
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    service.EnableIndexing(enable);
                }
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
        }

        /// <summary>
        /// 
        /// This method performs an operation against the Search service.
        /// 
        /// </summary>
        /// <param name="credentials">
        /// 
        /// This specifies the server-side authentication of the client.
        /// 
        /// </param>
        /// <returns> Returns the dtSearch index information.</returns>
        [WebMethod(MessageName = "GetIndexInfo")]
        public WebServicePayload GetIndexInfo(SecurityCredentials credentials)
        {
            // The dtSearch IndexInfo is serialized with the binary formatter, so it must be
            // serializable.
            WebServicePayload retVal = null;
            try
            {
                Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                dtSearch.Engine.IndexInfo result;
                using (Search service = SearchFactory.GetInstance(credentials))
                {
                    result = service.GetIndexInfo();
                }
                retVal = GetPayload(result);
                Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);
            }
            catch (BaseException) { throw; }
            catch (System.Exception e)
            {
                throw new SearchException(e);
            }
            return retVal;
        }
    }
}
