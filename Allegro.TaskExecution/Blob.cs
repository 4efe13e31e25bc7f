/*
 * Stores a byte array as base64 text split across repeated B child elements and rebuilds it on
 * load. Saving writes the base content first, then one element per 30000-byte block. Loading runs
 * the base load, gathers every al:B child in document order, joins their text and decodes it once.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Represents a persistent item holding binary content.
    /// </summary>
    public class Blob : PersistentItem
    {
        /// <summary>
        /// A multiple of three, so every full block encodes to base64 without padding and the
        /// joined chunks decode as one string.
        /// </summary>
        private const int BlockSize = 30000;

        private byte[] _byteArray;
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Blob()
        {
        }

        public Blob(byte[] content)
        {
            this._byteArray = content;
        }
        #endregion

        public byte[] ByteArray
        {
            get { return _byteArray; }
            set { _byteArray = value; }
        }

        #region Persistence
        /// <summary>
        /// Saves the object to a Xml Writer.
        /// </summary>
        /// <param name="writer">The XML Writer.</param>
        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
            base.SaveContent(writer, persistenceContext);
            // There is always at least one block: an empty array writes one empty element, and
            // exactly 60000 bytes writes a third, empty one.
            int blocks = this._byteArray.Length / BlockSize + 1;
            for (int i = 0; i < blocks; i++)
            {
                writer.WriteStartElement("B", XmlNamespace);
                int start = i * BlockSize;
                // Full blocks take 30000 bytes and the last takes the rest; for example, 45000
                // bytes gives 30000 then 15000.
                int nChars = (i + 1) * Blob.BlockSize <= this._byteArray.Length ? BlockSize : this._byteArray.Length - start;
                writer.WriteBase64(this._byteArray, i * BlockSize, nChars);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads the object from an XPath Navigator.
        /// </summary>
        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext)
        {
            base.LoadContent(itemNode, persistenceContext);
            XmlNamespaceManager NSMgr = persistenceContext.NamespaceManager;
            // The al prefix must be mapped in the context's namespace manager. With no B children,
            // the existing array is kept.
            XPathNodeIterator contentChunks = itemNode.Select("al:B", NSMgr);
            if (contentChunks.Count > 0)
            {
                StringBuilder content = new StringBuilder(contentChunks.Count * Blob.BlockSize);
                foreach (XPathNavigator node in contentChunks)
                {
                    content.Append(node.Value);
                }
                this._byteArray = Convert.FromBase64String(content.ToString());
            }
        }
        #endregion
    }
}
