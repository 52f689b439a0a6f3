using QuasaRo.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QuasaRo.Operations
{
    /// <summary>
    /// Reads the product catalogue. A missing element or attribute reads as null, and a missing
    /// element has no children.
    /// </summary>
    public class XmlOperations
    {
        /// <summary>
        /// Loads the catalogue from GlobalProperties.ProductXmlPath, an address or a file. When it
        /// can't be loaded, the failure is logged and the catalogue is null.
        /// </summary>
        public static XDocument GetProductXml()
        {
            try
            {
                return XDocument.Load(GlobalProperties.ProductXmlPath);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("GetProductXml:" + ex.Message, "");
                return null;
            }
        }

        public static IEnumerable<XElement> GetAllElementByName(string name)
        {
            return GlobalProperties.ProductXml.Descendants(name);
        }

        public static IEnumerable<XElement> GetChildElementsByName(XElement element, string name)
        {
            return element == null ? Enumerable.Empty<XElement>() : element.Elements(name);
        }

        public static string GetAnAttrValue(XElement element, string name)
        {
            return element?.Attribute(name)?.Value;
        }

        /// <summary>
        /// The attribute of the first child called childName.
        /// </summary>
        public static string GetAttributeValueFromFirstChild(XElement element, string childName, string name)
        {
            return GetAnAttrValue(GetChildElementsByName(element, childName).FirstOrDefault(), name);
        }

        public static string GetXElementValue(XElement element)
        {
            return element?.Value;
        }
    }
}
