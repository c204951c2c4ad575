using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;

namespace Cognex.CogNode.Services.CustomService
{
    /// <summary>
    /// Reads and writes a web endpoint's messages under Mono as .NET does where Mono's web encoder
    /// ends the process: a POST without a body (with or without a Content-Type) is a message
    /// without a body; a body the encoder cannot read fails the request when the operation reads
    /// it; a fault, which Mono cannot write without an envelope, is answered with its status
    /// alone.
    /// </summary>
    internal class MonoWebEncodingBindingElement : MessageEncodingBindingElement
    {
        private readonly MessageEncodingBindingElement _inner;

        private MonoWebEncodingBindingElement(MessageEncodingBindingElement inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// The binding with its web encoder wrapped; a binding without one is returned as it is.
        /// </summary>
        public static Binding Wrap(Binding binding)
        {
            var custom = new CustomBinding(binding);
            var encoding = custom.Elements.Find<WebMessageEncodingBindingElement>();
            if (encoding == null)
            {
                return binding;
            }
            custom.Elements[custom.Elements.IndexOf(encoding)] = new MonoWebEncodingBindingElement(encoding);
            return custom;
        }

        public override MessageVersion MessageVersion
        {
            get { return _inner.MessageVersion; }
            set { _inner.MessageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new Factory(_inner.CreateMessageEncoderFactory());
        }

        public override BindingElement Clone()
        {
            return new MonoWebEncodingBindingElement((MessageEncodingBindingElement)_inner.Clone());
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            // The transport takes its encoder from the binding parameters.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        private class Factory : MessageEncoderFactory
        {
            private readonly MessageEncoder _encoder;

            public Factory(MessageEncoderFactory inner)
            {
                _encoder = new Encoder(inner.Encoder);
            }

            public override MessageEncoder Encoder
            {
                get { return _encoder; }
            }

            public override MessageVersion MessageVersion
            {
                get { return _encoder.MessageVersion; }
            }
        }

        private class Encoder : MessageEncoder
        {
            private readonly MessageEncoder _inner;

            public Encoder(MessageEncoder inner)
            {
                _inner = inner;
            }

            public override string ContentType
            {
                get { return _inner.ContentType; }
            }

            public override string MediaType
            {
                get { return _inner.MediaType; }
            }

            public override MessageVersion MessageVersion
            {
                get { return _inner.MessageVersion; }
            }

            public override bool IsContentTypeSupported(string contentType)
            {
                return contentType == null || _inner.IsContentTypeSupported(contentType);
            }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                return _inner.ReadMessage(buffer, bufferManager, contentType);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                var body = new MemoryStream();
                stream.CopyTo(body);
                body.Position = 0;
                if (body.Length == 0)
                {
                    return Message.CreateMessage(MessageVersion.None, null);
                }

                try
                {
                    // Read through here: Mono's JSON reader fails only where it meets the fault.
                    return _inner.ReadMessage(body, maxSizeOfHeaders, contentType).CreateBufferedCopy(int.MaxValue).CreateMessage();
                }
                catch (Exception e)
                {
                    return Message.CreateMessage(MessageVersion.None, null, new UnreadableBody(e));
                }
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                return _inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            }

            public override void WriteMessage(Message message, Stream stream)
            {
                if (!message.IsFault)
                {
                    _inner.WriteMessage(message, stream);
                }
            }
        }

        /// <summary>
        /// Fails the operation that reads it. Not as an XmlException, which Mono takes for a
        /// dropped connection and answers 200.
        /// </summary>
        private class UnreadableBody : BodyWriter
        {
            private readonly Exception _error;

            public UnreadableBody(Exception error)
                : base(true)
            {
                _error = error;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                throw new SerializationException(_error.Message, _error);
            }
        }
    }
}
