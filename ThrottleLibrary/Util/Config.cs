/*
 * Loads a setup from XML into one settings object. Attributes on the setup node give its metadata.
 * Its variables/var children declare named variables with defaults, and an optional second
 * document can override their values. Its param children then set display and behaviour options.
 * Most param values go through parse first, which swaps #@name# for a variable's value and
 * #L:name# for a MultiHandler lookup, so variables must be loaded before params are read. The
 * first instance built while no Current exists becomes the static Current until ResetConfig clears
 * it. Static Solve and the relative no-photo image path both depend on that instance.
 */
#region

using System;
using System.Collections;
using ThrottleLibrary.Util.Images;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;

using System.Windows.Forms;
using System.Xml;
#endregion

namespace ThrottleLibrary.Util
{
    public class Config
    {
        #region PAGECHANGEANIMATIONMODES enum

        /// <summary>
        /// Values are stored as ints, so the pagechangeanimation param may give either the number
        /// or the member name.
        /// </summary>
        public enum PAGECHANGEANIMATIONMODES : int
        {
            Quick = 0,
            Classic = 1,
            Fade=2,
            Appear = 3,
            Zoom = 4,
            SlideIn = 5
        }

        #endregion

        /// <summary>
        /// Kept only when the setup has no pagechangeanimation param.
        /// </summary>
        public PAGECHANGEANIMATIONMODES pagechangeanimation = PAGECHANGEANIMATIONMODES.Fade;
        /// <summary>
        /// The constructor replaces this initializer with GlobalSettings.Friction, and speedmult
        /// likewise with GlobalSettings.Acceleration.
        /// </summary>
        public float speeddec = 1.2f;
        public float wheeloffortunefriction = 5;
        public float speedmult = 1.4f;
        public float fps = 60;
        public bool truetrasparency = true;
        public bool appear = true;
        public bool BatterySavingMode = true;
        public bool SaveBatteryWhileOff=true;

        public int osdtimeout = 2000;
        public string wheelsound = "\\Windows\\MenuPop.wav";

        /// <summary>
        /// Keeps every declared variable in declaration order, duplicates included, and is the only
        /// list Save writes out.
        /// </summary>
        public List<Variable> variables = new List<Variable>();
        /// <summary>
        /// Lookup by name, prefixed as "prefix.name" for AddConfig entries. It also holds the
        /// generated Screen.* entries, which are not in variables and so are never saved.
        /// </summary>
        public Dictionary<string, Variable> htVars = new Dictionary<string, Variable>();
        public string setupname = "";
        public string setupversion = "";
        public string designedfor = "";
        public string createdby = "";
        public string description = "";
        public string comments = "";
        /// <summary>
        /// Integer scale factor: stays 1 unless the VGACompatibility param is true, then becomes
        /// screen width divided by 240. It divides the Screen.* variables and multiplies a numeric
        /// recomendedHeight.
        /// </summary>
        public int VGACompat=1;
        public int gotoinittimeout = 4000;
        public Color fakecolor = Color.Black;
        public string path = "";
        public bool clearbackbuffers = true;
        /// <summary>
        /// Shared by Current, Solve and the nofoto path lookup; set by the first constructor call
        /// after start or after ResetConfig.
        /// </summary>
        private static Config current = null;
        private int pagedAnimationTime = 500;

        private Regex regex = new Regex(@"#(?<type>[@L]):?(?<name>[^#]+)#",RegexOptions.Compiled);

