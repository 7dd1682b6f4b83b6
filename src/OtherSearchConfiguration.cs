using BrariVan.Core.Configuration;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Contains configuration information that is specific to the Search service.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public class OtherSearchConfiguration : OtherComponentConfiguration
    {
        /// <summary>
        /// Fixed component name under which search-specific configuration is looked up.
        /// </summary>
        internal OtherSearchConfiguration() : base("BrariVan.Core.Search") { }
    }
}
