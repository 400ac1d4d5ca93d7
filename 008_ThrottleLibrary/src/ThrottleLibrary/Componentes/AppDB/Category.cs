using System;
using System.Collections;

namespace ThrottleLibrary.Componentes.AppDB
{
    /// <summary>
    /// A named category with subcategories and apps kept in tables keyed by name.
    /// </summary>
    public class Category
    {
        private string name = "";
        public Hashtable subcategories = new Hashtable();
        public Hashtable apps = new Hashtable();
        public Category(string name)
        {
            this.name = name;
        }
        public string GetName()
        {
            return name;
        }
        /// <summary>
        /// "games/cards" gives "cards". A name without a slash is returned whole.
        /// </summary>
        public string GetPartialName()
        {
            string[] strs = name.Split('/');
            return strs[strs.Length - 1];
        }
        public void addSubCategory(Category c)
        {
            // Hashtable.Add throws when the name is already a key.
            subcategories.Add(c.GetName(),c);
        }
        public void addApp(App app)
        {
            // A second app with the same name is ignored.
            if (!apps.ContainsKey(app.GetName()))
            {
                apps.Add(app.GetName(),app);
            }
        }
    }
}