        public Config(XmlNode xn, XmlDocument conf, string path)
        {
            GSensor = GlobalSettings.GSensor;
            vibrate = GlobalSettings.HapticFeedback;
            speeddec = GlobalSettings.Friction;
            speedmult = GlobalSettings.Acceleration;

            // Later instances leave the existing Current in place, so Solve keeps resolving
            // against the first setup loaded.
            if (current == null)
            {
                current = this;
            }
            this.path = path;

            setupname = xn.Attributes["name"] != null ? xn.Attributes["name"].Value : null;
            setupversion = xn.Attributes["setupversion"] != null ? xn.Attributes["setupversion"].Value : null;

            designedfor = xn.Attributes["throttleversion"] != null ? xn.Attributes["throttleversion"].Value : null;
            createdby = xn.Attributes["createdby"] != null ? xn.Attributes["createdby"].Value : null;
            // bool.Parse accepts only "true"/"false" in any case; other text throws
            // FormatException out of the constructor.
            HideBottomBar = xn.Attributes["hideBottomBar"] != null ? bool.Parse(xn.Attributes["hideBottomBar"].Value) : false;
            description = xn.Attributes["description"] != null ? xn.Attributes["description"].Value : null;
            comments = xn.Attributes["comments"] != null ? xn.Attributes["comments"].Value : null;

            foreach (XmlNode sn in xn.ChildNodes)
            {
                if (sn.Name.Equals("variables"))
                {
                    foreach (XmlNode ssn in sn.ChildNodes)
                    {
                        if (ssn.Name.Equals("var"))
                        {
                            Variable v = new Variable(ssn);
                            variables.Add(v);
                            // A repeated name replaces the earlier entry here, but both stay in
                            // variables.
                            htVars[v.name] = v;
                        }
                    }
                }
            }


            if (conf != null)
            {
                // Applies saved values, such as a vars.xml written by Save, on top of the declared
                // defaults.
                foreach (XmlNode xn2 in conf.GetElementsByTagName("var"))
                {
                    string name = xn2.Attributes["name"].InnerText;
                    string val = xn2.Attributes["value"].InnerText;
                    if (name != null && val != null)
                    {
                        try
                        {
                            // The indexer throws KeyNotFoundException for names the setup never
                            // declared; the catch below drops such overrides silently.
                            Variable v = htVars[name];
                            if (v != null)
                            {
                                v.value = val;
                            }

                        }
                        catch (Exception)
                        {

                        }

                    }
                }

            }


            // Collects params by name before reading them, so for a repeated name the last one
            // wins.
            Hashtable ht = new Hashtable();

            for (int i = 0; i < xn.ChildNodes.Count; i++)
            {
                if (xn.ChildNodes[i].Name.Equals("param"))
                {
                    ht[xn.ChildNodes[i].Attributes["name"].InnerText] = xn.ChildNodes[i].Attributes["value"].InnerText;
                }
            }

            if (ht.ContainsKey("osdtimeout"))
            {
                osdtimeout = int.Parse(parse((string)ht["osdtimeout"]), Tools._NumberFormatInfo);
            }

            if (ht.ContainsKey("pagedanimationtime"))
            {
                // Read literally, without parse, so this value cannot contain #...# tokens.
                PagedAnimationTime = int.Parse((string)ht["pagedanimationtime"]);
            }

            if (ht.ContainsKey("wheelsound"))
            {
                wheelsound = parse((string)ht["wheelsound"]);
            }

            if (ht.ContainsKey("BatterySavingMode"))
            {
                BatterySavingMode = bool.Parse(parse((string)ht["BatterySavingMode"]));
            }

            if (ht.ContainsKey("SaveBatteryWhileOff"))
            {
                SaveBatteryWhileOff = bool.Parse(parse((string)ht["SaveBatteryWhileOff"]));
            }

            if (ht.ContainsKey("FullScreen"))
            {
                FullScreen = bool.Parse(parse((string)ht["FullScreen"]));
            }
            
            if (ht.ContainsKey("clearbackbuffers"))
            {
                clearbackbuffers = bool.Parse(parse((string)ht["clearbackbuffers"]));
            }


            
            if (ht.ContainsKey("pagechangeanimation"))
            {
                try
                {
                    // Tries a number first, e.g. "3" gives Appear. A name like "fade" fails
                    // int.Parse and is then matched case-insensitively by Enum.Parse, giving Fade.
                    pagechangeanimation = (PAGECHANGEANIMATIONMODES)int.Parse(parse((string)ht["pagechangeanimation"]), Tools._NumberFormatInfo);
                }
                catch (System.FormatException)
                {
                    Debug.WriteLine("Parsing " + parse((string)ht["pagechangeanimation"]));

                    pagechangeanimation = (PAGECHANGEANIMATIONMODES)Enum.Parse(typeof(PAGECHANGEANIMATIONMODES), parse((string)ht["pagechangeanimation"]), true);

                }
            }

            if (ht.ContainsKey("gohometimeout"))
            {
                gohometimeout = int.Parse(parse((string)ht["gohometimeout"]), Tools._NumberFormatInfo);
            }
            if (ht.ContainsKey("minimizetimeout"))
            {
                minimizetimeout = int.Parse(parse((string)ht["minimizetimeout"]), Tools._NumberFormatInfo);
            }

            if (ht.ContainsKey("wheeloffortunefriction"))
            {
                wheeloffortunefriction = int.Parse(parse((string)ht["wheeloffortunefriction"]), Tools._NumberFormatInfo);
            }

            if (ht.ContainsKey("gotoinittimeout"))
            {

                gotoinittimeout = int.Parse(parse((string)ht["gotoinittimeout"]), Tools._NumberFormatInfo);
            }

            if (ht.ContainsKey("imagecontactnophoto"))
            {
                try
                {
                    // A value starting with "#" goes through Tools.ParsePath. Otherwise it is
                    // joined to the folder above "\setups" in Current's path, e.g. "\App\setups\x"
                    // plus "a.png" gives "\App\a.png". Any failure, including a path without
                    // "\setups", is only logged.
                    if (((string)ht["imagecontactnophoto"]).StartsWith("#"))
                        nofoto = ImageFactory.GetInstance(Tools.ParsePath((string)ht["imagecontactnophoto"]));
                    else nofoto = ImageFactory.GetInstance(Config.Current.path.Substring(0, Config.Current.path.LastIndexOf("\\setups")) + "\\" + (string)ht["imagecontactnophoto"]);
                }
                catch (Exception exc)
                {
                    Debug.WriteLine(exc, "Config Error NoContactPhoto");
                }
            }

            if (ht.ContainsKey("appear"))
            {
                appear = bool.Parse(parse((string)ht["appear"]));
            }

            if (ht.ContainsKey("fps"))
            {
                fps = int.Parse(parse((string)ht["fps"]));
            }

            if (ht.ContainsKey("activateeffect"))
            {
                activateeffect = bool.Parse(parse((string)ht["activateeffect"]));
            }
            if (ht.ContainsKey("VGACompatibility"))
            {
                if (bool.Parse(parse((string)ht["VGACompatibility"])))
                {
                    // Integer division: a 480-pixel-wide screen gives 2, a 240-wide one gives 1.
                    VGACompat=Screen.PrimaryScreen.Bounds.Width/240;

                }
            }
            

            
            if (ht.ContainsKey("faketransparency"))
            {
                faketransparency = bool.Parse(parse((string)ht["faketransparency"]));
            }

            if (ht.ContainsKey("showselectedpage"))
            {
                // Unlike the other flags this one is not passed through parse.
                showselectedpage = bool.Parse((string)ht["showselectedpage"]);
            }

            if (ht.ContainsKey("doubleclick"))
            {
                doubleclick = bool.Parse(parse((string)ht["doubleclick"]));
            }

            if (ht.ContainsKey("osdenabled"))
            {
                OSDEnabled = bool.Parse(parse((string)ht["osdenabled"]));
            }

            if (ht.ContainsKey("skin"))
            {
                skin = Tools.GetSkin(parse((string)ht["skin"]));
            }

            

            if (ht.ContainsKey("status"))
            {
                State = int.Parse(parse((string)ht["status"]));
            }
            if (ht.ContainsKey("truetrasparency"))
            {
                truetrasparency = bool.Parse(parse((string)ht["truetrasparency"]));
            }
            // Screen.Scale lets setup text reference the scale factor via #@Screen.Scale#.
            Variable screenScale;
            
            screenScale = new Variable();
            screenScale.name = "Screen.Scale";
            screenScale.value = "" + VGACompat;
            htVars[screenScale.name] = screenScale;
            // Both branches make Screen.Width the shorter side and Screen.Height the longer one,
            // whatever the orientation. Each is divided by VGACompat, e.g. 640x480 landscape with
            // scale 2 gives Width 240, Height 320. The working-area pair follows the same swap.
            if (Screen.PrimaryScreen.Bounds.Height > Screen.PrimaryScreen.Bounds.Width)
            {
                Variable screenHeight = new Variable();
                screenHeight.name = "Screen.Height";
                screenHeight.value = "" + Screen.PrimaryScreen.Bounds.Height/VGACompat;
                htVars[screenHeight.name] = screenHeight;

                Variable screenWidth = new Variable();
                screenWidth.name = "Screen.Width";
                screenWidth.value = "" + Screen.PrimaryScreen.Bounds.Width/VGACompat;
                htVars[screenWidth.name] = screenWidth;
                Variable workingWidth = new Variable();
                workingWidth.name = "Screen.WorkingWidth";
                workingWidth.value = "" + Screen.PrimaryScreen.WorkingArea.Width/VGACompat;
                htVars[workingWidth.name] = workingWidth;
                Variable workingHeight = new Variable();
                workingHeight.name = "Screen.WorkingHeight";
                workingHeight.value = "" + Screen.PrimaryScreen.WorkingArea.Height/VGACompat;
                htVars[workingHeight.name] = workingHeight;
                

            
            }
            else
            {
                 Variable screenWidth = new Variable();
                screenWidth.name = "Screen.Width";
                screenWidth.value = "" + Screen.PrimaryScreen.Bounds.Height/VGACompat;
                htVars[screenWidth.name] = screenWidth;

                Variable screenHeight = new Variable();
                screenHeight.name = "Screen.Height";
                screenHeight.value = "" + Screen.PrimaryScreen.Bounds.Width/VGACompat;
                htVars[screenHeight.name] = screenHeight;

                
                Variable workingWidth = new Variable();
                workingWidth.name = "Screen.WorkingWidth";
                workingWidth.value = "" + Screen.PrimaryScreen.WorkingArea.Height/VGACompat;
                htVars[workingWidth.name] = workingWidth;
                Variable workingHeight = new Variable();
                workingHeight.name = "Screen.WorkingHeight";
                workingHeight.value = "" + Screen.PrimaryScreen.WorkingArea.Width/VGACompat;
                htVars[workingHeight.name] = workingHeight;
            }
            

            // Must run after the params, since it reads FullScreen and HideBottomBar. "*" takes
            // the full screen height, subtracts the menu bar unless HideBottomBar, and subtracts
            // the gap between bounds and working area unless FullScreen. A number is scaled, e.g.
            // 300 with VGACompat 2 gives 600. With no attribute, Height is -1.
            if (xn.Attributes["recomendedHeight"] != null)
            {
                if (xn.Attributes["recomendedHeight"].Value == "*")
                {
                    Height = Screen.PrimaryScreen.Bounds.Height;
                    if (!HideBottomBar)
                        Height -= SystemInformation.MenuHeight;
                    if (!FullScreen)
                        Height -= Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
                }
                else
                {
                    Height = xn.Attributes["recomendedHeight"] != null ? int.Parse(xn.Attributes["recomendedHeight"].Value) : -1;
                    Height *= VGACompat;
                }
            }
            else Height = -1;


        }

       

