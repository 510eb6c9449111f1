// Listener registered with DynamicServerSource.RegisterMonitor: told about
// every incoming data change, with the properties bound to the changed code.

public interface IDSSSubscriber
{
	void DataChange (SharedProperty[] Properties, string Value);

	void DataChange (SharedProperty[] Properties, float Value);
}
