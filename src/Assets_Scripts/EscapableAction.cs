//Something on the Escapable stack: told to cancel itself when escape is pressed.
public interface EscapableAction {
	/// <summary>
	/// The implementer cancels its own pending action here when escape reaches it.
	/// </summary>
	void Escaped();
}
