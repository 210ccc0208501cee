using System;
using System.IO;
using System.Xml;

namespace SmartDeviceProject1
{
    /// <summary>
    /// Reads conf_xml, as save_config writes it, into the glob_ settings of MM.
    /// </summary>
    public class config_app
    {
        public config_app()
        {
            XmlDocument conf = new XmlDocument();
            // Read through a stream, so that the device path works as it is.
            using (FileStream fs = File.OpenRead(MM.conf_xml))
            {
                conf.Load(fs);
            }

            MM.glob_menulng = conf.SelectSingleNode("/xml/language").InnerText;
            MM.glob_vol = conf.SelectSingleNode("/xml/volume").InnerText;
            MM.glob_fav = conf.SelectSingleNode("/xml/favourites").InnerText;
            MM.glob_fav_ids = conf.SelectSingleNode("/xml/stationid").InnerText;
        }
    }
}
