/*
 * Small helpers for building and reading XML with System.Xml. The writers add attributes or text
 * elements to a node in its own document, converting ints and doubles to text first. The readers
 * run an XPath query and return the first match's value, or null when nothing matches or the value
 * cannot be read as the requested type.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace FogProModule.ModelGeneration
{
    internal static class XmlTools
    {
        /// <summary>
        /// The attribute is created by the node's owner document. If the node already has an
        /// attribute of that name, XmlAttributeCollection.Append removes the old one, so the last
        /// value wins.
        /// </summary>
        public static void AddAttributeToNode(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }

        public static void AddAttributeToNode(XmlNode node, string name, int value)
        {
            AddAttributeToNode(node, name, Convert.ToString(value));
        }

        /// <summary>
        /// length is passed on unchanged to ConversionTools.FormatDouble.
        /// </summary>
        public static void AddAttributeToNode(XmlNode node, string name, double value, uint length)
        {
            AddAttributeToNode(node, name, ConversionTools.FormatDouble(value, length));
        }


        public static void AddDoubleChildNodeToNode(XmlDocument doc, XmlNode node, string childNodeName, double? value)
        {
            AddDoubleChildNodeToNode(doc, node, childNodeName, value, 3);
        }

        /// <summary>
        /// A null value writes nothing at all; the shorter overload above uses length 3.
        /// </summary>
        public static void AddDoubleChildNodeToNode(XmlDocument doc, XmlNode node, string childNodeName, double? value,
            uint length)
        {
            if (!value.HasValue)
            {
                return;
            }
            XmlNode childNode = doc.CreateElement(childNodeName);
            childNode.InnerText = ConversionTools.FormatDouble((double) value, length);
            node.AppendChild(childNode);
        }

        /// <summary>
        /// Returns the new element, or returns null without touching parent when value is null. An
        /// empty string still produces an empty element.
        /// </summary>
        public static XmlNode CreateChildNodeWithValue(XmlDocument doc, XmlNode parent, string childNodeName, string value)
        {
            if (value == null)
                return null;

            XmlNode childNode = doc.CreateElement(childNodeName);
            childNode.InnerText = value;
            parent.AppendChild(childNode);
            return childNode;
        }

        public static XmlNode CreateChildNodeWithValue(XmlDocument doc, XmlNode parent, string childNodeName, int value)
        {
            return CreateChildNodeWithValue(doc, parent, childNodeName, Convert.ToString(value));
        }

        /// <summary>
        /// Unlike AddDoubleChildNodeToNode, a null value here creates an element with empty text
        /// rather than no element.
        /// </summary>
        public static XmlNode CreateChildNodeWithValue(XmlDocument doc, XmlNode parent, string childNodeName, double? value,
            uint length)
        {
            return value.HasValue ? CreateChildNodeWithValue(doc, parent, childNodeName,
                ConversionTools.FormatDouble(value.Value, length)) : CreateChildNodeWithValue(doc, parent, childNodeName, "");
        }

        /// <summary>
        /// Example: for &lt;a&gt;12&lt;/a&gt; and path a, this returns 12. For
        /// &lt;a&gt;1.5&lt;/a&gt; the conversion throws and null is returned, just as when a has no
        /// match.
        /// </summary>
        public static int? GetSingleIntValueFromPath(XPathNavigator navigator, string path)
        {
            var node = navigator.SelectSingleNode(path);
            if (node == null)
                return null;
            try
            {
                return node.ValueAsInt;
            }
            catch
            {
                return null;
            }
        }

        public static double? GetSingleDoubleValueFromPath(XPathNavigator navigator, string path)
        {
            var node = navigator.SelectSingleNode(path);
            if (node == null)
                return null;
            try
            {
                return node.ValueAsDouble;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the text of the first match. Null means there was no match, while an empty
        /// element gives an empty string.
        /// </summary>
        public static string GetSingleStringFromPath(XPathNavigator navigator, string path)
        {
            var node = navigator.SelectSingleNode(path);
            if (node == null)
                return null;
            try
            {
                return node.Value;
            }
            catch
            {
                return null;
            }
        }
         
        /// <summary>
        /// ValueAsDateTime expects XML Schema date-time text; any other format yields null.
        /// </summary>
        public static DateTime? GetSingleDateTimeFromPath(XPathNavigator navigator, string path)
        {
            var node = navigator.SelectSingleNode(path);
            if (node == null)
                return null;
            try
            {
                return node.ValueAsDateTime;

            }
            catch
            {
                return null;
            }
        }

    }
}
