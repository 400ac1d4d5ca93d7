/*
 * Downloads a weather XML feed for one city and language and copies selected fields into registry
 * values under HKLM\Software\ThrottleLauncher\GoogleWeather. Main fills lookup tables that pair
 * XML element names with registry value names, checks the network, then fetches and parses the
 * feed. It writes current_conditions and forecast_information into GoogleWeather itself, and each
 * forecast_conditions element into its own numbered subkey. Conditions wraps one XML element and
 * turns icon file names into codes through the shared static mapping table, which Main must fill
 * before any icon lookup. Each stage catches its own exceptions, so a failed section writes
 * nothing more and the later sections still run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;
using System.Net;
using System.IO;


namespace Weather2Reg
{
    class Program
    {
        /// <summary>
        /// Shared by every Conditions instance and keyed by the icon file's base name. A name
        /// missing from the table throws KeyNotFoundException, which GetValue turns into "".
        /// </summary>
        private static Dictionary<String, String> mapping = new Dictionary<String, String>();

        /// <summary>
        /// Splits at the last backslash, so "HKEY_CURRENT_USER\Software\X\Val" gives key
        /// "HKEY_CURRENT_USER\Software\X" and value name "Val". A key with no backslash makes
        /// LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public static void setKey(string key, object value)
        {
            string path = key.Substring(0, key.LastIndexOf("\\"));
            string name = key.Substring(key.LastIndexOf("\\") + 1);

            Registry.SetValue(path, name, value);
        }

        public static bool NetworkAvailable()
        {
            bool available = false;

            try
            {
                string strHostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
                // Only the first resolved address decides the result. An empty list throws, which
                // the catch reports as false.
                System.Net.IPAddress IPaddress = ipEntry.AddressList[0];

                // Reports offline when the host's first address is loopback (IPv4 or IPv6) or when
                // name lookup throws.
                available = !System.Net.IPAddress.IsLoopback(IPaddress);
            }
            catch
            {
                return false;
            }

            return available;
        }

        /// <summary>
        /// Wraps one XML element whose child elements hold their value in a "data" attribute.
        /// </summary>
        private class Conditions
        {
            private String temp;
            private XmlNode xn;

            /// <summary>
            /// Returns the "data" attribute of the first child named key, or "" when xn, the child
            /// or the attribute is missing, because the resulting exception is caught. For "icon",
            /// "/images/partly_cloudy.gif" is cut to "partly_cloudy" and returned as "4".
            /// </summary>
            public String GetValue(String key)
            {
                try
                {
                    if (key == "icon")
                    {
                        string icon = xn.SelectSingleNode(key).Attributes["data"].InnerText;

                        int x = icon.LastIndexOf("/") + 1;
                        // Drops the four trailing characters, such as ".gif". A name shorter than
                        // that makes Substring throw, so the result is "".
                        icon = icon.Substring(x, icon.Length - x - 4);

                        return mapping[icon];
                    }

                    return xn.SelectSingleNode(key).Attributes["data"].InnerText;
                }
                catch (Exception)
                {
                    return "";
                }
            }

            public Conditions(XmlNode xn):this(xn,"c")
            {

                ;
            }

            public Conditions(XmlNode xn, String temp)
            {
                this.xn = xn;
                this.temp = temp;
            }
        }

        /// <summary>
        /// Computes (F - 32) / 1.8 and rounds with Math.Round's default to-even rule: "50" gives
        /// "10" and "33" gives "1". Input that float.Parse rejects, including "" from GetValue,
        /// leaves "N/A".
        /// </summary>
        private static string FtoC(string degrees)
        {
            string retorno = "N/A";
            try
            {
                float grados = float.Parse(degrees);
                retorno = "" + Math.Round((grados - 32.0) / (9.0 / 5.0));

            }
            catch (Exception)
            {

                ;
            }
            return retorno;
        }

        /// <summary>
        /// Computes C * 1.8 + 32, rounded: "10" gives "50" and "-40" gives "-40". Input that cannot
        /// be parsed returns "N/A".
        /// </summary>
        private static string CtoF(string degrees)
        {
            string retorno = "N/A";
            try
            {
                float grados = float.Parse(degrees);
                retorno = "" + Math.Round(grados * (9.0 / 5.0) + 32);

            }
            catch (Exception)
            {

                ;
            }
            return retorno;
        }

        /// <summary>
        /// Arguments are positional: city, language, measure ("c" or "f") and a DateTime format
        /// string. Any that are omitted keep the defaults below.
        /// </summary>
        static void Main(string[] args)
        {
            string city = "Madrid,Spain";
            string language = "es";
            string measure = "c";
            string timeformat = "dd/MM/yyyy HH:mm:ss";

            //parse arguments
            if (args.Length > 0) city = args[0];
            if (args.Length > 1) language = args[1];
            if (args.Length > 2) measure = args[2];
            if (args.Length > 3) timeformat = args[3];


            //mapping
            Dictionary<String, String> regextremos = new Dictionary<String, String>();
            // Each table pairs a feed element name with the registry value it is stored under:
            // regextremos for forecast days, regcurrent for current conditions, sclCorresp for
            // forecast information.
            Dictionary<String, String> regcurrent = new Dictionary<String, String>();
            Dictionary<String, String> sclCorresp = new Dictionary<String, String>();
            sclCorresp["postal_code"] = "curCity";
            sclCorresp["current_date_time"] = "curDateTime";
            sclCorresp["unit_system"] = "curUnits";
            regcurrent["condition"] = "curCondition";
            // The current temperature is read straight from temp_c or temp_f, so it is never
            // converted. Any other measure names an element that may be absent, which gives "".
            regcurrent["temp_" + measure] = "curTemp";
            regcurrent["humidity"] = "curHumidity";
            regcurrent["icon"] = "curIcon";
            regcurrent["wind_condition"] = "curWind";
            regextremos["condition"] = "Condition";
            regextremos["high"] = "High";
            regextremos["low"] = "Low";
            regextremos["day_of_week"] = "Day";
            regextremos["icon"] = "Icon";

            // Codes are kept as strings because they are stored as registry string values. Several
            // names share one code, for example fog, smoke and haze.
            mapping["sunny"] = "1";
            mapping["mostly_sunny"] = "2";
            mapping["partly_cloudy"] = "4";
            mapping["mostly_cloudy"] = "6";
            mapping["cloudy"] = "7";
            mapping["rain"] = "12";
            mapping["mist"] = "11";
            mapping["sleet"] = "29";
            mapping["snow"] = "22";
            mapping["chance_of_snow"] = "21";
            mapping["fog"] = "32";
            mapping["smoke"] = "32";
            mapping["storm"] = "18";
            mapping["thunderstorm"] = "15";
            mapping["showers"] = "12";
            mapping["dust"] = "11";
            mapping["chance_of_storm"] = "13";
            mapping["chance_of_rain"] = "14";
            mapping["haze"] = "32";
            mapping["icy"] = "31";
            mapping["flurries"] = "19";
            mapping["chance_of_tstorm"] = "16";
            mapping["chance_of_sleet"] = "26";

            XmlDocument doc = new XmlDocument();

            // When this check fails, nothing is fetched or written and the program ends silently.
            if (NetworkAvailable())
            {

                try
                {
                    // A missing WeatherUrl setting concatenates as empty, leaving a relative URI
                    // that WebRequest.Create rejects. The outer catch then ends the run.
                    string url = System.Configuration.ConfigurationManager.AppSettings["WeatherUrl"] + "?weather=" + city + "&hl=" + language;
                    WebRequest request = WebRequest.Create(url);
                    string xml;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        xml = reader.ReadToEnd();

                    doc.LoadXml(xml);

                    // Needs write access to HKLM. If ThrottleLauncher does not exist, OpenSubKey
                    // returns null and the next line throws, so no values are written. The parent
                    // handles can be closed because regWeather is a separate handle.
                    RegistryKey regSoftware = Registry.LocalMachine.OpenSubKey("Software", true), regThrottle = regSoftware.OpenSubKey("ThrottleLauncher", true);
                    RegistryKey regWeather = regThrottle.CreateSubKey("GoogleWeather");
                    regThrottle.Close();
                    regSoftware.Close();

                    // Stays "" if the forecast_information section fails, and "" is then handled
                    // like a non-SI unit system.
                    string unidad = "";

                    try
                    {
                        // If the element is absent, the XmlNodeList indexer yields null and every
                        // GetValue returns "", so empty strings are still written.
                        XmlNode xnCurrent = doc.DocumentElement.GetElementsByTagName("current_conditions")[0];
                        Conditions conditionList = new Conditions(xnCurrent);
                        foreach (string element in regcurrent.Keys)
                        {
                            regWeather.SetValue(regcurrent[element], conditionList.GetValue(element));
                        }

                    }
                    catch (Exception)
                    {
                        ;
                    }
                    try
                    {
                        XmlNode xnCurrent = doc.DocumentElement.GetElementsByTagName("forecast_information")[0];
                        Conditions conditionList = new Conditions(xnCurrent);
                        foreach (string element in sclCorresp.Keys)
                        {
                            // The feed's timestamp is replaced by the local clock in timeformat,
                            // so curDateTime records when the registry was written. An invalid
                            // format throws here, ends this section and leaves unidad as "".
                            if (element == "current_date_time")
                            {

                                regWeather.SetValue(sclCorresp[element], DateTime.Now.ToString(timeformat));
                            }
                            else
                            {
                                regWeather.SetValue(sclCorresp[element], conditionList.GetValue(element));

                            }
                        }

                        unidad = conditionList.GetValue("unit_system");

                    }
                    catch (Exception)
                    {
                        ;
                    }

                    try
                    {
                        XmlNodeList xnl = doc.DocumentElement.GetElementsByTagName("forecast_conditions");
                        int forecastNumber = 1;


                        foreach (XmlNode xnCurrent in xnl)
                        {
                            Conditions conditionList = new Conditions(xnCurrent);
                            // Subkeys are numbered in document order (forecast1, forecast2, ...).
                            // CreateSubKey opens a key that already exists instead of failing.
                            RegistryKey regForecast = regWeather.CreateSubKey("forecast" + forecastNumber);

                            foreach (string element in regextremos.Keys)
                            {

                                string valor = conditionList.GetValue(element);

                                // Only high and low are converted. "SI" is treated as Celsius and
                                // anything else as Fahrenheit. With unidad "US" and measure "c", a
                                // high of "77" becomes "25". A value that cannot be converted is
                                // stored as "N/A".
                                if (element == "high" || element == "low")
                                {
                                    if (unidad == "SI" && measure == "f")
                                    {
                                        valor = CtoF(valor);
                                    }
                                    else if (unidad != "SI" && measure == "c")
                                    {
                                        valor = FtoC(valor);
                                    }
                                }

                                regForecast.SetValue(regextremos[element], valor);

                            }
                            regForecast.Close();

                            forecastNumber++;

                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    regWeather.Close();

                }
                catch (Exception)
                {
                    ;
                }
            }

        }
    }
}