        public static Config Current
        {
            get { return current; }
        }

        public int PagedAnimationTime
        {
            get
            {
                return pagedAnimationTime;
            }
            private set
            {
                pagedAnimationTime = value;
            }
        }

        /// <summary>
        /// Lets the next constructed Config become Current.
        /// </summary>
        public static void ResetConfig()
        {
            current = null;
        }

        /// <summary>
        /// Sets the value of an existing variable, then rewrites vars.xml in this setup's folder
        /// with all unprefixed variables. That is the file layout the constructor reads back as
        /// overrides.
        /// </summary>
        public void SetVariable(string var, string value)
        {
             Variable v =null;
                if(!htVars.TryGetValue(var, out v)){
                v = new Variable();
                }
                if (v != null)
                {
                v.value = value;
                }
                this.Save(path+"\\vars.xml");
        }

        /// <summary>
        /// Returns an empty string, not null, for unknown names or null entries.
        /// </summary>
        public string GetVariable(string var)
        {
            Variable v = null;
            if (htVars.TryGetValue(var, out v) && v != null)
            {
                return v.value;
            }
            return "";
        }

        /// <summary>
        /// Writes a root element holding one var name/value element per variable. Entries with a
        /// prefix, added by AddConfig, are skipped, as are the generated Screen.* values.
        /// </summary>
        public void Save(string path)
        {
            XmlDocument xdoc = new XmlDocument();
            XmlNode xdeclaration = xdoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xdoc.AppendChild(xdeclaration);
            XmlElement root = xdoc.CreateElement("root");
            xdoc.AppendChild(root);
            XmlElement rootNode = xdoc.DocumentElement;
            foreach (Variable v in variables)
            {
                if (v.prefix != null) continue;
                rootNode.AppendChild(v.GetXML(xdoc));

            }
            xdoc.Save(path);
        }

