using System;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.Component;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common;
using Logging = BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// <see cref="SearchFactory"/> instances <see cref="Search"/> objects. The <see cref="Search"/> object is the main API for the Search service.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public static class SearchFactory
    {
        /// <summary>
        /// Indicates whether the Search service is running.
        /// </summary>
        public static bool IsRunning
        {
            // Passes no credentials, so this only works when the configured instance type accepts
            // a null credential.
            get { using (Search service = GetInstance(null)) return service.IsRunning; }
        }

        /// <summary>
        /// Returns instance information of the Search service.
        /// </summary>
        public static InstanceInformation GetInstanceInformation()
        { using (Search service = GetInstance(null)) return service.GetInstanceInformation(); }

        /// <summary>
        /// Returns a <see cref="Search"/> object for the current instance type.  The instance type is configured in the BrariVan Core configuration file.
        /// </summary>
        /// <param name="credentials">
        /// Credentials to authorize to the internal <see cref="Search"/> service.  Credentials can be <c>null</c> unless the instance type is <c>WebService</c>.
        /// </param>
        /// <returns>
        /// Returns a <see cref="Search"/> object.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The <c>Search</c> object instance type is specified in the deployment profile configuration file.
        /// </para>
        /// <para>
        /// A <c>Search</c> object takes up resources. It is recommended that you retrieve a <c>Search</c> object with the <c>using</c> statement
        /// so that it will appropriately release resources when no longer used.  For example:
        /// <code>
        /// using (Search service = SearchFactory.GetInstance())
        /// { ... }
        /// </code>
        /// 	</para>
        /// </remarks>
        /// <exception cref="SearchException">
        /// Error occurs while initializing the returned <see cref="Search"/> instance.
        /// </exception>
        /// <exception cref="ConfigurationException">
        /// Error occurs while reading the configuration.
        /// </exception>
        public static Search GetInstance(SecurityCredentials credentials)
        { return GetInstance(ComponentInstanceType.WebService, credentials, null, 0); }

        public static Search GetInstance(SecurityCredentials credentials, string host, int port)
        { return GetInstance(ComponentInstanceType.WebService, credentials, host, port); }

        /// <summary>
        /// Every public overload requests WebService, so the Native and default branches below are
        /// reached only through this private method.
        /// </summary>
        private static Search GetInstance(ComponentInstanceType requestedInstanceType, SecurityCredentials credentials, string host, int port)
        {
            try
            {
                // Double-checked initialization: the unlocked test skips the lock once set, and
                // the second test inside the lock stops two racing threads from both reading
                // configuration.
                if (_isInitialized == false)
                {
                    lock (FactoryInitializationLock)
                    {
                        if (_isInitialized == false)
                        {
                            InitializeDeploymentInformation();

                            // The implementation class is needed to build the type name below, so
                            // an empty value fails fast with a configuration error.
                            if (ValueUtility.IsEmptyOrNullString(_wrapperImplementationClass)) throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Implementation class not specified in configuration.");

                            // Native is the fallback; WebService uses the configured instance type
                            // only when one is set, and any other requested type names itself.
                            string configuredInstanceType = ComponentInstanceType.Native.ToString();
                            switch (requestedInstanceType)
                            {
                                case ComponentInstanceType.Native:
                                    break;
                                case ComponentInstanceType.WebService:
                                    if (ValueUtility.IsNotEmptyOrNullString(_configuredInstanceType)) configuredInstanceType = _configuredInstanceType;
                                    break;
                                default:
                                    configuredInstanceType = requestedInstanceType.ToString();
                                    break;
                            }

                            // Timing covers only the one-time type resolution, not instance
                            // creation.
                            Stopwatch stopwatch = Logging.Log.TraceIn(Search.ServiceLoggingCategory);
                            String[] verifyClass = _wrapperImplementationClass.Split(',');

                            // Keeps the namespace of the configured class and swaps its class name
                            // for "Search" plus the instance type, then re-appends the assembly
                            // part. For "A.B.Impl, Asm" and type "Native" this gives
                            // "A.B.SearchNative, Asm". Throws if the setting has no comma or no
                            // dot.
                            string cleanImplClassName = verifyClass[0].Substring(0, verifyClass[0].LastIndexOf(".")) + ".Search" + configuredInstanceType + "," + verifyClass[1];
                            _wrapperImplementationClassType = Type.GetType(cleanImplClassName);
                            if (_wrapperImplementationClassType == null) throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Cannot load type: " + cleanImplClassName);

                            // The observer is optional; an observer class that is named but cannot
                            // be loaded still stops initialization.
                            if (ValueUtility.IsNotEmptyOrNullString(_observerClass))
                            {
                                _observerClassType = Type.GetType(_observerClass);
                                if (_observerClassType == null) throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Cannot load type: " + _observerClass);
                            }

                            Logging.Log.TraceOut(Search.ServiceLoggingCategory, stopwatch);

                            // Set last, so a failure above leaves the factory uninitialized and
                            // the next call retries reading configuration.
                            _isInitialized = true;
                        }
                    }
                }

                // A new instance is created on every call; only the resolved types are cached.
                Search service = null;
                if (_wrapperImplementationClassType != null)
                {
                    service = (Search)Activator.CreateInstance(_wrapperImplementationClassType);
                    // Host and port override defaults only when a non-empty host and a positive
                    // port are given; the credential-only overload passes null and 0 so neither is
                    // set.
                    if (ValueUtility.IsNotEmptyOrNullString(host)) service.Host = host;
                    if (port > 0) service.Port = port;
                    // Init data is the credentials object, which may be null.
                    service.OnInit(credentials);
                }

                if (_observerClassType != null)
                {
                    if (service != null)
                    {
                        // The observer is created lazily once, under the lock, and shared by every
                        // instance.
                        lock (FactoryInitializationLock)
                        {
                            if (Observer == null) Observer = (AbstractSearchObserver)Activator.CreateInstance(_observerClassType);
                        }
                        service.Observer = Observer;
                    }
                }
                return service;
            }
            catch (BaseException) { throw; }
            catch (Exception e)
            {
                // BaseException subtypes pass through untouched; anything else is logged and
                // wrapped as a component initialization error.
                Logging.Log.Error(Search.ServiceLoggingCategory, e);
                throw new SearchException(e, ErrorCode.ComponentInitializationError);
            }
        }

        //
        // DATA MEMBERS
        //

        private static bool _isInitialized;

        private static string _wrapperImplementationClass;
        private static Type _wrapperImplementationClassType;
        private static string _configuredInstanceType;

        private static AbstractSearchObserver _observer;

        private static string _observerClass;
        private static Type _observerClassType;

        private static object FactoryInitializationLock = new object();

        //
        // OBSERVER/OBSERVABLE
        //

        /// <summary>
        /// Gets or sets a <see cref="Search"/> observer.
        /// </summary>
        /// <remarks>
        /// The <see cref="SearchFactory"/> sets a <see cref="Search"/> observer if one was configured and it has not already been set.
        /// The observer being set is a singleton instance.  It is shared by all <see cref="Search"/> instances, which means the
        /// common concern objects perform operations independent of the search subject the <see cref="Search"/> represents.
        /// Compare to setting the observer for an individual <see cref="Search"/> instance to represent an observer
        /// doing operations in the context of a specific search, when and only when required to target a particular context.
        /// </remarks>
        private static AbstractSearchObserver Observer { get { return _observer; } set { _observer = value; } }

        /// <summary>
        /// Reads all three settings together so they come from the same configuration snapshot.
        /// </summary>
        private static void InitializeDeploymentInformation()
        {
            _wrapperImplementationClass = Search.ConfigurationManager.DeploymentSpec.ImplementationClass;
            _observerClass = Search.ConfigurationManager.DeploymentSpec.ObserverClass;
            _configuredInstanceType = Search.ConfigurationManager.DeploymentSpec.InstanceType;
        }
    }
}
