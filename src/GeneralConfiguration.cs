/*
 * Exposes the "General" subsection of the Search component's configuration as typed properties.
 * Each getter reads the string parameter from the loaded section on every call, parses it, and
 * falls back to a default when the parameter is absent. Each setter writes the value back as a
 * string into that same section and raises a per-setting update flag. SaveChangesCore later copies
 * only the flagged settings into the latest root section. The index connection string comes from
 * the data-access connection configuration instead, which is loaded on first use and disposed
 * together with this object.
 */
using System;
using BrariVan.Utility.CodeGeneration;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common;
using BrariVan.Utility.Common.Logging;
using BrariVan.Utility.Common.SqlCommand;
using BrariVan.Core.DataAccess;
using BrariVan.Core.Configuration;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Provides information about the configuration of the index.
    /// </summary>
	[Serializable]
    public class GeneralConfiguration : ConfigurationDataHandler, IDisposable
	{
        /// <summary>
        /// Set once in the constructor and used by every getter and setter; Dispose sets it to
        /// null, after which those members throw NullReferenceException.
        /// </summary>
        private ConfigurationSection _generalConfigurationSection;
		private ConnectionInformationConfiguration _connectionInformationConfiguration;
        /// <summary>
        /// Loaded from DataAccess.ConfigurationManager on first access and cached, so Dispose only
        /// has something to release if IndexConnectionString was read.
        /// </summary>
        private ConnectionInformationConfiguration ConnectionInformation
		{
			get
			{
				if(this._connectionInformationConfiguration == null)
					this._connectionInformationConfiguration = DataAccess.DataAccess.ConfigurationManager.ConnectionInformationConfiguration;
				return this._connectionInformationConfiguration;
			}
		}
        /// <summary>
		/// Gets/Sets the maximum number of results a search returns.
		/// </summary>
        public int MaxResultsToReturn
        {
            // A missing parameter yields SearchConstants.MaxResultsToReturnDefault.
            get
            {
                int maxResultsToReturn = SearchConstants.MaxResultsToReturnDefault;

                StringConfigurationParameter maxResultsToReturnParameter = this._generalConfigurationSection.GetStringParameter("MaxResultsToReturn");

                if (maxResultsToReturnParameter != null)
                {
                    // A present but unparseable value such as "abc" makes TryParse set the result
                    // to 0, so the caller gets 0 rather than the default.
                    int.TryParse(maxResultsToReturnParameter.Value, out maxResultsToReturn);
                }
                return maxResultsToReturn;
            }
            set
            {
                // The parameter must already exist in the section, because its value is assigned
                // directly with no null check.
                this._generalConfigurationSection.GetStringParameter("MaxResultsToReturn").Value = value.ToString();
                this.ConfigurationUpdateFlags["MaxResultsToReturn"] = true;
            }
        }
        public int DevelopmentNumRowsToIndex
		{
			get
			{
				// Both a missing parameter and an unparseable value yield 0.
				int numberOfRowsToIndex = 0;

				StringConfigurationParameter numberOfRowsToIndexParameter = this._generalConfigurationSection.GetStringParameter("DevelopmentNumRowsToIndex");
				if(numberOfRowsToIndexParameter != null)
				{
					int.TryParse(numberOfRowsToIndexParameter.Value, out numberOfRowsToIndex);
				}
				return numberOfRowsToIndex;
			}
			set
			{
                this._generalConfigurationSection.GetStringParameter("DevelopmentNumRowsToIndex").Value = value.ToString();
			    this.ConfigurationUpdateFlags["DevelopmentNumRowsToIndex"] = true;
			}
		}
		/// <summary>
		/// Indicates whether the Search performance counters should be updated.
		/// </summary>
		public bool DevelopmentEnablePerformanceCounters
		{
			get
			{
                bool enabled = false;
				StringConfigurationParameter enablePerformanceCountersParameter = this._generalConfigurationSection.GetStringParameter("DevelopmentEnablePerformanceCounters");
				if(enablePerformanceCountersParameter != null)
				{					
					// Matching is case-insensitive, so "True" and "FALSE" are accepted, while
					// "yes" or an empty value throws a SearchException.
					string enabledString = enablePerformanceCountersParameter.Value.ToLower();
					if(!"true".Equals(enabledString) && !"false".Equals(enabledString))
					{
						throw new SearchException(SearchErrorCode.SearchConfigurationError, "DevelopmentEnablePerformanceCounters");
					}
					enabled = "true".Equals(enabledString);
				}
				return enabled;
			}
			set
			{
                // bool.ToString writes "True" or "False", which the getter accepts because it
                // lowercases before comparing.
                this._generalConfigurationSection.GetStringParameter("DevelopmentEnablePerformanceCounters").Value = value.ToString();
				this.ConfigurationUpdateFlags["DevelopmentEnablePerformanceCounters"] = true;
			}
		}
        /// <summary>
        /// Gets/Sets the number of rows to execute in an incremental index block.
        /// </summary>
        public int IncrementalIndexBlockSize
		{
			get
			{
				// Same parsing rule as MaxResultsToReturn: absent means the constant default, and
				// an unparseable value means 0.
				int blockSize = SearchConstants.IncrementalIndexBlockSizeDefault;

				StringConfigurationParameter blockSizeParameter = this._generalConfigurationSection.GetStringParameter("IncrementalIndexBlockSize");
				if(blockSizeParameter != null)
				{
					int.TryParse(blockSizeParameter.Value, out blockSize);
				}
				return blockSize;
			}
			set
			{
                this._generalConfigurationSection.GetStringParameter("IncrementalIndexBlockSize").Value = value.ToString();
                this.ConfigurationUpdateFlags["IncrementalIndexBlockSize"] = true;
			}
		}
        /// <summary>
        /// Gets/Sets the number of rows to execute in an full index block.
        /// </summary>
        public int FullIndexBlockSize
		{
			get
			{
				// Absent means SearchConstants.FullIndexBlockSizeDefault, and an unparseable value
				// means 0.
				int blockSize = SearchConstants.FullIndexBlockSizeDefault;

                StringConfigurationParameter blockSizeParameter = this._generalConfigurationSection.GetStringParameter("FullIndexBlockSize");
				if(blockSizeParameter != null)
				{
					int.TryParse(blockSizeParameter.Value, out blockSize);
				}
				return blockSize;
			}
			set
			{
                this._generalConfigurationSection.GetStringParameter("FullIndexBlockSize").Value = value.ToString();
                this.ConfigurationUpdateFlags["FullIndexBlockSize"] = true;
            }
		}
	    /// <summary>
        /// Gets or sets the DatabaseIndexLocation attribute.
        /// </summary>
        public string DatabaseIndexLocation
        {
            get
            {
                StringConfigurationParameter databaseIndexLocationParameter = this._generalConfigurationSection.GetStringParameter("DatabaseIndexLocation");
                // Unlike the numeric settings, this one has no default, so a missing parameter is
                // a configuration error.
                if (databaseIndexLocationParameter == null)
                {
                    throw new SearchException(SearchErrorCode.SearchConfigurationError, "DatabaseIndexLocation");
                }
                return databaseIndexLocationParameter.Value; 
            }
            set
            {
                this._generalConfigurationSection.GetStringParameter("DatabaseIndexLocation").Value = value;
                this.ConfigurationUpdateFlags["DatabaseIndexLocation"] = true;
            }
        }
        /// <summary>
        /// Read-only; it comes from the Search entry of the shared connection information, not from
        /// the General section.
        /// </summary>
        public string IndexConnectionString
		{
			get
			{
				return this.ConnectionInformation.Search.ConnectionString;
			}
		}

		#region Constructors
        /// <summary>
        /// The base class loads the component root for the Search namespace, honouring
        /// accessServiceConfiguration; ComponentRootSection is only available after that base call
        /// runs.
        /// </summary>
        internal GeneralConfiguration(bool accessServiceConfiguration)
            : base(typeof(Search).Namespace, accessServiceConfiguration)
		{
            this._generalConfigurationSection = this.ComponentRootSection.GetSubsection("General");
		}
        #endregion Constructors

        #region Save Changes
        public override ConfigurationDataHandler GetDefaultValues()
		{
            // Builds a separate instance with the same access mode and resets that one, so this
            // instance's values and flags are left unchanged.
            GeneralConfiguration newConfiguration = new GeneralConfiguration(this.AccessServiceConfiguration);
            newConfiguration.RestoreDefaultValues();
			return newConfiguration;
		}

		/// <summary>
		/// Only settings whose update flag was raised by a setter are written to the latest root
		/// section; a flag never raised reads false.
		/// </summary>
		protected override void SaveChangesCore(ConfigurationSection latestComponentRootSection)
		{
            // Values are read back through this instance's getters, so they come from this
            // instance's section with its defaults applied, not from latestComponentRootSection.
            ConfigurationSection generalSection = latestComponentRootSection.GetSubsection("General");
            if (this.ConfigurationUpdateFlags["DatabaseIndexLocation"])
            {
                generalSection.SetParameterValue("DatabaseIndexLocation", this.DatabaseIndexLocation);
            }
            if (this.ConfigurationUpdateFlags["IndexConnectionString"])
            {
                generalSection.SetParameterValue("IndexConnectionString", this.IndexConnectionString);
            }
            if (this.ConfigurationUpdateFlags["MaxResultsToReturn"])
            {
                generalSection.SetParameterValue("MaxResultsToReturn", this.MaxResultsToReturn);
            }
            if (this.ConfigurationUpdateFlags["DevelopmentNumRowsToIndex"])
            {
                generalSection.SetParameterValue("DevelopmentNumRowsToIndex", this.DevelopmentNumRowsToIndex);
            }
            if (this.ConfigurationUpdateFlags["DevelopmentEnablePerformanceCounters"])
            {
                generalSection.SetParameterValue("DevelopmentEnablePerformanceCounters", this.DevelopmentEnablePerformanceCounters);
            }
            if (this.ConfigurationUpdateFlags["IncrementalIndexBlockSize"])
            {
                generalSection.SetParameterValue("IncrementalIndexBlockSize", this.IncrementalIndexBlockSize);
            }
            if (this.ConfigurationUpdateFlags["FullIndexBlockSize"])
            {
                generalSection.SetParameterValue("FullIndexBlockSize", this.FullIndexBlockSize);
            }
        }
        #endregion Save Changes

        #region IDisposable
        public void Dispose()
        {
            this._generalConfigurationSection = null;
            // Disposed only when it was actually loaded by the lazy ConnectionInformation
            // property.
            if (this._connectionInformationConfiguration != null)
            {
                this._connectionInformationConfiguration.Dispose();
                this._connectionInformationConfiguration = null;
            }
        }
        #endregion IDisposable
    }
}
