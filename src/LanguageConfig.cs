/*
 * Loads one fixed XML message file when the shared instance is first created and returns message
 * text by element id, taken from that element's Value attribute.
 */
using System.Xml;

namespace Access
{
    public class LanguageConfig
    {
        public LanguageConfig()
        {
            xmlDoc.Load("Config\\Language_CN.xml");
        }

        public static LanguageConfig languageInstance = null;
        public static LanguageConfig GetInstance()
        {
            if (null == languageInstance)
                languageInstance = new LanguageConfig();
            return languageInstance;
        }
        public string langCode;

        public string LanguageCode
        {
            get { return langCode; }
            set { langCode = value; }
        }

        private XmlDocument xmlDoc = new XmlDocument();

        public string getMessage(string key)
        {
            // GetElementById finds only ids declared as ID type, for example by a DTD; no match
            // gives an empty string.
            XmlElement xmlele = xmlDoc.GetElementById(key);
            if (xmlele == null)
                return "";
            return xmlele.GetAttribute("Value");
        }
    }
}
