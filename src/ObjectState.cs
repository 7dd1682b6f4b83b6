/*
 * Serializable enum recording whether an object was created, updated or deleted.
 */
namespace BrariVan.Core.Search
{
    [System.Serializable]
    public enum ObjectState
    {
        Created,Updated,Deleted
    }
}
