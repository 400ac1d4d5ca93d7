using System.Drawing;
using System.Xml;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Grupos;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// An &lt;icon&gt; inside a running-applications group, shown after its applications. With
    /// exec ":close" a click switches the group's application icons into close mode and back:
    /// they show a red cross and a click on one ends that application. Any other exec works as
    /// the icon's.
    /// </summary>
    public class GroupAction : Icono
    {
        private GrupoAppsExec grupo;
        private bool closing = false;

        public GroupAction(XmlNode xn, Container tw, GrupoAppsExec grupo) : base(xn, tw)
        {
            this.grupo = grupo;
        }

        public override void Click(Point point, ThrottleWindow mf)
        {
            if (action != null && action.ToLower().Equals(":close"))
            {
                Events.RaiseEvent(Event.EventNames.Click, this);
                closing = !closing;
                foreach (AbsComponente c in grupo.getComponentes())
                {
                    if (c is IconoFichero) ((IconoFichero)c).changeAction(closing);
                }
                Parent.Paint(Parent.Window.GetGraphics(), true, true);
                return;
            }
            base.Click(point, mf);
        }
    }
}
