/*
 * Holds the visual settings a theme uses to paint pages, rows, icon text and the on-screen
 * display, and loads them from a skin.xml file of param name/value pairs. Every instance starts
 * from resetSkinDefaults, and the path constructor then overrides only the params present, so
 * absent keys keep their defaults. The background and rowbackground properties build a new brush
 * on each read from the loaded images or colours. A load failure is logged and shown in a message
 * box, and the fields set before the failure are kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;
using System.Diagnostics;
using System.Windows.Forms;

namespace ThrottleLibrary.Util
{
    public class Skin
    {
        public bool paintline = false;

        /// <summary>
        /// Loaded through ImageFactory from the buttonback param. It is null when the skin names
        /// none.
        /// </summary>
        public ThrottleImage buttonback = null;
        public int buttonbackmargin = 0;

        public Image backgroundImage = null;
        public Image rowbackgroundImage = null;
        /// <summary>
        /// Parsed from selectionpos as x,y,width,height. It stays Empty when that param is absent
        /// or malformed.
        /// </summary>
        public Rectangle selpos = Rectangle.Empty;

        /// <summary>
        /// Overridden by the clickedsizereduction param.
        /// </summary>
        public int clickedreduction = 3;


        public Color RowBackColor = Color.Gray;
        public Color PageBackColor = Color.Gray;
        public Font icontextfont = null;
        public Font textfont = null;
        public Font OSDTextFont = null;
        public Color textColor = Color.LightGray;
        /// <summary>
        /// Transparent marks the colour as unset, and after loading it is replaced by textColor.
        /// </summary>
        public Color icontextColor = Color.Transparent;
        public Color OSDTextColor = Color.Green;
        public Color OSDBackColor = Color.Black;
        public Color lineColor = Color.LightGray;

        public int icontextSpacing = 0;

        public ThrottleImage selImage = null;
        public ThrottleImage rowbackimage = null;

        /// <summary>
        /// Overridden by the icontextmaxlength param.
        /// </summary>
        public int iconmaxtext = 20;
        public Brush background
        {
            // A new brush is created on every read, so each caller gets its own brush to dispose.
            // The texture is used only while trasparency is on and an image is loaded; otherwise
            // the brush is solid PageBackColor.
            get
            {
                if (this.trasparency && backgroundImage != null)
                {
                    return new TextureBrush(backgroundImage);
                }
                else
                {
                    return new SolidBrush(PageBackColor);
                }
            }
        }
        public Brush rowbackground
        {
            // This also returns a fresh brush per read, but unlike background it does not check
            // trasparency.
            get
            {
                if (rowbackgroundImage != null)
                {
                    return new TextureBrush(rowbackgroundImage);
                }
                else
                {
                    return new SolidBrush(RowBackColor);
                }
            }
        }
        /// <summary>
        /// Both the transparency and trasparency params set this field.
        /// </summary>
        public bool trasparency = true;

        /// <summary>
        /// Resets fonts and colours, selImage and buttonback. It does not reset backgroundImage,
        /// rowbackgroundImage, rowbackimage, selpos, icontextfont, icontextColor, trasparency or
        /// the numeric settings.
        /// </summary>
        public void resetSkinDefaults()
        {
            // Only the generic sans-serif family name is kept, and the FontFamily object is
            // disposed right after the name is read.
            FontFamily ff = FontFamily.GenericSansSerif;
            string fontname = ff.Name;
            ff.Dispose();

            this.textfont = new Font(fontname, 10, FontStyle.Bold);
            this.OSDTextFont = new Font(fontname, 10, FontStyle.Bold);
            this.RowBackColor = Color.Gray;
            this.PageBackColor = Color.Gray;
            this.textColor = Color.LightGray;
            this.OSDTextColor = Color.Green;
            this.OSDBackColor = Color.Black;
            this.lineColor = Color.LightGray;
            this.selImage = null;
            this.buttonback = null;
            
        }

        public Skin()
        {
            resetSkinDefaults();
        }
        /// <summary>
        /// The path is either a folder name placed beside the setups folder or a path holding
        /// #$CODE# placeholders.
        /// </summary>
        public Skin(string path)
        {
            resetSkinDefaults();
            string prefix; //skin directory
            //If the skin directory has been parsed already from the method ParsePath
            //we do not prepend the full application directory (which is relative)
            //otherwise is an absolute path for this application
            if (!path.StartsWith("#"))
            {
                // A plain name resolves next to the setups folder. For example, with
                // Config.Current.path \app\setups\x and path blue, the prefix becomes \app\blue\.
                // If Config.Current.path contains no \setups, Substring throws out of the
                // constructor, because this runs before the try block.
                prefix = Config.Current.path.Substring(0, Config.Current.path.LastIndexOf("\\setups"));
                prefix = prefix + "\\" + path + "\\";
            }
            else
            {
                // The codes are expanded through Tools.ParsePath, and path keeps the expanded form
                // for the messages below.
                path = Tools.ParsePath(path);
                prefix = Tools.ParsePath(path) + "\\";
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(prefix + "skin.xml");
                Dictionary<String, String> par = new Dictionary<string, string>();
                // Each param element maps its name to its value. A later duplicate name overwrites
                // an earlier one, and an element lacking either attribute is skipped silently.
                foreach (XmlNode n in doc.GetElementsByTagName("param"))
                {
                    try
                    {
                        par[n.Attributes["name"].InnerText] = n.Attributes["value"].InnerText;
                    }
                    catch (Exception) { }
                }
                doc = null;
                if (par.ContainsKey("pagebackcolor")) PageBackColor = Tools.getColorFromString(par["pagebackcolor"]);
                if (par.ContainsKey("rowbackcolor")) RowBackColor = Tools.getColorFromString(par["rowbackcolor"]);
                // Both spellings are accepted. When both are present, trasparency is applied last
                // and wins. bool.Parse throws on any other text, which ends the load at the outer
                // catch.
                if (par.ContainsKey("transparency")) trasparency = bool.Parse(par["transparency"]);
                if (par.ContainsKey("trasparency")) trasparency = bool.Parse(par["trasparency"]);
                // Image paths are relative to the skin folder. A missing file throws and ends the
                // load with the message box.
                if (par.ContainsKey("texture")) backgroundImage = new Bitmap(System.IO.Path.GetFullPath(prefix + par["texture"]));
                if (par.ContainsKey("rowtexture")) rowbackgroundImage = new Bitmap(System.IO.Path.GetFullPath(prefix + par["rowtexture"]));
                if (par.ContainsKey("selectionpos"))
                {
                    try
                    {
                        // Expects four comma-separated integers. For example, 5,10,100,40 gives x
                        // 5, y 10, width 100 and height 40. Fewer values or non-numbers are only
                        // logged, and selpos stays as it was.
                        string spos = par["selectionpos"];
                        string[] splitted = spos.Split(',');
                        int[] ripped = new int[splitted.Length];
                        int j = 0;
                        foreach (string s in splitted)
                        {
                            ripped[j++] = int.Parse(s);
                        }
                        selpos = new Rectangle(ripped[0], ripped[1], ripped[2], ripped[3]);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("Loading skin: " + path + ". Exception:" + ex);
                    }
                }
                if (par.ContainsKey("buttonback"))
                {
                    buttonback = ImageFactory.GetInstance(prefix + par["buttonback"]);
                }
                if (par.ContainsKey("selectionimage")) selImage = ImageFactory.GetInstance(prefix + par["selectionimage"]);
                if (par.ContainsKey("rowbackimage")) rowbackimage = ImageFactory.GetInstance(prefix + par["rowbackimage"]);
                // Fonts use the getFontFromString format of either size,style or
                // family,size,style.
                if (par.ContainsKey("fontstyle")) textfont = Tools.getFontFromString(par["fontstyle"]);
                if (par.ContainsKey("iconfontstyle")) icontextfont = Tools.getFontFromString(par["iconfontstyle"]);
                if (par.ContainsKey("linecolor")) lineColor = Tools.getColorFromString(par["linecolor"]);
                if (par.ContainsKey("textcolor")) textColor = Tools.getColorFromString(par["textcolor"]);
                if (par.ContainsKey("icontextcolor")) icontextColor = Tools.getColorFromString(par["icontextcolor"]);
                // int.Parse failures here are not caught locally, so they stop the loading of
                // every later param.
                if (par.ContainsKey("icontextspacing")) icontextSpacing = int.Parse(par["icontextspacing"]);
                if (par.ContainsKey("buttonbackmargin")) buttonbackmargin = int.Parse(par["buttonbackmargin"]);
                if (par.ContainsKey("paintline")) paintline = bool.Parse(par["paintline"]);
                if (par.ContainsKey("icontextmaxlength")) iconmaxtext = int.Parse(par["icontextmaxlength"]);
                if (par.ContainsKey("clickedsizereduction")) clickedreduction = int.Parse(par["clickedsizereduction"]);
                if (par.ContainsKey("osdtextcolor")) OSDTextColor = Tools.getColorFromString(par["osdtextcolor"]);
                if (par.ContainsKey("osdBackColor")) OSDBackColor = Tools.getColorFromString(par["osdBackColor"]);
                if (par.ContainsKey("osdfontstyle")) OSDTextFont = Tools.getFontFromString(par["osdfontstyle"]);
                // While trasparency stays off, background never uses the texture, so the image is
                // disposed now.
                if (!trasparency)
                {
                    if (backgroundImage != null) backgroundImage.Dispose();
                    backgroundImage = null;
                }
                // Icon text falls back to the main text font and colour when the skin gives none.
                if (icontextfont == null)
                {
                    icontextfont = textfont;
                }
                if (icontextColor == Color.Transparent)
                {
                    icontextColor = textColor;
                }
            }
            catch (Exception ex)
            {
                // Errors from anywhere above land here, so the Skin is still constructed, holding
                // its defaults plus whatever params were applied before the failure.
                Debug.WriteLine("" + ex, "Exception");
                MessageBox.Show("Skin file on path " + path + " was not found or corrupt. Please check or reinstall your setup" + ex);
            }
        }
    }
}
