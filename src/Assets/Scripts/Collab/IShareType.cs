// How a shared command is delivered.
public enum IShareType
{
    Broadcast
}
