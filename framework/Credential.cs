using System;

namespace BrariVan.Core.Credential
{
    /// <summary>
    /// The caller's credentials, handed through the component's operations.
    /// </summary>
    [Serializable]
    public class SecurityCredentials
    {
    }
}
