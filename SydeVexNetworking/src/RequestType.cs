/*
 * Enumerates the five HTTP methods that a NetworkRequest can carry in its RequestType property.
 */
namespace SydeVex.Networking
{
    public enum RequestType
    {
        Post,
        Get,
        Delete,
        Put,
        Patch
    }
}
