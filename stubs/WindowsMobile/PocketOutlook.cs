// Stand-in for Microsoft.WindowsMobile.PocketOutlook (the Windows Mobile PIM store: contacts,
// appointments, mail accounts), which exists only on the device. It reads a PIM data file instead.
//
// Data file: the path in the environment variable THROTTLE_PIM_FILE, else "pim.xml" beside this
// assembly. A missing file is an empty PIM store. Form:
//
//   <pim>
//     <contact id="1" firstname="Ana" lastname="Ruiz" nickname="Anita" email1="ana@example.org"
//              mobile="600100200" home="" business="" picture="photos/ana.jpg" />
//     <appointment start="2024-05-03T10:00:00" end="2024-05-03T11:30:00" />
//     <emailaccount name="Work" />
//   </pim>
//
// Every attribute but contact/@id may be left out (a missing text is ""). Dates are local times in
// ISO 8601 form. A relative picture path is taken from the data file's folder; no picture means
// Contact.Picture is null.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.WindowsMobile.PocketOutlook {

    static class PimFile {
        public static string Path {
            get {
                string p = Environment.GetEnvironmentVariable("THROTTLE_PIM_FILE");
                if (p == null || p.Length == 0)
                    p = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(PimFile).Assembly.Location), "pim.xml");
                return p;
            }
        }

        /// <summary>The elements of one kind in the file; none when the file is missing.</summary>
        public static List<XmlElement> Read(string file, string name) {
            List<XmlElement> ret = new List<XmlElement>();
            if (File.Exists(file)) {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                    if (n is XmlElement && n.Name == name)
                        ret.Add((XmlElement)n);
            }
            return ret;
        }
    }

    public class OutlookSession : IDisposable {
        ContactFolder contacts;
        AppointmentFolder appointments;
        EmailAccountCollection accounts;

        public OutlookSession() {
            string file = PimFile.Path;
            List<Contact> cl = new List<Contact>();
            foreach (XmlElement e in PimFile.Read(file, "contact"))
                cl.Add(new Contact(e, file));
            contacts = new ContactFolder(new ContactCollection(cl));
            appointments = new AppointmentFolder(new AppointmentCollection(file));
            List<EmailAccount> al = new List<EmailAccount>();
            foreach (XmlElement e in PimFile.Read(file, "emailaccount"))
                al.Add(new EmailAccount(e.GetAttribute("name")));
            accounts = new EmailAccountCollection(al);
        }

        public ContactFolder Contacts { get { return contacts; } }
        public AppointmentFolder Appointments { get { return appointments; } }
        public EmailAccountCollection EmailAccounts { get { return accounts; } }

        public void Dispose() {
            appointments.Items.Dispose();
        }
    }

    public class ContactFolder {
        ContactCollection items;
        internal ContactFolder(ContactCollection items) { this.items = items; }
        public ContactCollection Items { get { return items; } }
    }

    public class AppointmentFolder {
        AppointmentCollection items;
        internal AppointmentFolder(AppointmentCollection items) { this.items = items; }
        public AppointmentCollection Items { get { return items; } }
    }

    public class ContactCollection : ReadOnlyCollection<Contact> {
        internal ContactCollection(IList<Contact> list) : base(list) { }
    }

    public class EmailAccountCollection : ReadOnlyCollection<EmailAccount> {
        internal EmailAccountCollection(IList<EmailAccount> list) : base(list) { }
    }

    public class ItemId {
        int id;
        public ItemId(int id) { this.id = id; }

        public override bool Equals(object o) { return o is ItemId && ((ItemId)o).id == id; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return id.ToString(CultureInfo.InvariantCulture); }
        public static bool operator ==(ItemId a, ItemId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ItemId a, ItemId b) { return !(a == b); }
    }

    public class Contact {
        XmlElement e;
        string file;

        internal Contact(XmlElement e, string file) {
            this.e = e;
            this.file = file;
        }

        /// <summary>Looks the contact up in the data file; an unknown id throws.</summary>
        public Contact(ItemId id) {
            file = PimFile.Path;
            foreach (XmlElement c in PimFile.Read(file, "contact"))
                if (c.GetAttribute("id") == id.ToString())
                    e = c;
            if (e == null)
                throw new ArgumentException("No contact with id " + id);
        }

        public ItemId ItemId { get { return new ItemId(int.Parse(e.GetAttribute("id"), CultureInfo.InvariantCulture)); } }
        public string FirstName { get { return e.GetAttribute("firstname"); } }
        public string LastName { get { return e.GetAttribute("lastname"); } }
        public string Nickname { get { return e.GetAttribute("nickname"); } }
        public string Email1Address { get { return e.GetAttribute("email1"); } }
        public string MobileTelephoneNumber { get { return e.GetAttribute("mobile"); } }
        public string HomeTelephoneNumber { get { return e.GetAttribute("home"); } }
        public string BusinessTelephoneNumber { get { return e.GetAttribute("business"); } }

        /// <summary>A new image on every read (callers dispose it); null when the contact has none.</summary>
        public Image Picture {
            get {
                string p = e.GetAttribute("picture");
                if (p.Length == 0)
                    return null;
                return new Bitmap(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), p));
            }
        }

        /// <summary>
        /// On the device this opens the contact card. Here there is no card: the card's fields are
        /// written to standard output, so a caller's thread never waits on a window.
        /// </summary>
        public void ShowDialog() {
            Console.WriteLine("Contact " + ItemId + ": " + FirstName + " " + LastName + " (" + Nickname + ")"
                + " mobile " + MobileTelephoneNumber + ", home " + HomeTelephoneNumber
                + ", work " + BusinessTelephoneNumber + ", mail " + Email1Address);
        }
    }

    public class Appointment {
        DateTime start, end;

        internal Appointment(DateTime start, DateTime end) {
            this.start = start;
            this.end = end;
        }

        public DateTime Start { get { return start; } }
        public DateTime End { get { return end; } }
    }

    /// <summary>
    /// The folder's collection follows the data file: when the file changes it is read again and
    /// ListChanged is raised (Reset). A collection from Restrict is a fixed selection.
    /// </summary>
    public class AppointmentCollection : IDisposable {
        List<Appointment> items;
        string file;
        FileSystemWatcher watcher;
        ListChangedEventHandler listChanged;

        internal AppointmentCollection(string file) {
            this.file = file;
            items = Load(file);
        }

        AppointmentCollection(List<Appointment> items) {
            this.items = items;
        }

        static List<Appointment> Load(string file) {
            List<Appointment> ret = new List<Appointment>();
            foreach (XmlElement e in PimFile.Read(file, "appointment"))
                ret.Add(new Appointment(DateTime.Parse(e.GetAttribute("start"), CultureInfo.InvariantCulture),
                    DateTime.Parse(e.GetAttribute("end"), CultureInfo.InvariantCulture)));
            return ret;
        }

        /// <summary>The file is watched from the first subscription on.</summary>
        public event ListChangedEventHandler ListChanged {
            add {
                lock (this) {
                    string dir = file == null ? null : Path.GetDirectoryName(Path.GetFullPath(file));
                    if (watcher == null && dir != null && Directory.Exists(dir)) {
                        watcher = new FileSystemWatcher(dir, Path.GetFileName(file));
                        watcher.Changed += FileChanged;
                        watcher.Created += FileChanged;
                        watcher.Deleted += FileChanged;
                        watcher.Renamed += FileChanged;
                        watcher.EnableRaisingEvents = true;
                    }
                    listChanged += value;
                }
            }
            remove {
                lock (this) {
                    listChanged -= value;
                }
            }
        }

        void FileChanged(object sender, FileSystemEventArgs e) {
            List<Appointment> l;
            try {
                l = Load(file);
            } catch (Exception) {
                // The file is still being written: its next change event reads it again.
                return;
            }
            ListChangedEventHandler h;
            lock (this) {
                items = l;
                h = listChanged;
            }
            if (h != null)
                h(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        static readonly Regex Clause = new Regex("^\\s*\\[(\\w+)\\]\\s*(>=|<=|<>|=|>|<)\\s*\"([^\"]*)\"\\s*$");

        /// <summary>
        /// Keeps the appointments that meet every clause of a filter such as
        /// [Start] >= "03/05/2024" AND [End] <= "07/06/2024". Values are dates in the current
        /// culture's form; a date alone means its midnight.
        /// </summary>
        public AppointmentCollection Restrict(string filter) {
            List<PropertyInfo> props = new List<PropertyInfo>();
            List<string> ops = new List<string>();
            List<DateTime> values = new List<DateTime>();
            foreach (string part in Regex.Split(filter, "\\s+AND\\s+", RegexOptions.IgnoreCase)) {
                Match m = Clause.Match(part);
                PropertyInfo pi = m.Success ? typeof(Appointment).GetProperty(m.Groups[1].Value) : null;
                if (pi == null)
                    throw new ArgumentException("Bad filter: " + filter);
                props.Add(pi);
                ops.Add(m.Groups[2].Value);
                values.Add(DateTime.Parse(m.Groups[3].Value, CultureInfo.CurrentCulture));
            }
            List<Appointment> ret = new List<Appointment>();
            lock (this) {
                foreach (Appointment a in items) {
                    bool keep = true;
                    for (int i = 0; i < props.Count && keep; i++) {
                        int c = ((DateTime)props[i].GetValue(a, null)).CompareTo(values[i]);
                        switch (ops[i]) {
                            case ">=": keep = c >= 0; break;
                            case "<=": keep = c <= 0; break;
                            case ">": keep = c > 0; break;
                            case "<": keep = c < 0; break;
                            case "=": keep = c == 0; break;
                            default: keep = c != 0; break;
                        }
                    }
                    if (keep)
                        ret.Add(a);
                }
            }
            return new AppointmentCollection(ret);
        }

        /// <summary>Sorts in place by the named property (e.g. "Start").</summary>
        public void Sort(string property, bool descending) {
            PropertyInfo pi = typeof(Appointment).GetProperty(property);
            if (pi == null)
                throw new ArgumentException("No property " + property);
            lock (this) {
                items.Sort(delegate(Appointment a, Appointment b) {
                    int c = ((IComparable)pi.GetValue(a, null)).CompareTo(pi.GetValue(b, null));
                    return descending ? -c : c;
                });
            }
        }

        public int Count { get { return items.Count; } }

        public Appointment this[int index] { get { return items[index]; } }

        public void Dispose() {
            lock (this) {
                if (watcher != null) {
                    watcher.Dispose();
                    watcher = null;
                }
            }
        }
    }

    public abstract class Account {
        string name;
        protected Account(string name) { this.name = name; }
        public string Name { get { return name; } }
    }

    public class EmailAccount : Account {
        internal EmailAccount(string name) : base(name) { }
    }
}
