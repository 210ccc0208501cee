using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace SmartDeviceProject1
{
    /// <summary>
    /// The menu texts of the language in glob_menulng, in the order of languages.xml:
    /// 0-3 and 6-10 are MM's menu items, 4 and 5 StacjaForm's (back, favourite).
    /// </summary>
    public class menu_languages
    {
        public ArrayList menu_lang = new ArrayList();

        private string languages_xml = "\\Application Data\\Miasto Muzyki\\languages.xml";

        public menu_languages()
        {
            XmlDocument lng = new XmlDocument();
            using (FileStream fs = File.OpenRead(languages_xml))
            {
                lng.Load(fs);
            }

            foreach (XmlNode item in lng.SelectNodes("/xml/language[@id='" + MM.glob_menulng + "']/item"))
            {
                menu_lang.Add(item.InnerText);
            }
        }
    }
}
