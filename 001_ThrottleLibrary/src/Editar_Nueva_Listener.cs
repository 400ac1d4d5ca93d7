namespace ThrottleLibrary {
	/// <summary>
	/// Single callback with no arguments, so implementers reload their categories from their own
	/// data.
	/// </summary>
	public interface Editar_Nueva_Listener {
		void LoadCategories();
	}
}
