/*
 * Holds the encoding for exported XML and writes a document to disk with a matching declaration
 * and indented output.
 */
using System.Text;
using System.Xml;

namespace FogProModule.ModelGeneration
{
    internal static class EncodingProvider
    {
        /// <summary>
        /// This field is public and mutable, so changing it alters every later save.
        /// </summary>
        public static Encoding Encoding = System.Text.Encoding.GetEncoding(28591);

        public static void SaveToFileWithEnconcoding(XmlDocument document, XmlNode rootNode, string filePath)
        {
            var encoding = Encoding;
            XmlDeclaration xmldecl;
            // The declaration names the same encoding the writer uses, so readers decode the bytes
            // as written.
            xmldecl = document.CreateXmlDeclaration("1.0", encoding.WebName, null);
            document.InsertBefore(xmldecl, rootNode);

            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = encoding;
            var writer = XmlWriter.Create(filePath, settings);
            document.Save(writer);
            writer.Close();
        }
    }
}
