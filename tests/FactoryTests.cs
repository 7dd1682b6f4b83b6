/*
 * Checks how SearchFactory builds a Search from the deployment profile. The sample profile gives a
 * native search. An Interceptor instance forwards calls through a secure delegator together with
 * its credentials. A configured observer class is created and called around searches. An
 * implementation class whose assembly cannot be loaded gives a configuration error.
 * RecordingObserver and RecordingDelegator record the calls that reach them. Because the factory
 * keeps its state in static fields, WithDeploymentProfile clears those fields by reflection both
 * before and after each profile change, so each run starts from a factory that reads the profile
 * again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using Xunit;

namespace BrariVan.Core.Search.Tests
{
    /// <summary>
    /// Records the observer calls; cancels the searches it is asked to.
    /// </summary>
    public class RecordingObserver : AbstractSearchObserver
    {
        public readonly List<string> Calls = new List<string>();
        public bool CancelSearches;

        /// <summary>
        /// The observer cancels by copying CancelSearches into the handler's CancelOperation before
        /// the search runs; the calls it records show whether PostPerformSearch followed.
        /// </summary>
        public override void PrePerformSearch(SearchHandler searchHandler) { Calls.Add("PrePerformSearch"); searchHandler.CancelOperation = CancelSearches; }
        public override void PostPerformSearch(SearchHandler searchHandler) { Calls.Add("PostPerformSearch"); }
        /// <summary>
        /// The remaining overrides neither act nor record, so Calls only ever holds the two search
        /// calls.
        /// </summary>
        public override void PrePerformIndex(IndexHandler indexHandler) { }
        public override void PostPerformIndex(IndexHandler indexHandler) { }
        public override void PrePerformFullIndexOnRestart() { }
        public override void PostPerformFullIndexOnRestart() { }
        public override void PrePerformIncrementalIndex(IndexHandler indexHandler, string storedFields) { }
        public override void PostPerformIncrementalIndex(IndexHandler indexHandler, string storedFields) { }
        public override void PreGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults) { }
        public override void PostGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults) { }
        public override void PreGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions) { }
        public override void PostGetSearchResultsAsDataSet(SecurityCredentials securityCredentials, SearchResults searchResults, TableDefinitionCollection tableDefinitions) { }
        public override void PreGetCurrentFullIndexJobStatus() { }
        public override void PostGetCurrentFullIndexJobStatus() { }
        public override void PreGetIncrementalIndexJobStatus() { }
        public override void PostGetIncrementalIndexJobStatus() { }
        public override void PreEnableIndexing(bool enable) { }
        public override void PostEnableIndexing(bool enable) { }
        public override void PreGetIndexInfo() { }
        public override void PostGetIndexInfo() { }
    }

    /// <summary>
    /// A secure delegator that records each call with its arguments.
    /// </summary>
    internal class RecordingDelegator : RealProxy
    {
        public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

        /// <summary>
        /// The proxy is created for ISearchSecureDelegator, so its transparent proxy can be cast to
        /// that interface and each call made on it arrives in Invoke.
        /// </summary>
        public RecordingDelegator() : base(typeof(ISearchSecureDelegator)) { }

        /// <summary>
        /// Every call is recorded. Only methods that return SearchResults get a value back, a new
        /// empty SearchResults; every other method gets null.
        /// </summary>
        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            Calls.Add(call);
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object returnValue = returnType == typeof(SearchResults) ? new SearchResults() : null;
            // The ReturnMessage carries no out arguments (null, count 0) and reuses the call's
            // context, so the caller receives the value as from an ordinary object.
            return new ReturnMessage(returnValue, null, 0, call.LogicalCallContext, call);
        }
    }

    public class FactoryTests
    {
        /// <summary>
        /// Runs the action with a deployment profile whose component parameters are replaced, the factory reading it anew.
        /// </summary>
        private static void WithDeploymentProfile(Action action, params XElement[] parameters)
        {
            // The finally block runs after the using block has written the profile back, so the
            // factory is reset to read the sample profile even when the action throws.
            try
            {
                using (ConfigurationFile profile = new ConfigurationFile("DeploymentProfile.config"))
                {
                    // ReplaceNodes removes every child of the BrariVan.Core.Search section and
                    // puts in only the given parameters, so any setting not passed is absent for
                    // this run.
                    profile.Section("BrariVan.Core.Search").ReplaceNodes(parameters);
                    profile.Save();
                    // The reset comes after Save so that the next GetInstance reads the edited
                    // profile rather than using state built earlier.
                    ResetFactory();
                    action();
                }
            }
            finally
            {
                ResetFactory();
            }
        }

        private static void ResetFactory()
        {
            // The private static fields are found by their names as strings. If a field is
            // renamed, GetField returns null and this line throws a NullReferenceException.
            typeof(SearchFactory).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(SearchFactory).GetField("_observer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(SearchFactory).GetField("_observerClassType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Search).GetField("_configurationManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static XElement Parameter(string name, string value)
        {
            return new XElement("Parameter", new XAttribute("name", name), new XAttribute("value", value));
        }

        [Fact]
        public void SampleProfileGivesTheNativeSearch()
        {
            // With the unedited sample profile, GetInstance gives a SearchNative that is running,
            // has no observer, and reports the host and port it was given.
            using (Search search = SearchFactory.GetInstance(new SecurityCredentials(), "search-host", 8080))
            {
                Assert.IsType<SearchNative>(search);
                Assert.True(search.IsRunning);
                Assert.Null(search.Observer);
                Assert.Equal("search-host", search.GetInstanceInformation().Host);
                Assert.Equal(8080, search.GetInstanceInformation().Port);
            }
            // The factory's own instance information reports this machine's name as the host, not
            // the host passed above.
            Assert.Equal(Environment.MachineName, SearchFactory.GetInstanceInformation().Host);
        }

        [Fact]
        public void InterceptorForwardsWithTheCredentialsItWasGiven()
        {
            WithDeploymentProfile(() =>
            {
                SecurityCredentials credentials = new SecurityCredentials();
                RecordingDelegator delegator = new RecordingDelegator();
                SearchInterceptor search = Assert.IsType<SearchInterceptor>(SearchFactory.GetInstance(credentials));
                // The recording proxy takes the place of the secure delegator, so the forwarded
                // calls can be checked directly.
                search.SecureDelegator = (ISearchSecureDelegator)delegator.GetTransparentProxy();
                SearchHandler searchHandler = new SearchHandler(credentials);
                search.PerformSearch(searchHandler);
                search.EnableIndexing(false);
                Assert.Equal(new[] { "PerformSearch", "EnableIndexing" }, delegator.Calls.ConvertAll(call => call.MethodName));
                // Each forwarded call has the credentials given to GetInstance put before its own
                // arguments: PerformSearch(handler) becomes (credentials, handler), and
                // EnableIndexing(false) becomes (credentials, false).
                Assert.Equal(new object[] { credentials, searchHandler }, delegator.Calls[0].Args);
                Assert.Equal(new object[] { credentials, false }, delegator.Calls[1].Args);
            },
            Parameter("ImplementationClass", "BrariVan.Core.Search.Search, BrariVan.Core.Search"),
            Parameter("InstanceType", "Interceptor"));
        }

        [Fact]
        public void ConfiguredObserverIsCalledAroundOperationsAndCanCancelThem()
        {
            // The sample database is reset and indexed before the profile changes, so a Tickets
            // search for printer finds exactly one document.
            SampleDatabase.Reset();
            SampleDatabase.Index(false);
            WithDeploymentProfile(() =>
            {
                SearchHandler searchHandler = new SearchHandler(null) { SearchName = "Tickets", SearchTerms = "printer" };
                using (Search search = SearchFactory.GetInstance(null))
                {
                    // The observer named by ObserverClass is created by the factory and exposed
                    // through Observer, so the test can reach the same instance that the search
                    // calls.
                    RecordingObserver observer = Assert.IsType<RecordingObserver>(search.Observer);
                    Assert.Single(search.PerformSearch(searchHandler));
                    Assert.Equal(new[] { "PrePerformSearch", "PostPerformSearch" }, observer.Calls);

                    observer.Calls.Clear();
                    // With cancelling on, PrePerformSearch still runs, but the search does not and
                    // neither does PostPerformSearch, and PerformSearch returns an empty result.
                    observer.CancelSearches = true;
                    Assert.Empty(search.PerformSearch(searchHandler));
                    Assert.Equal(new[] { "PrePerformSearch" }, observer.Calls);
                }
            },
            Parameter("ImplementationClass", "BrariVan.Core.Search.Search, BrariVan.Core.Search"),
            Parameter("ObserverClass", typeof(RecordingObserver).AssemblyQualifiedName));
        }

        [Fact]
        public void ImplementationClassThatCannotBeLoadedIsAConfigurationError()
        {
            WithDeploymentProfile(() =>
            {
                // The expected message names SearchNative with the configured assembly, not the
                // Search class that the profile gives, and it is raised as a
                // ConfigurationException.
                ConfigurationException error = Assert.Throws<ConfigurationException>(() => SearchFactory.GetInstance(null));
                Assert.Equal("Configuration bootstrap error: Cannot load type: BrariVan.Core.Search.SearchNative, NoSuchAssembly", error.Message);
            },
            Parameter("ImplementationClass", "BrariVan.Core.Search.Search, NoSuchAssembly"));
        }
    }
}
