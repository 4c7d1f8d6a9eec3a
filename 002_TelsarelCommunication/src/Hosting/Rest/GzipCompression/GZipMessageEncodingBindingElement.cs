/*
 * Takes the place of the message encoding element in a binding's element stack. Message version,
 * properties and cloning are passed to the wrapped element. The encoder factory it hands out wraps
 * the inner factory's encoder. Channel building goes on to the inner context after the element
 * registers itself as a binding parameter, and policy export adds a gzip encoding assertion.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace Telsarel.Communication.Hosting.Rest.GzipCompression
{
    /// <summary>
    /// Message encoding binding element that wraps another one (the web encoder) and hands out a
    /// GZipMessageEncoder around the inner encoder.
    /// </summary>
    public sealed class GZipMessageEncodingBindingElement : MessageEncodingBindingElement, IPolicyExportExtension
    {
        /// <summary>
        /// Every member delegates to this element, so both elements always report the same
        /// settings.
        /// </summary>
        private readonly MessageEncodingBindingElement _innerBindingElement;

        public GZipMessageEncodingBindingElement(MessageEncodingBindingElement innerBindingElement)
        {
            // Null is rejected here because every other member dereferences the inner element.
            if (innerBindingElement == null)
            {
                throw new ArgumentNullException(nameof(innerBindingElement));
            }

            _innerBindingElement = innerBindingElement;
        }

        public override MessageVersion MessageVersion
        {
            get { return _innerBindingElement.MessageVersion; }
            // No separate version is stored, so setting it changes the wrapped element.
            set { _innerBindingElement.MessageVersion = value; }
        }

        public override BindingElement Clone()
        {
            // The inner element is cloned as well, so changes to a cloned binding's encoder
            // settings do not reach the original.
            return new GZipMessageEncodingBindingElement((MessageEncodingBindingElement)_innerBindingElement.Clone());
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            // Each call builds a fresh inner factory and a new wrapping factory around it.
            return new GZipMessageEncoderFactory(_innerBindingElement.CreateMessageEncoderFactory());
        }

        /// <summary>
        /// Reader quotas and the like come from the inner element.
        /// </summary>
        public override T GetProperty<T>(BindingContext context)
        {
            // When the inner element has no value for the requested property, the base element
            // answers instead.
            return _innerBindingElement.GetProperty<T>(context) ?? base.GetProperty<T>(context);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            // The transport below looks for the encoding element among the binding parameters.
            // This element builds no channel of its own.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            // The element is added here as well, because the capability check runs the same lookup
            // in the inner transport.
            context.BindingParameters.Add(this);
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext policyContext)
        {
            // The document only serves to create the assertion element and is never saved.
            var document = new XmlDocument();
            policyContext.GetBindingAssertions().Add(document.CreateElement(
                GZipMessageEncodingPolicyConstants.GZipEncodingPrefix,
                GZipMessageEncodingPolicyConstants.GZipEncodingName,
                GZipMessageEncodingPolicyConstants.GZipEncodingNamespace));
        }

        private class GZipMessageEncoderFactory : MessageEncoderFactory
        {
            /// <summary>
            /// Kept only to report the inner factory's message version.
            /// </summary>
            private readonly MessageEncoderFactory _innerFactory;
            private readonly MessageEncoder _encoder;

            public GZipMessageEncoderFactory(MessageEncoderFactory innerFactory)
            {
                _innerFactory = innerFactory;
                // The wrapper is created once per factory, and every read of Encoder returns it.
                _encoder = new GZipMessageEncoder(innerFactory.Encoder);
            }

            public override MessageEncoder Encoder
            {
                get { return _encoder; }
            }

            public override MessageVersion MessageVersion
            {
                get { return _innerFactory.MessageVersion; }
            }
        }
    }
}
