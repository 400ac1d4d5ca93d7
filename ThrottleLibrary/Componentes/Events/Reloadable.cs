/*
 * Declares a single Reload operation for implementers to refresh themselves.
 */
namespace ThrottleLibrary.Componentes.Events
{
	public interface Reloadable
	{
		void Reload();
	}
}
