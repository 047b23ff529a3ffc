using System.IO;
using System.Xml;

namespace QuavoTra.Engine.Utility
{
    public static class XMLHelper
    {
        /// <summary>
        /// Writes a new XML file holding only its declaration and an empty root element; the
        /// folder is created where it is missing.
        /// </summary>
        public static void CreateXmlDocument(string path, string rootName, string version, string encoding, string standalone)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration(version, encoding, string.IsNullOrEmpty(standalone) ? null : standalone));
            doc.AppendChild(doc.CreateElement(rootName));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar))));
            doc.Save(path);
        }

        public static XmlNode GetXmlNodeByXpath(XmlDocument doc, string xpath)
        {
            return doc.SelectSingleNode(xpath);
        }

        /// <summary>
        /// The attribute's value, "" where the node or the attribute is missing.
        /// </summary>
        public static string GetXmlAttribute(XmlNode node, string attributeName)
        {
            var attribute = node == null || node.Attributes == null ? null : node.Attributes[attributeName];
            return attribute == null ? "" : attribute.Value;
        }
    }
}
