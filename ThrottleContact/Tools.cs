/*
 * Draws a contact card onto a Graphics surface and builds the tappable actions that go with it.
 * DrawContactInfo first calls GetActionsList, which makes one Action per non-empty phone or email
 * field. It then optionally draws the cropped photo in a shadowed frame, writes the name and
 * paints each action. Painting records each action's on-screen rectangle, so the caller's Contains
 * hit-tests only match after a DrawContactInfo call; Execute then starts the call, mail or SMS.
 * Colors and the icon folder come from CONTACT_DRAWING_INFO, which is built from a string
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util;
using System.Drawing;
using System.Diagnostics;
namespace ThrottleContact
{
    class Tools
    {
        public struct CONTACT_DRAWING_INFO
        {
            public Color frameColor;
            public Color frameShadow;
            public Color frontColor;
            public String Path;

            /// <summary>
            /// The "IconsPath" key is required and the indexer throws KeyNotFoundException without
            /// it. The three colors default to white, gray and white, and each is replaced only
            /// when its key is present.
            /// </summary>
            public CONTACT_DRAWING_INFO(Dictionary<String, String> arguments)
            {
                Path = arguments["IconsPath"];
                frameColor = Color.White;
                frameShadow = Color.Gray;
                frontColor = Color.White;
                if (arguments.ContainsKey("FrameColor")) {
                    frameColor = getColorFromString(arguments["FrameColor"]);
                }
                if (arguments.ContainsKey("FrameShadow"))
                {
                    frameShadow = getColorFromString(arguments["FrameShadow"]);
                }
                if (arguments.ContainsKey("FrontColor"))
                {
                    frontColor = getColorFromString(arguments["FrontColor"]);
                }
            }
            /// <summary>
            /// Expects "R,G,B", so "255,128,0" gives orange. Fewer than three parts throw
            /// IndexOutOfRangeException, and extra parts are ignored. Non-numeric parts throw
            /// FormatException, and values outside 0..255 make FromArgb throw ArgumentException.
            /// </summary>
            private static Color getColorFromString(String s) {
                String[] rgb = s.Split(',');
		int R=int.Parse(rgb[0]);
		int G=int.Parse(rgb[1]);
		int B=int.Parse(rgb[2]);
		return Color.FromArgb( R,G,B);
            }
        }


        [DllImport("coredll.dll")]
        public extern static int UpdateWindow(IntPtr hwnd);
        [DllImport("coredll.dll", SetLastError=true)]
        public extern static IntPtr SetParent(IntPtr child, IntPtr newParent);
        [DllImport("coredll.dll")]
        public extern static bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);
        public class Action
        {
            public enum ActionAlignment
            {
                Left,
                Right
            }
            public enum ActionType
            {
                Work,
                SMS,
                Mail,
                Home,
                Mobile,
                Details
            }
            Contact contacto;
            String path;
            ActionAlignment al;
            int top;
            ActionType at;
            int ParentWidth, ParentHeight;
            String Path;
            /// <summary>
            /// Stays Empty until Paint runs, so Contains returns false for any point before the
            /// first paint.
            /// </summary>
            Rectangle rect = Rectangle.Empty;
            [DllImport("cellcore.dll")]
            private extern static int tapiRequestMakeCall(string sAddr,string lpszAppName, string lpszCalledParty, string lpszComment);
            /// <summary>
            /// ParentWidth and ParentHeight are used only for horizontal placement in Paint; top is
            /// the fixed y position chosen by GetActionsList.
            /// </summary>
            public Action(String path,Contact contact,int top, ActionAlignment al, ActionType at,int ParentWidth,int ParentHeight)
            {
                this.at=at;
                this.path = path;
                this.al = al;
                this.top = top;
                this.contacto = contact;
                this.ParentHeight=ParentHeight;
                this.ParentWidth=ParentWidth;
                this.Path=path;
            }
            /// <summary>
            /// Loads the icon from disk on every paint and sizes the rectangle to the image's own
            /// pixel size. Left icons sit just right of the photo column, which is estimated as 0.8
            /// of ParentHeight at a 3:4 ratio. With ParentHeight 200 that gives Height 160 and
            /// Width 120, so x is 140. Right icons end 10 pixels from the parent's edge: a 32-pixel
            /// icon in a 240-wide parent lands at x=198.
            /// </summary>
            public void Paint(Graphics g)
            {
                IImage img;
                IImageFactory fabrica=ThrottleLibrary.Util.IImageWrapper.factory;
                fabrica.CreateImageFromFile(path, out img);
                ImageInfo info;
                img.GetImageInfo(out info);
                int Height = (int)(ParentHeight * 0.8);
                int Width = Height * 3 / 4;
                switch (al)
                {
                    case ActionAlignment.Left:
                        rect = new Rectangle(Width+20, top, (int)info.Width, (int)info.Height);
                        break;
                    default:
                        rect = new Rectangle(ParentWidth - (int)info.Width-10, top, (int)info.Width, (int)info.Height);
                        break;
                }
                // IImage.Draw reads the struct as left, top, right, bottom, so the width and
                // height fields are turned into right and bottom edges. For example,
                // (140,30,32,32) becomes (140,30,172,62).
                Rectangle drawing=new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
		drawing.Width += rect.Left;
                drawing.Height += rect.Top;
                // The HDC must be released after drawing, or further use of g fails while the DC
                // is held.
                IntPtr hdc = g.GetHdc();
                img.Draw(hdc, ref drawing, IntPtr.Zero);
                g.ReleaseHdc(hdc);
            }
            public Boolean Contains(Point p)
            {
                return rect.Contains(p);
            }
            /// <summary>
            /// Mail and SMS launch another program and return early. The phone types pick a number,
            /// which is handed to TAPI to dial.
            /// </summary>
            public void Execute()
            {
                String Number = "";
                switch (at)
                {
                    case ActionType.Mail:
                        Process.Start("mailto:" + contacto.Email1Address, null);
                        return;
                    case ActionType.SMS:
                        // Opens the messaging app with the mobile number as recipient on its SMS
                        // service.
                        Process.Start("tmail", "-to \"" + contacto.MobileTelephoneNumber + "\" -service \"SMS\"");
                        return;
                    case ActionType.Home:
                        Number = contacto.HomeTelephoneNumber; break;
                    case ActionType.Work:
                        Number = contacto.BusinessTelephoneNumber; break;
                    case ActionType.Mobile:
                        Number = contacto.MobileTelephoneNumber; break;
                }
                tapiRequestMakeCall(Number, null, null, null);
            }
            /// <summary>
            /// Text shown beside an icon: the phone number for call actions and empty for mail and
            /// SMS. Details falls to the default and shows the mobile number.
            /// </summary>
            public String GetText()
            {
                switch (at)
                {
                    case ActionType.Mail:
                    case ActionType.SMS:
                        return "";
                    case ActionType.Home:
                        return contacto.HomeTelephoneNumber;
                    case ActionType.Work:
                        return contacto.BusinessTelephoneNumber;
                    case ActionType.Mobile:
                        return contacto.MobileTelephoneNumber;
                    default :
                        return contacto.MobileTelephoneNumber;
                }
            }
        }
        /// <summary>
        /// Builds actions in the order work, mobile, home, mail, SMS; a null contact yields an
        /// empty list. Left and right columns each start at y=30 and step 40 pixels per added icon.
        /// With only business and home numbers, work sits at 30 and home at 70.
        /// </summary>
        private static List<Action> GetActionsList(int Width, int Height, Contact c, String Path)
        {
            List<Action> acciones = new System.Collections.Generic.List<Action>();
            if (c != null)
            {
                int top = 30;
                if (c.BusinessTelephoneNumber.Length > 0)
                {
                    acciones.Add(new Action(Path+"work.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Work,Width,Height));
                    top += 40;
                }
                if (c.MobileTelephoneNumber.Length > 0)
                {
                    acciones.Add(new Action(Path+"mobile.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Mobile,Width,Height));
                    top += 40;
                }
                if (c.HomeTelephoneNumber.Length > 0)
                {
                    acciones.Add(new Action(Path+"home.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Home,Width,Height));
                }
                // Resets so the right column is laid out independently of the left one.
                top = 30;
                if (c.Email1Address.Length > 0)
                {
                    acciones.Add(new Action(Path+"mail.png", c, top, Action.ActionAlignment.Right, Action.ActionType.Mail,Width,Height));
                    top += 40;
                }
                // SMS is offered only when a mobile number exists, because Execute sends it there.
                if (c.MobileTelephoneNumber.Length > 0)
                {//SMS envía a MobileTelephone
                    acciones.Add(new Action(Path+"sms.png", c, top, Action.ActionAlignment.Right, Action.ActionType.SMS,Width,Height));
                }
            }
            return acciones;
        }
        public static List<Action> DrawContactInfo(CONTACT_DRAWING_INFO cdi, Graphics g, int Width, int Height, Boolean includePhoto, Contact contacto)
        {
            // Built before the null check, so a null contact returns an empty list and nothing is
            // drawn.
            List<Action> acciones = GetActionsList(Width, Height, contacto, cdi.Path);
            if (contacto != null)
            {
                if (includePhoto)
                {
                    Image bitmap = assertContactPicture(contacto,cdi.Path);
                    // The photo box is 70% of Height at a 3:4 ratio: Height 200 gives 140 by 105,
                    // with a TargetRatio of 0.75.
                    int iHeight = (int)(Height * 0.7);
                    int iWidth = iHeight * 3 / 4;
                    float TargetRatio = (float)iWidth / (float)iHeight;
                    Rectangle sourceRect;
                    // Crops the source to the target ratio. A relatively tall picture keeps full
                    // width and loses height, taking the offset at one third from the top: 300x600
                    // crops to a height of 400 starting at y=66. A wider picture keeps full height
                    // and is centred horizontally: 800x600 crops to a width of 450 starting at
                    // x=175.
                    if (TargetRatio >= (float)bitmap.Width / (float)bitmap.Height)
                    {//La anchura origen es proporcional
                        sourceRect = new Rectangle(0, (bitmap.Height - (int)((float)bitmap.Width / TargetRatio)) / 3, bitmap.Width, (int)((float)bitmap.Width / TargetRatio));
                    }
                    else
                    {//La altura origen es proporcional
                        sourceRect = new Rectangle((bitmap.Width - (int)((float)bitmap.Height * TargetRatio)) / 2, 0, (int)((float)bitmap.Height * TargetRatio), bitmap.Height);
                    }
                    // The frame is 8 pixels larger than the photo and vertically centred. The
                    // shadow lines then trace its bottom and right edges.
                    g.FillRectangle(new SolidBrush(cdi.frameColor), new Rectangle(6, 6 + (Height - iHeight) / 2, iWidth + 8, iHeight + 8));
                    g.DrawLines(new Pen(cdi.frameShadow, 3),
                        new Point[] { new Point(7, 15 + (Height - iHeight) / 2 + iHeight), new Point(iWidth + 15, 15 + (Height - iHeight) / 2 + iHeight), new Point(iWidth + 15, 7 + (Height - iHeight) / 2) });
                    // Drawn 4 pixels inside the frame, which starts at 6, with the crop scaled to
                    // the box.
                    g.DrawImage(bitmap, new Rectangle(10, 10 + (Height - iHeight) / 2, iWidth, iHeight), sourceRect, GraphicsUnit.Pixel);
                    bitmap.Dispose();
                
                }
                // Joins first name, last name and a nickname in parentheses, skipping empty parts;
                // a trailing space may remain.
                String NameToShow = "";
				if (contacto.FirstName.Length != 0)
                    NameToShow += contacto.FirstName + " ";
                if (contacto.LastName.Length != 0)
                    NameToShow += contacto.LastName + " ";
                if (contacto.Nickname.Length != 0)
                    NameToShow += "(" + contacto.Nickname + ")";

                g.DrawString("" + NameToShow, new Font(FontFamily.GenericSansSerif, 12, FontStyle.Underline), new SolidBrush(cdi.frontColor), 10, 5);
                foreach (Tools.Action a in acciones)
                {
                    a.Paint(g);
                }
            }
            return acciones;
        }
        /// <summary>
        /// Falls back to no_photo.jpg appended directly to Path, so Path must end with a separator.
        /// The caller owns and disposes the returned image.
        /// </summary>
        public static Image assertContactPicture(Contact c,String Path)
        {
            Image bitmap = c.Picture;
            if (bitmap == null)
            {
                bitmap = new Bitmap(Path + "no_photo.jpg");
            }
            return bitmap;
        }
    }
}
