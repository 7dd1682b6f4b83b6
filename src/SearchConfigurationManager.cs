using BrariVan.Core.Configuration;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Class for managing the configuration information
    /// for the Search component.
    /// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode()]
    public class SearchConfigurationManager
    {
        /// <summary>
        /// Internal constructor to create a new SearchConfigurationManager
        /// instance.
        /// </summary>
    	internal SearchConfigurationManager()
		{
		}
        #region References To Configuration Sections
        private ComponentDeploymentSpec _componentDeploymentSpec;
        private OtherSearchConfiguration _otherSearchConfiguration;
        /// <summary>
        /// Containes general information about the Search component.
        /// </summary>
        public GeneralConfiguration General
        {
            // Each access builds a new instance that rereads configuration, so changes made
            // through one instance are not seen through another until saved.
            get
            {
                return new GeneralConfiguration(false);
            }
        }

        /// <summary>
        /// Same as General, but with accessServiceConfiguration set to true.
        /// </summary>
        public GeneralConfiguration GeneralRemote
        {
            get
            {
                return new GeneralConfiguration(true);
            }
        }

        public SearchDefinitionsConfiguration SearchDefinitions
        {
            get
            {
                // Each access reparses every search definition from configuration and returns a
                // fresh, independent collection.
                return new SearchDefinitionsConfiguration();
            }
        }
		#endregion

        #region Public Properties For Inner Configuration Sections
        /// <summary>
        /// Gets the ComponentDeploymentSpec object that can be used to determine
        /// how this component was deployed.
        /// </summary>
        public virtual ComponentDeploymentSpec DeploymentSpec
        {
            // Created once per manager on first access and then reused.
            get
            {
                if(this._componentDeploymentSpec == null)
                {
                    this._componentDeploymentSpec = new ComponentDeploymentSpec("BrariVan.Core.Search");
                }
                return this._componentDeploymentSpec;
            }
        }
        /// <summary>
        /// Gets the OtherSearchConfiguration that contains configuration for some
        /// additional settings not covered by the existing configuration sections
        /// for Search.
        /// </summary>
        public virtual OtherSearchConfiguration OtherConfiguration
        {
            get
            {
                if(this._otherSearchConfiguration == null)
                {
                    this._otherSearchConfiguration = new OtherSearchConfiguration();
                }
                return this._otherSearchConfiguration;
            }
        }
        #endregion
		
		/// <summary>
		/// Saves the Search component configuration to its configuration section.
		/// </summary>
		/// <param name="componentRootSection">The latest version of the top-level section for the Search component.</param>
        public void SaveConfiguration(ConfigurationSection componentRootSection)
        {
            // Saves under the fixed component name used by DeploymentSpec.
            RampComponentConfiguration.SaveComponentConfiguration("BrariVan.Core.Search", componentRootSection);
        }
    }
}
