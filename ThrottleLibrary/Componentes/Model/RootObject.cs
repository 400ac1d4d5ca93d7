using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System;

using ThrottleLibrary.Util;
namespace ThrottleLibrary.Componentes.Model
{
    /// <summary>
    /// Class for several basic objects. Defines basic objects' behavior
    /// </summary>
    public class RootObject
    {
        private String name = "";
        private bool visible = true;
        private int width;
        private int height;
        private int top;
        private int left;
        private bool xToLeft;
        private bool yToBottom;
        private bool locked;
        private Container parent;

        /// <summary>
        /// Registry of named objects shared by every instance. An entry is added only when the name
        /// is not already taken, so the first object to claim a name keeps it.
        /// </summary>
        private static Dictionary<String, RootObject> objects = new Dictionary<string, RootObject>();

        /// <summary>
        /// Find a object named as <paramref name="name"/>
        /// </summary>
        /// <param name="name"></param>
        /// <returns>The object</returns>
        public static RootObject FindObject(String name)
        {
            // Throws KeyNotFoundException when no object holds the name; ExecuteAction relies on
            // its catch block to absorb that.
            return objects[name];
        }

        /// <summary>
        /// Free all the resources the object uses like font, etc... This method most be implemented by the objects only
        /// </summary>
        public virtual void freeResources()
        {
        }

