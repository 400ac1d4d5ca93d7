/*
 * Event argument that carries the object which raised the event.
 */
namespace ThrottleLibrary.Componentes.Events
{
    public class ThrottleEventArgs
    {
        public object sender;

        public ThrottleEventArgs(object sender)
        {
            this.sender = sender;
        }
    }
}
