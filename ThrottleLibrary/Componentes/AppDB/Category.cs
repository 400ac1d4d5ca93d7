/*
 * A named category holding subcategories and apps in hashtables keyed by name. Adding an app
 * ignores a duplicate name but raises Changed either way, while addSubCategory throws on a
 * duplicate name.
 */
namespace ThrottleLibrary.Componentes.AppDB {
	public class Category {
		public System.Collections.Hashtable subcategories=new System.Collections.Hashtable();
		public System.Collections.Hashtable apps=new System.Collections.Hashtable();

		private string name="";
		public Category(string name) {this.name=name;}

		public string GetName() {return name;}
		/// <summary>
		/// Example: "a/b/c" gives "c".
		/// </summary>
		public string GetPartialName() {return name.Split('/')[name.Split('/').Length-1];}

		public void addSubCategory(Category c) {subcategories.Add(c.GetName(),c);}

		public event AppDB.AppDBChangedEventHandler Changed=null;
		public void RaiseChange() {if (Changed!=null) Changed();}

		public void addApp(App app) {
			if (!apps.ContainsKey(app.GetName())) apps.Add(app.GetName(),app);
			RaiseChange();
		}
	}
}
