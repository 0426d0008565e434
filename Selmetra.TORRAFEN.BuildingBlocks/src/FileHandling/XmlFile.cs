using System.Xml;

namespace Selmetra.TORRAFEN.BuildingBlocks.FileHandling
{
    /// <summary>
    /// An XML document read from a file or an address, or built anew, whose elements are found by name.
    /// </summary>
    public class XmlFile
    {
        private readonly XmlDocument document;

        /// <summary>
        /// Loads the document from a file name or an address.
        /// </summary>
        public XmlFile(string fileName)
        {
            document = new XmlDocument();
            document.Load(fileName);
        }

        /// <summary>
        /// Wraps a document; null starts an empty one.
        /// </summary>
        public XmlFile(XmlDocument document)
        {
            this.document = document ?? new XmlDocument();
        }

        /// <summary>
        /// Finds the first element of that name anywhere in the document.
        /// </summary>
        public bool TryToFindNode(out XmlNode node, string name)
        {
            node = document.GetElementsByTagName(name)[0];
            return node != null;
        }

        /// <summary>
        /// The text of the first element of that name; null if there is none.
        /// </summary>
        public string ReadValue(string name)
        {
            return TryToFindNode(out XmlNode node, name) ? node.InnerText : null;
        }

        /// <summary>
        /// Adds an element as the root, or under the first element named parentName.
        /// </summary>
        public XmlNode AddNode(string name, string parentName = null)
        {
            XmlNode parent = document;
            if (parentName != null && !TryToFindNode(out parent, parentName))
                throw new XmlException($"Node '{parentName}' not found");
            return parent.AppendChild(document.CreateElement(name));
        }

        /// <summary>
        /// Sets the text of the first element of that name.
        /// </summary>
        public void WriteValue(string value, string name)
        {
            if (!TryToFindNode(out XmlNode node, name))
                throw new XmlException($"Node '{name}' not found");
            node.InnerText = value ?? string.Empty;
        }

        /// <summary>
        /// Adds an element with its text under the first element named parentName.
        /// </summary>
        public void AddValue(string value, string name, string parentName)
        {
            AddNode(name, parentName).InnerText = value ?? string.Empty;
        }

        /// <summary>
        /// Saves the document, with an XML declaration first when asked for one.
        /// </summary>
        public void SaveDocument(string fileName, bool declaration = false, string version = "1.0", string encoding = "utf-8", string standalone = null)
        {
            if (declaration && !(document.FirstChild is XmlDeclaration))
                document.InsertBefore(document.CreateXmlDeclaration(version, encoding, standalone), document.DocumentElement);
            document.Save(fileName);
        }
    }
}
