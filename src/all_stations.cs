using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace SmartDeviceProject1
{
    /// <summary>
    /// The stations of the list: ids, names, stream urls and logos, from the station server, with the
    /// logos kept under \Application Data\Miasto Muzyki\logos\.
    /// </summary>
    public class all_stations
    {
        public ArrayList station_ids = new ArrayList();
        public ArrayList station_names = new ArrayList();
        public ArrayList station_urls = new ArrayList();
        public ArrayList station_logos_urls = new ArrayList();
        public ImageList station_logos = new ImageList();

        public bool isthesame = false;
        public bool has_station_details = false;

        public static string images_dir = "\\Application Data\\Miasto Muzyki\\images\\";
        private string logos_dir = "\\Application Data\\Miasto Muzyki\\logos\\";
        private string wma_stations_xml = "http://www.dalleren.example/pocket/data/wma_stations.php";

        public all_stations()
        {
            station_logos.ImageSize = new Size(32, 32);
            station_logos.ColorDepth = ColorDepth.Depth24Bit;
        }

        /// <summary>
        /// Images are read through a stream of the file, so that device paths work as they are.
        /// </summary>
        public static Image load_image(string path)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }

        public static bool is_favourite(string id)
        {
            return Array.IndexOf(MM.glob_fav_ids.Split(','), id) >= 0;
        }

        // Throws a WebException when the server does not answer.
        private XmlDocument get_stations_xml()
        {
            XmlDocument stations_xml = new XmlDocument();
            stations_xml.Load(new MemoryStream(new WebClient().DownloadData(wma_stations_xml)));
            return stations_xml;
        }

        /// <summary>
        /// Every station id in the server's order, or with favourites on only the favourite ones.
        /// </summary>
        public void get_station_ids()
        {
            XmlDocument stations_xml = get_stations_xml();
            ArrayList ids = new ArrayList();

            foreach (XmlNode station in stations_xml.SelectNodes("/stations/station"))
            {
                string id = station["id"].InnerText;
                if (MM.glob_fav != "on" || is_favourite(id))
                {
                    ids.Add(id);
                }
            }

            if (MM.glob_fav == "on")
            {
                // The list is built anew, so a favourite removed in the player is no longer in it.
                MM.glob_fav_isremoved = false;
            }
            station_ids = ids;
        }

        /// <summary>
        /// isthesame is set when every listed station's logo is already stored.
        /// </summary>
        public void check_station_ids()
        {
            isthesame = true;
            foreach (string id in station_ids)
            {
                if (!File.Exists(logos_dir + id + ".png"))
                {
                    isthesame = false;
                }
            }
        }

        /// <summary>
        /// Names, stream urls and logo urls of station_ids, in the same order. When the server does
        /// not answer, has_station_details is left as it was and MM asks again.
        /// </summary>
        public void get_station_details()
        {
            XmlDocument stations_xml;
            try
            {
                stations_xml = get_stations_xml();
            }
            catch (WebException)
            {
                return;
            }

            ArrayList names = new ArrayList();
            ArrayList urls = new ArrayList();
            ArrayList logos_urls = new ArrayList();
            foreach (string id in station_ids)
            {
                XmlNode station = stations_xml.SelectSingleNode("/stations/station[id='" + id + "']");
                names.Add(station["name"].InnerText);
                urls.Add(station["url"].InnerText);
                logos_urls.Add(station["logo"].InnerText);
            }

            station_names = names;
            station_urls = urls;
            station_logos_urls = logos_urls;
            has_station_details = true;
        }

        /// <summary>
        /// Downloads the logos of the listed stations. A logo the server does not give stays unstored.
        /// </summary>
        public void get_station_logos_url()
        {
            Directory.CreateDirectory(logos_dir);
            for (int i = 0; i < station_logos_urls.Count; i++)
            {
                try
                {
                    File.WriteAllBytes(logos_dir + station_ids[i] + ".png", new WebClient().DownloadData(station_logos_urls[i].ToString()));
                }
                catch (WebException)
                {
                }
            }
        }

        /// <summary>
        /// One logo for each entry of station_names, in the same order, from the stored files; a
        /// station whose logo is not stored gets a blank image.
        /// </summary>
        public void get_station_logos_local()
        {
            station_logos.Images.Clear();
            for (int i = 0; i < station_names.Count; i++)
            {
                string logo = logos_dir + station_ids[i] + ".png";
                if (File.Exists(logo))
                {
                    station_logos.Images.Add(load_image(logo));
                }
                else
                {
                    station_logos.Images.Add(new Bitmap(station_logos.ImageSize.Width, station_logos.ImageSize.Height));
                }
            }
        }

        /// <summary>
        /// The logos of the whole list, after the list was built again: stored logos only.
        /// </summary>
        public void get_station_logos_local_all()
        {
            get_station_logos_local();
        }
    }
}
