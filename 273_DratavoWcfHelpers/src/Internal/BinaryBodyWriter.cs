/*
 * A message body writer that writes a byte array as base64 text inside a single Binary element.
 */
using System.ServiceModel.Channels;
using System;
using System.Xml;

namespace Dratavo.WcfHelpers.Internal
{
    class BinaryBodyWriter : BodyWriter
    {
        byte[] _content;

        /// <summary>
        /// Passing true marks the body as buffered, so it can be written more than once, and each
        /// write encodes the whole array again.
        /// </summary>
        public BinaryBodyWriter(byte[] content) : base(true)
        {
            _content = content;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("Binary");
            writer.WriteBase64(_content, 0, _content.Length);
            writer.WriteEndElement();
        }
    }
}
