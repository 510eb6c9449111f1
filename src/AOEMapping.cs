/// <summary>
/// Holds one area of effect together with its array of shared properties.
/// </summary>
class AOEMapping
{
    public AreaOfEffect AOE;
    public SharedProperty[] Props;

    public AOEMapping(AreaOfEffect E, SharedProperty[] Prp)
    {
        AOE = E;
        Props = Prp;
    }
}
