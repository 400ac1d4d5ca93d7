using System.Drawing;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Componente vacío que no ocupa espacio ni se pinta.
	/// </summary>

    public class Dummy : AbsComponente
    {

		/// <summary>
		/// Fila del componente.
		/// </summary>
		private int row;

		/// <summary>
		/// Columna del componente.
		/// </summary>
		private int col;

        public override void Dispose()
        {            
        }

        public override void freeResources()
        {
        }

        public override void loadResources()
        {
        }

        /// <summary>
        /// Constructor del objeto Dummy
        /// </summary>
        public Dummy() : base(null) { }

        /// <summary>
        /// Método para retornar el valor de posición horizontal del fichero.
        /// </summary>
        /// <returns>Posición horizontal del fichero.</returns>
        public override int X { get { return 0; } set { } }
        /// <summary>
        /// Método para retornar el valor de posición vertical del fichero.
        /// </summary>
        /// <returns>Posición vertical del fichero.</returns>
        public override int Y {get { return 0; } set {} }
        /// <summary>
        /// Método para retornar el valor de alto del fichero.
        /// </summary>
        /// <returns>Alto del fichero.</returns>
        public override int Height { get { return 0; } set {  } }
        /// <summary>
        /// Método para retornar el valor de ancho del fichero.
        /// </summary>
        /// <returns>Ancho del fichero.</returns>
        public override int Width { get { return 0; } set {  } }

        /// <summary>
        /// Pinta el objeto en un GraphicsWrapper
        /// </summary>
        /// <param name="xoffset">Desplazamiento horizontal</param>
        /// <param name="yoffset">Desplazamiento vertical</param>
        /// <param name="g">Graphics del framework</param>
        /// <param name="fillback">No se utiliza</param>
        public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback) { }

        public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g) { }
        /// <summary>
        /// Válida la posición del cursor sobre el fichero.
        /// </summary>
        /// <param name="p">Punto del cursor</param>
        /// <returns>Siempre falso</returns>
        public override bool ContainsPoint(ref Point p) { return false; }

		public override void Click(Point point, ThrottleWindow mf) { }

        public override int GetRowSpan() {
            // A row span of 0 together with isPos always false means the grid never finds a Dummy
            // in any cell.
            return 0;
        }

        /// <summary>
        /// The row and column are kept even though isPos ignores them, so GetRow and GetCol still
        /// report the assigned slot.
        /// </summary>
        public override void setPos(int row,int col) {this.row=row;this.col=col; }

        public override bool isPos(int row, int col)
        {
            return false;
        }

        public override int GetRow() {
            return row;
        }

        public override int GetCol() {
            return col;
        }

        public override bool GetStatus() { return false; }
        public override void SetStatus(bool st) { }

        // Returns true when GetRealImage changes, to put true and false
        public override bool Changed()
        {
            return false;
        }

        public override void RegisterImageCopy(Bitmap img, Point p)
        {
        }
    }
}
