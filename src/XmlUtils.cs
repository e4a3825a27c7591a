/*
 * Static helpers for System.Xml work: formatting dates for XSD, building a path string for a node,
 * and reading and writing documents and schemas to files or strings. Others read and set
 * attributes and child text, or collect namespace declarations into an XmlNamespaceManager. The
 * helpers share no state, and each works only on the node, document, schema or file it is given.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Com.SellaTo.Utils
{
    internal class XmlUtils
    {
        /// <summary>
        /// XSD dates and times (yyyy-MM-ddThh:mm:sszzz)
        /// </summary>
        public const string XML_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        public static string ConvertToXmlSchemaDateTime(DateTime dt)
        {
            // The invariant culture keeps digits and separators fixed, and zzz appends the offset
            // in a form such as +02:00.
            return dt.ToString(XML_DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetPath(XmlNode node)
        {
            return XmlUtils.GetPath(node, true);
        }

        /// <summary>
        /// Walks from the node up to the document, prepending /name for each level. With
        /// includeIndices, a name shared by several siblings gets a 1-based position: the second of
        /// two item elements under list under root gives /root/list/item[2].
        /// </summary>
        public static string GetPath(XmlNode node, bool includeIndices)
        {
            StringBuilder path = new StringBuilder();
            for (XmlNode parent = node; parent != null && parent != node.OwnerDocument; )
            {
                int elemNum = 0;
                int numElem = 0;
                XmlNode child = parent;
                parent = parent.ParentNode;
                if (parent != null)
                {
                    // Siblings are counted by Name across all child node types, and elemNum
                    // captures the running count when the loop reaches the node itself.
                    foreach (XmlNode c in parent.ChildNodes)
                    {
                        if (c.Name == child.Name)
                        {
                            numElem++;
                        }
                        if (c == child)
                        {
                            elemNum = numElem;
                        }
                    }
                }
                // A name unique among its siblings gets no index, even when indices are asked for.
                if (numElem <= 1 || !includeIndices)
                {
                    path.Insert(0, string.Format("/{0}", child.Name));
                }
                else
                {
                    path.Insert(0, string.Format("/{0}[{1}]", child.Name, elemNum));
                }
            }
            return path.ToString();
        }

        public static string ReadXml(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities.
            xml.XmlResolver = null;
            xml.Load(fileName);
            StringWriter str = new StringWriter();
            // The writer keeps its default settings, so the text comes back without added
            // indentation.
            XmlTextWriter xtw = new XmlTextWriter(str);
            xml.WriteTo(xtw);
            return str.ToString();
        }

        public static void WriteXml(XmlDocument xml, string fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";
            
            // Output is UTF-8 with one tab per nesting level.
            XmlWriter writer = XmlWriter.Create(fileName, settings);
            xml.WriteTo(writer);
            writer.Flush();
            writer.Close();
        }

        public static string ToString(XmlDocument xml)
        {
            StringBuilder str = new StringBuilder();
            XmlTextWriter writer = new XmlTextWriter(new StringWriter(str));
            // Indents one tab per level and builds the text in memory rather than in a file.
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            xml.WriteTo(writer);
            return str.ToString();
        }

        public static void WriteXsd(XmlSchema xsd, string fileName)
        {
            XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            // The finally block closes the file even if writing the schema throws.
            try
            {
                xsd.Write(writer);
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }

        public static XmlSchema LoadXmlSchema(string xsdConstruct)
        {
            StringReader strReader = new StringReader(xsdConstruct);
            XmlTextReader xmlReader = new XmlTextReader(strReader);
            xmlReader.XmlResolver = null;
            // With no validation handler passed, XmlSchema.Read throws on schema errors instead of
            // reporting them.
            XmlSchema xsd = XmlSchema.Read(xmlReader, null);
            strReader.Close();
            xmlReader.Close();
            return xsd;
        }

        public static void SetXmlNodeAttribute(XmlNode node, string attrName, string attrVal)
        {
            // Null nodes, and nodes without an attribute collection such as text nodes, are
            // ignored.
            if (node == null || node.Attributes == null)
            {
                return;
            }
            XmlAttribute a = node.Attributes[attrName];
            // Creates the attribute when it is missing; otherwise only its value is overwritten.
            if (a == null)
            {
                a = node.OwnerDocument.CreateAttribute(attrName);
                node.Attributes.Append(a);
            }
            a.Value = attrVal;
        }

        public static string GetXmlNodeAttribute(XmlNode node, string attrName)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            XmlAttribute a = node.Attributes[attrName];
            if (a == null)
            {
                return null;
            }
            return a.Value;
        }

        /// <summary>
        /// Matches by local name and namespace URI, so whatever prefix the document uses does not
        /// matter.
        /// </summary>
        public static string GetXmlNodeAttribute(XmlNode node, string attrName, string namespaceURI)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            XmlAttribute a = node.Attributes[attrName, namespaceURI];
            if (a == null)
            {
                return null;
            }
            return a.Value;
        }

        /// <summary>
        /// Returns the InnerText of the first direct child whose LocalName matches, ignoring prefix
        /// and namespace, or null when none matches.
        /// </summary>
        public static string GetChildValue(XmlNode node, string childName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == childName)
                {
                    return child.InnerText;
                }
            }
            return null;
        }

        public static XmlNode GetChild(XmlNode node, string childName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == childName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a child with no namespace when none matches; setting InnerText then replaces all
        /// existing content of the child.
        /// </summary>
        public static void SetChildValue(XmlNode node, string childName, string childVal)
        {
            XmlDocument xd = node.OwnerDocument;
            XmlNode child = GetChild(node, childName);
            if (child == null)
            {
                child = xd.CreateElement(childName);
                node.AppendChild(child);
            }
            child.InnerText = childVal;
        }

        public static XmlNamespaceManager LoadXmlNamespaceManager(XmlDocument xd)
        {
            return XmlUtils.LoadXmlNamespaceManager(xd, false);
        }

        public static XmlNamespaceManager LoadXmlNamespaceManager(XmlDocument xd, bool recursive)
        {
            XmlNamespaceManager xnm = new XmlNamespaceManager(xd.NameTable);

            // explicitly supports default namespaces ("")
            // also supports any additional namespaces
            if (!recursive)
            {
                foreach (XmlAttribute xa in xd.DocumentElement.Attributes)
                {
                    if (string.IsNullOrEmpty(xa.Prefix) && xa.LocalName == "xmlns")
                    {
                        xnm.AddNamespace("", xa.Value);
                    }
                    else if (xa.Prefix == "xmlns")
                    {
                        xnm.AddNamespace(xa.LocalName, xa.Value);
                    }
                }
            }
            else
            {
                // get all elements
                foreach (XmlNode node in xd.SelectNodes("//*"))
                {
                    foreach (XmlAttribute xa in node.Attributes)
                    {
                        if (string.IsNullOrEmpty(xa.Prefix) && xa.LocalName == "xmlns")
                        {
                            xnm.AddNamespace("", xa.Value);
                        }
                        else if (xa.Prefix == "xmlns")
                        {
                            xnm.AddNamespace(xa.LocalName, xa.Value);
                        }
                    }
                }
            }
            return xnm;
        }

        /// <summary>
        /// XmlTextWriter variant that indents three spaces per level; routing WriteFullEndElement
        /// to WriteEndElement lets empty elements come out in the short self-closing form.
        /// </summary>
        private class XmlTextWriterEE : XmlTextWriter
        {
            public XmlTextWriterEE(Stream stream, Encoding encoding) : base(stream, encoding)
            {
                this.Formatting = Formatting.Indented;
                this.Indentation = 3;
                this.IndentChar = ' ';
            }
            public override void WriteFullEndElement()
            {
                this.WriteEndElement();
            }
        }
    }
}
