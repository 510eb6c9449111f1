using MIConvexHull;

// A point given to the convex hull (MIConvexHull) of an AOE cluster.
public class HullVertex : IVertex
{
    /// <summary>
    /// Coordinates of the point, one entry per dimension of the hull.
    /// </summary>
    public double[] Position { get; set; }
}
