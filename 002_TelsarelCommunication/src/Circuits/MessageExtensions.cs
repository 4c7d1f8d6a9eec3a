using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;

namespace Telsarel.Communication.Circuits
{
    public static class MessageExtensions
    {
        /// <summary>
        /// Created on first use and shared by SetBody and GetBody. Concurrent first calls may each
        /// create one, and the last assignment is kept.
        /// </summary>
        private static DefaultSerializer _serializer;

        /// <summary>
        /// A convenience extension method for <see cref="Message"/> objects to inject a message into the content.
        /// </summary>
        /// <param name="m">The instance of a <see cref="Message"/></param>
        /// <param name="payload">The object you wish to be the content of your message.</param>
        public static void SetBody(this Message m, object payload)
        {
            if (_serializer == null)
            {
                _serializer = new DefaultSerializer();
            }

            // Content holds the serialized text, so GetBody<T> needs a type the payload
            // deserializes to.
            m.Content = _serializer.Serialize(payload);          
        }

        /// <summary>
        /// A convenience extension method for <see cref="Message"/> objects to retrieve a message in the content.
        /// </summary>
        /// <typeparam name="T">The type of object contained in the message.</typeparam>
        /// <param name="m">The instance of a <see cref="Message"/></param>
        /// <returns>The object in the message.</returns>
        public static T GetBody<T>(this Message m)
        {
            if (_serializer == null)
            {
                _serializer = new DefaultSerializer();
            }

            return _serializer.Deserialize<T>(m.Content);            
        }
    }
}
