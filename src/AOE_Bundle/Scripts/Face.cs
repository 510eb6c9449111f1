using MIConvexHull;

// A triangle of the convex hull of an AOE cluster.
public class Face : ConvexFace<HullVertex, Face>
{
}
