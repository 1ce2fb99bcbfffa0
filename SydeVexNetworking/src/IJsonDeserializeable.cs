/*
 * Declares one parameterless method, DeserializeJson, with no result, that implementing types must
 * supply.
 */
namespace SydeVex.Networking
{
    public interface IJsonDeserializeable
    {
        void DeserializeJson();
    }
}
