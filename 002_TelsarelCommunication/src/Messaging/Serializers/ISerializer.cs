/*
 * Converts objects of any type to and from a string form.
 */
namespace Telsarel.Communication.Messaging.Serializers
{
    public interface ISerializer
    {
        T Deserialize<T>(string dataToDeserialize);
        string Serialize<T>(T objectToSerialize);
    }
}
