/*
 * Declares an abstract page container with a static Instance slot that holds whichever subclass
 * object was last stored, and is null until something sets it. Subclasses supply closing, page
 * selection by name or number, the page count and the current page.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ThrottleLibrary.Componentes.Events
{
	public abstract class PageContainer
	{
		static PageContainer instance;

		#region AbstractMethods
		abstract public void Close();
		abstract public void selPage(string PageName);
		abstract public void selPage(int PageNumber);
		abstract public int Count{get;}
		abstract public int Current{get;}
		#endregion

		public static PageContainer Instance {
            	get {
                	return PageContainer.instance ;
            	}
			set { instance = value;}
        	}

	}
}