        /// <summary>
        /// Merges a sub-configuration's variables under a prefix. The node's name attribute, when
        /// present, replaces the prefix argument. Overrides from conf are matched as "prefix.name",
        /// so unprefixed names in conf are ignored here.
        /// </summary>
        public void AddConfig(XmlNode xn, XmlDocument conf, string prefix)
        {
            if (xn != null)
            {
                if (xn.Attributes["name"] != null)
                {
                    prefix = xn.Attributes["name"].InnerText;
                }

                foreach (XmlNode sn in xn.ChildNodes)
                {
                    if (sn.Name.Equals("variables"))
                    {
                        foreach (XmlNode ssn in sn.ChildNodes)
                        {
                            if (ssn.Name.Equals("var"))
                            {
                                // Giving the variable its prefix makes Save leave it out whenever
                                // the prefix is non-null.
                                Variable v = new Variable(ssn, prefix);
                                Debug.WriteLine(prefix+"."+v.name+"="+v.value);
                                variables.Add(v);
                                htVars[prefix + "." + v.name] = v;
                            }
                        }
                    }
                }


                if (conf != null)
                {
                    foreach (XmlNode xn2 in conf.GetElementsByTagName("var"))
                    {
                        string name = xn2.Attributes["name"].InnerText;
                        string val = xn2.Attributes["value"].InnerText;
                        if (name != null && val != null)
                        {
                            try
                            {
                                Variable v = htVars[prefix + "." + name];
                                if (v != null)
                                {
                                    v.value = val;
                                }

                            }
                            catch (Exception)
                            {

                            }

                        }
                    }

                }

                

            }
        }