        /// <summary>
        /// TO be run when we load the resources, implemented by the object
        /// </summary>
        public virtual void loadResources()
        {
        }
        /// <summary>
        /// Name of the object that identify univocally it into the kernel
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Drop the old registration only if this object owns it, so renaming never evicts
                // another object that holds the same name.
                if (name != "" && name != null)
                {

                    if (objects.ContainsKey(name) && objects[name] == this)
                    {
                        objects.Remove(name);
                    }
                }
                // The value is passed through Config.Current.parse first, so the stored name can
                // differ from the one that was set.
                name = Config.Current.parse(value);
                if (name != null && !objects.ContainsKey(name))
                {
                    // A duplicate name leaves the registry untouched: this object keeps the name
                    // but cannot be found by it.
                    objects[name] = this;
                }
            }
        }

        /// <summary>
        /// True if visible
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { this.visible = value; }
        }

        /// <summary>
        /// Width of the object
        /// </summary>
        public virtual int Width
        {
            get
            {
                // A negative width is measured back from the window's width. For example, with a
                // window 240 wide and a width of -20, this returns 220.
                if (width < 0)
                    return Parent.Window.GetSize().X + width;
                return width;
            }
            set
            {
                width = value;
            }
        }
        /// <summary>
        /// Height of the object
        /// </summary>
        public virtual int Height
        {
            get
            {
                // A negative height is relative to the window's height, in the same way as Width.
                if (height < 0)
                    return Parent.Window.GetSize().Y + height;
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Y position of the object
        /// </summary>
        public virtual int Y
        {
            get
            {
                if (!YToBottom)
                {
                    return top;
                }
                else
                {
                    // Measured from the parent's bottom edge. For example, with a parent height of
                    // 320, top 10 and height 50, this gives Y = 260.
                    return Parent.Height - top - Height;
                }
            }
            set 
            {
                top = value;
            }
        }

        /// <summary>
        /// X position of the object
        /// </summary>
        public virtual int X
        {
            get
            {
                if (!XToLeft)
                {
                    return left;
                }
                else
                {
                    // When XToLeft is set, left is the distance from the parent's right edge:
                    // parent width 240, left 10 and width 40 give X = 190.
                    return Parent.Width - left - Width;
                }
            }
            set 
            {
                left = value;
            }
        }

        /// <summary>
        /// Defines if the Y position is relative to the top of parent or the bottom
        /// </summary>
        public virtual bool YToBottom
        {
            get { return yToBottom; }
            set { yToBottom = value; }
        }

        /// <summary>
        /// Defines if the X position is relative to the left of parent or the right
        /// </summary>
        public virtual bool XToLeft
        {
            get { return xToLeft; }
            set { xToLeft = value; }
        }

        /// <summary>
        /// Right coordinte = X + Width
        /// </summary>
        public virtual int Right
        {
            get { return X + Width; }
        }

        /// <summary>
        /// Bottom coordinte = Y + Height
        /// </summary>
        public virtual int Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>
        /// True if the object cannot be drag to another position. The locked state of the object depends also on the locked state of the parent
        /// </summary>
        public virtual bool Locked {
            get {
                // A root container is its own parent, so it checks only its own flag; otherwise a
                // lock on any ancestor locks this object too.
                return (Parent != this)? (locked || Parent.Locked) : locked; 
            }
            set {
                locked = value; 
            }
        }


        /// <summary>
        /// The point of top-left corner of this object. Corfomed by X,Y 
        /// </summary>
        public Point Point
        {
            get { return new Point(X, Y); }
        }

        /// <summary>
        /// Rectangle defined by X,Y,Width and Height 
        /// </summary>
        public Rectangle Rectangle
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }

        /// <summary>
        /// Parent object
        /// </summary>
        public virtual Container Parent
        {
            // A Container with no parent acts as its own root. Code that climbs parents must stop
            // when Parent == this.
            get { return (this is Container && parent == null)? (Container)this : parent ; }
            set { parent = value; }
        }

        /// <summary>
        /// Listener pool of the parent
        /// </summary>
        public virtual ListenerPool ListenerPool
        {
            get { return Parent.ListenerPool; }
        }

        /// <summary>
        /// Set a property value using the enumerate provided
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        public virtual void SetProperty(PROPERTIES property, String value)
        {
            switch (property)
            {
                case PROPERTIES.X: 
                    // Script coordinates and sizes are multiplied by VGACompat, so scripts can use
                    // one unit for every screen density. A non-numeric value throws
                    // FormatException.
                    X = Config.Current.VGACompat * int.Parse(value);
                    break;
                case PROPERTIES.Y:
                    Y = Config.Current.VGACompat * int.Parse(value);
                    break;
                case PROPERTIES.Width:
                    Width = Config.Current.VGACompat * int.Parse(value);
                    break;
                case PROPERTIES.Height:
                    Height = Config.Current.VGACompat * int.Parse(value);
                    break;
                case PROPERTIES.Name:
                    Name = value;
                    break;
                case PROPERTIES.Visible:
                    Visible = bool.Parse(value);
                    break;
                case PROPERTIES.Lock:
                    Locked = bool.Parse(value);
                    break;
            }
        }

        /// <summary>
        /// Return a proeprty value using the enum provided
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public virtual Object GetProperty(PROPERTIES property)
        {
            switch (property)
            {
                case PROPERTIES.X:
                    return X;
                case PROPERTIES.Y:
                    return Y;
                case PROPERTIES.Width:
                    return Width;
                case PROPERTIES.Height:
                    return Height;
                case PROPERTIES.Name:
                    return Name;
                case PROPERTIES.Visible:
                    return Visible;
                case PROPERTIES.Lock:
                    return Locked;
            }
            // Properties this class does not handle return an empty string rather than null.
            return "";
        }

        /// <summary>
        /// Set the property value
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        public void SetProperty(String property, String value)
        {
            // Name matching ignores case. An unknown property name throws ArgumentException.
            SetProperty((PROPERTIES)Enum.Parse(typeof(PROPERTIES), property, true), value);
        }

        /// <summary>
        /// Get the property value
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public Object GetProperty(String property)
        {
            return GetProperty((PROPERTIES)Enum.Parse(typeof(PROPERTIES), property, true));
        }

        /// <summary>
        /// Execute an action in the format &lt;object name&gt;:&lt;action&gt;(param1,...,paran);
        /// </summary>
        /// <param name="s"></param>
        public static void ExecuteAction(String s)
        {
            try
            {
                // Expected form is "name:Action(args)". For example, "w1:Set(X,10)" gives the
                // object "w1", the action Set and the arguments "X,10)". The trailing ')' is
                // stripped separately in each case.
                String[] parts = s.Split(':');
                String objectname = parts[0];
                parts = parts[1].Split('(');
                ACTIONS action = (ACTIONS)Enum.Parse(typeof(ACTIONS), parts[0], true);
                switch (action)
                {
                    case ACTIONS.RefreshRectangle:
                        // Takes exactly four integers, x, y, width and height, after the closing
                        // parenthesis is removed.
                        parts = parts[1].Substring(0, parts[1].Length - 1).Split(',');
                        Rectangle rect = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                        FindObject(objectname).Refresh(rect);
                        break;
                    case ACTIONS.Refresh:
                        RootObject object1 = FindObject(objectname);
                        // A root object refreshes in its own coordinates starting at (0,0); a
                        // child uses its rectangle inside its parent.
                        Rectangle rect1 = object1.Parent == object1? new Rectangle(0, 0, object1.Width, object1.Height): object1.Rectangle    ;
                        // "Refresh()" leaves just ")" with length 1, which means a plain refresh.
                        // Any arguments grow the rectangle instead.
                        if (parts[1].Length > 1) {
                            parts = parts[1].Substring(0, parts[1].Length - 1).Split(',');
                            if (parts.Length == 1) {
                                int value = int.Parse(parts[0]);
                                // A single value shifts the origin up and left by v and adds v to
                                // the size, so the right and bottom edges stay where they were.
                                // For example, v=2 turns (10,10,50,50) into (8,8,52,52).
                                rect1 = new Rectangle(rect1.X - value, rect1.Y - value, rect1.Width + value, rect1.Height + value);
                            }
                            if (parts.Length == 2)
                            {
                                int valueWidth = int.Parse(parts[0]);
                                int valueHeight = int.Parse(parts[1]);
                                rect1 = new Rectangle(rect1.X - valueWidth, rect1.Y - valueHeight, rect1.Width + valueWidth, rect1.Height + valueHeight);
                            }
                            if (parts.Length == 4)
                            {
                                rect1 = new Rectangle(rect1.X - int.Parse(parts[0]), rect1.Y - int.Parse(parts[1]), rect1.Width + int.Parse(parts[2]), rect1.Height + int.Parse(parts[3]));
                            }
                            object1.Refresh(rect1);
                        } else
                            object1.Refresh(); 
                        break;
                    case ACTIONS.Set:
                        parts = parts[1].Split(',');
                        // The value keeps everything before the final ')', and the text after the
                        // first comma is the value. A value that contains its own comma is cut
                        // short.
                        FindObject(objectname).SetProperty(parts[0], parts[1].Substring(0, parts[1].Length - 1));
                        break;
                    case ACTIONS.Add:
                        parts = parts[1].Split(',');
                        RootObject obj1 = FindObject(objectname);
                        // Adds the number to the property's current value. This works only for
                        // properties that return integers. The current value is already scaled,
                        // so it is unscaled before SetProperty multiplies the sum by VGACompat.
                        obj1.SetProperty(parts[0], (int.Parse(obj1.GetProperty(parts[0]).ToString()) / Config.Current.VGACompat + int.Parse(parts[1].Substring(0, parts[1].Length - 1))).ToString());
                        break;
                    case ACTIONS.Complement:
                        parts[1] = parts[1].Substring(0, parts[1].Length - 1);
                        RootObject obj = FindObject(objectname);
                        // Flips a bool property such as Visible or Lock. A non-bool property
                        // throws, and the catch below absorbs it.
                        obj.SetProperty(parts[1], (!bool.Parse(obj.GetProperty(parts[1]).ToString())).ToString());
                        break;
                    case ACTIONS.BringToFront:
                        FindObject(objectname).BringToFront();
                        break;
                }
            } catch (Exception e)
            {
                // Every parsing or lookup failure is swallowed here, so a bad script line does
                // nothing except write a debug message.
                Debug.WriteLine("" + e, "Error executing action " + s);
            }
        }

        /// <summary>
        /// Move this object to the front over others
        /// </summary>
        public void BringToFront() {
            Parent.BringToFront(this);
        }


        /// <summary>
        /// Refresh the parent
        /// </summary>
        public virtual void Refresh()
        {
            Parent.Refresh();
        }

        /// <summary>
        /// Refresh the parent a rectangle
        /// </summary>
        public virtual void Refresh(Rectangle rect)
        {
            // An empty rectangle means "refresh everything", which falls back to a full refresh.
            if (rect == Rectangle.Empty)
            {
                Refresh();
                return;
            }
            Parent.Refresh(rect);
        }
        
        /// <summary>
        /// Disposes all the resources the object uses. It must be overriden by the object that need resource managment
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                // Reading the dictionary indexer throws when the name is missing; the empty catch
                // treats that as already unregistered.
                if (objects[Name] == this)
                    objects.Remove(Name);
            }
            catch (Exception)
            {
            }
        }
    }
}
