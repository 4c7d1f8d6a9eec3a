using System.ServiceModel.Channels;
using System.Xml;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Writes bytes as a raw message body: the web encoder sends the content of the Binary element
    /// as it is when the message's body format is Raw.
    /// </summary>
    public class RawBodyWriter : BodyWriter
    {
        private readonly byte[] _content;

        public RawBodyWriter(byte[] content) : base(true)
        {
            _content = content ?? new byte[0];
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement("Binary");
            writer.WriteBase64(_content, 0, _content.Length);
            writer.WriteEndElement();
        }
    }
}
