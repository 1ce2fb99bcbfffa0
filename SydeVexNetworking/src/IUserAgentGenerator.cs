/*
 * Declares one method that implementing types supply to produce a user agent string.
 */
namespace SydeVex.Networking
{
    public interface IUserAgentGenerator {
        string GetUserAgent();
    }
}