        /// <summary>
        /// Regex callback for parse. An unknown @ variable throws inside the try and falls through
        /// to return the token unchanged.
        /// </summary>
        private string Evaluator(Match match)
        {
            string g = match.Groups["type"].Value;
            if (g.Equals("@"))
            {
                try
                {
                    Variable v = htVars[match.Groups["name"].Value];
                    if (v != null)
                    {
                        return v.value;
                    }

                }
                catch (Exception)
                {
                }


            }
            else if (g.Equals("L"))
            {
                // Returns whatever MultiHandler.Get gives for the name and this setup's path.
                return MultiHandler.Get(match.Groups["name"].Value, this.path);
            }
            return match.Value;
        }



        public string parse(string att)
        {
            if (att == null || att.Length < 4) return att;
            return regex.Replace(att, Evaluator);

            
        }
        /// <summary>
        /// Static shortcut for parse on Current; needs a Config to have been constructed since the
        /// last ResetConfig.
        /// </summary>
        public static string Solve(string p)
        {

            return Current.parse(p);
        }

        /// <summary>
        /// One named string value with its declared type, description and optional owning prefix.
        /// </summary>
        public class Variable
        {

            /// <summary>
            /// Used for entries built in code, such as the Screen.* values, which start with an
            /// empty value.
            /// </summary>
            internal Variable()
            {

            }

            public string name;
            public string value="";
            public string prefix;
            public string description;
            public string type;


            public Variable(XmlNode xn):this(xn,null)
            {
                
            }
            /// <summary>
            /// Requires name, default, type and description attributes on the node; a missing one
            /// makes InnerText on null throw NullReferenceException. The default becomes the
            /// starting value.
            /// </summary>
            public Variable(XmlNode xn,string prefix)
            {
                this.prefix = prefix;
                name = xn.Attributes["name"].InnerText;
                value = xn.Attributes["default"].InnerText;
                type = xn.Attributes["type"].InnerText;
                description = xn.Attributes["description"].InnerText;
            }
            /// <summary>
            /// Only name and value are written, with null replaced by an empty string; type,
            /// description and prefix are not stored.
            /// </summary>
            public XmlElement GetXML(XmlDocument xd)
            {
                XmlElement ele = xd.CreateElement("var");
                ele.SetAttribute("name", name!=null?name:"");
                ele.SetAttribute("value", value!=null?value:"");
                return ele;
            }
        }
        
       





        public bool activateeffect;

        public bool FullScreen;
        public bool doubleclick;
        public bool GSensor;
        public bool showselectedpage;
        public ThrottleImage nofoto;
        public int State;
        /// <summary>
        /// Target height in pixels, derived from recomendedHeight at the end of the constructor; -1
        /// when the setup gives none.
        /// </summary>
        public int Height;
        public bool HideBottomBar;
        public bool keeppagebackbuffer;
        public int gohometimeout;
        public int minimizetimeout;
        public bool OSDEnabled;
        public Skin skin;
        public bool faketransparency;
        public bool vibrate;
    }
}
