/*
 * Implements Search by forwarding every operation to the ISearchSecureDelegator in
 * SecureDelegator, adding the SecurityCredentials captured at OnInit as the first argument.
 * Operations, IsRunning, GetInstanceInformation and OnRelease dereference SecureDelegator without
 * a null check. OnReinit, OnRegister and Dispose skip a null delegator. Dispose tells the
 * delegator to dispose, then clears the delegator, credentials and observer.
 */
using System;
using System.Data;
using BrariVan.Core.Credential;
using BrariVan.Framework.Component;
using BrariVan.Utility.Common;
using Logging = BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.Search
{
    [System.Diagnostics.DebuggerNonUserCode]
    public class SearchInterceptor : Search
    {
        /// <summary>
        /// No member of this class assigns it except Dispose, which sets it to null.
        /// </summary>
        public ISearchSecureDelegator SecureDelegator { get; set; }
        /// <summary>
        /// The Host and Port setters discard their values, so a host and port applied by
        /// SearchFactory.GetInstance have no effect here. The getters return the fixed "N/A" and
        /// -1.
        /// </summary>
        public override string Host { get { return "N/A"; } set { } }
        public override int Port { get { return -1; } set { } }

        public override SearchResults PerformSearch(SearchHandler searchHandler)
        {
            // Forwards with the credentials saved by OnInit, which are null if OnInit never ran or
            // Dispose has run.
            return SecureDelegator.PerformSearch(_credentials,searchHandler);
        }

        public override void PerformIndex(IndexHandler indexHandler)
        {
            SecureDelegator.PerformIndex(_credentials,indexHandler);
        }

        public override void PerformFullIndexOnRestart()
        {
            SecureDelegator.PerformFullIndexOnRestart(_credentials);
        }

        public override void PerformIncrementalIndex(IndexHandler indexHandler, string storedFields)
        {
            SecureDelegator.PerformIncrementalIndex(_credentials,indexHandler, storedFields);
        }

        public override DataSet GetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults)
        {
            return SecureDelegator.GetSearchResultsAsDataSet(_credentials,securityCredentials, searchResults);
        }

        public override DataSet GetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions)
        {
            return SecureDelegator.GetSearchResultsAsDataSet(_credentials,securityCredentials, searchResults, tableDefinitions);
        }

        public override FullIndexJobStatus GetCurrentFullIndexJobStatus()
        {
            return SecureDelegator.GetCurrentFullIndexJobStatus(_credentials);
        }

        public override IncrementalIndexJobStatus GetIncrementalIndexJobStatus()
        {
            return SecureDelegator.GetIncrementalIndexJobStatus(_credentials);
        }

        public override void EnableIndexing(bool enable)
        {
            SecureDelegator.EnableIndexing(_credentials,enable);
        }

        public override dtSearch.Engine.IndexInfo GetIndexInfo()
        {
            return SecureDelegator.GetIndexInfo(_credentials);
        }

        /// <summary>
        /// Set only by OnInit and cleared by Dispose. Shared by every forwarded call on this
        /// instance.
        /// </summary>
        private SecurityCredentials _credentials;

        public override void OnInit(object initData)
        {
            // A direct cast: initData of another type throws InvalidCastException, while null is
            // accepted and stored.
            _credentials = (SecurityCredentials)initData;
        }

        public override void OnReinit(object initData)
        {
            // Reinit data goes only to the delegator, so _credentials keeps its OnInit value.
            if (SecureDelegator != null) SecureDelegator.OnReinit(initData);
        }

        public override void OnDispose()
        {
            // Runs the full Dispose, which calls the delegator's OnDispose and clears this
            // instance's fields.
            this.Dispose();
        }

        public override void OnRegister()
        {
            if (SecureDelegator != null) SecureDelegator.OnRegister();
        }

        /// <summary>
        /// Static, so shared by all instances. Example: the first release failure logs and sets the
        /// flag false, later failures from any instance stay silent, and the next successful
        /// release sets it true so a further failure logs again.
        /// </summary>
        private static bool _logOnReleaseError = true;
        private static bool _logOnDisposeError = true;

        public override void OnRelease()
        {
            try
            {
                // With a null SecureDelegator this throws, and the catch below turns that into a
                // single warning like any other failure.
                SecureDelegator.OnRelease();
                _logOnReleaseError = true;
            }
            catch (Exception e)
            {
                if (_logOnReleaseError)
                {
                    Logging.Log.Warn(Search.ServiceLoggingCategory, "Problems releasing Secure Delegator. Details: " + e.Message);
                    _logOnReleaseError = false;
                }
            }
        }

        public override void Dispose()
        {
            try
            {
                // A null delegator skips OnDispose and leaves the log flag as it is.
                if (SecureDelegator != null)
                {
                    SecureDelegator.OnDispose();
                    _logOnDisposeError = true;
                }
            }
            catch (Exception e)
            {
                if (_logOnDisposeError)
                {
                    Logging.Log.Warn(Search.ServiceLoggingCategory, "Problems disposing Secure Delegator. Details: " + e.Message);
                    _logOnDisposeError = false;
                }
            }
            finally
            {

                // Runs whether or not OnDispose threw, so a second Dispose finds a null delegator
                // and only clears fields again.
                SecureDelegator = null;

                _credentials = null;
                // Drops only this instance's reference. The observer that SearchFactory shares
                // with other instances is not disposed.
                _observer = null;
            }
        }

        public override InstanceInformation GetInstanceInformation()
        {
            return SecureDelegator.GetInstanceInformation();
        }

        public override bool IsRunning
        {
            get
            {
                // Needs a delegator that is assigned and not yet disposed.
                return SecureDelegator.IsRunning;
            }
        }

        #region Observer Methods
        /// <summary>
        /// SearchFactory fills this with its single shared observer when one is configured.
        /// </summary>
        private AbstractSearchObserver _observer;
        public override AbstractSearchObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        #endregion
    }
}
