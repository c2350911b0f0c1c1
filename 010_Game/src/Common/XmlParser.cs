/*
 * Parses an XML string with System.Xml and converts the document element, recursively, into a
 * SecurityElement tree that keeps element names, attributes and text.
 */
using System.Security;
using System.Xml;

namespace Engine.Common
{
    // SecurityElement.FromString returns null on .NET, so the tree is built from System.Xml.
    public class XmlParser
    {
        public static SecurityElement LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return ToElement(doc.DocumentElement);
        }

        static SecurityElement ToElement(XmlElement node)
        {
            SecurityElement e = new SecurityElement(node.Name);
            // Values are escaped because SecurityElement rejects attribute values and text that
            // contain raw markup characters such as < or &.
            foreach (XmlAttribute a in node.Attributes)
                e.AddAttribute(a.Name, SecurityElement.Escape(a.Value));
            foreach (XmlNode c in node.ChildNodes)
            {
                if (c is XmlElement)
                    e.AddChild(ToElement((XmlElement)c));
                else if (c is XmlText || c is XmlCDataSection)
                    e.Text = SecurityElement.Escape(c.Value);
            }
            return e;
        }
    }
}
