// Stand-in for UnityEngine.AI (NavMesh, NavMeshPath, NavMeshHit, NavMeshAgent): no baked mesh, so every point is walkable and paths are straight lines.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }

    public struct NavMeshHit
    {
        public Vector3 position, normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public NavMeshPath() { status = NavMeshPathStatus.PathInvalid; }
        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
        public NavMeshPathStatus status { get; internal set; }
        public int GetCornersNonAlloc(Vector3[] results) { int n = System.Math.Min(results.Length, m_Corners.Length); System.Array.Copy(m_Corners, results, n); return n; }
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
        internal float Length { get { float l = 0f; for (int i = 1; i < m_Corners.Length; i++) l += Vector3.Distance(m_Corners[i - 1], m_Corners[i]); return l; } }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static float avoidancePredictionTime = 2f;
        public static int pathfindingIterationsPerFrame = 100;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new Vector3[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.up, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1, hit = false };
            return false;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, mask = 1, hit = true };
            return true;
        }

        /// <summary>
        /// Only these three built-in names are known; Unity also resolves areas defined in the
        /// project's navigation settings, which give -1 here.
        /// </summary>
        public static int GetAreaFromName(string areaName) { return areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1; }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance, radius = 0.5f, height = 2f, baseOffset;
        public bool autoBraking = true, autoRepath = true, updatePosition = true, updateRotation = true, autoTraverseOffMeshLink = true;
        public int areaMask = NavMesh.AllAreas, avoidancePriority = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        NavMeshPath m_Path = new NavMeshPath();
        Vector3 m_Velocity;
        bool m_HasPath;
        public bool isStopped;

        public Vector3 destination
        {
            get { return m_HasPath ? m_Path.m_Corners[m_Path.m_Corners.Length - 1] : transform.position; }
            set { SetDestination(value); }
        }
        public bool SetDestination(Vector3 target)
        {
            NavMesh.CalculatePath(transform.position, target, areaMask, m_Path);
            m_HasPath = true;
            return true;
        }
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) return false;
            m_Path.m_Corners = (Vector3[])path.m_Corners.Clone(); m_Path.status = path.status; m_HasPath = true;
            return true;
        }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path); }
        public NavMeshPath path { get { NavMeshPath p = new NavMeshPath(); p.m_Corners = Remaining(); p.status = m_HasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid; return p; } set { SetPath(value); } }
        public bool hasPath { get { return m_HasPath; } }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return m_Path.status; } }
        /// <summary>
        /// True whenever the agent is active and enabled, since there is no mesh to stand on;
        /// pathPending above is likewise always false, because paths are set at once.
        /// </summary>
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return false; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 desiredVelocity { get { return m_HasPath && !isStopped ? (destination - transform.position).normalized * speed : Vector3.zero; } }
        public Vector3 steeringTarget { get { return m_HasPath ? destination : transform.position; } }
        public Vector3 nextPosition { get { return transform.position; } set { transform.position = value; } }
        public float remainingDistance { get { return m_HasPath ? Vector3.Distance(transform.position, destination) : 0f; } }

        Vector3[] Remaining() { return m_HasPath ? new Vector3[] { transform.position, destination } : new Vector3[0]; }

        public void Stop() { isStopped = true; m_Velocity = Vector3.zero; }
        public void Resume() { isStopped = false; }
        public void ResetPath() { m_HasPath = false; m_Path.ClearCorners(); m_Velocity = Vector3.zero; }
        /// <summary>
        /// Always succeeds here; Unity's Warp returns false when the new position is not on a
        /// NavMesh.
        /// </summary>
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }
        public void Move(Vector3 offset) { transform.position += offset; }

        // Moves toward the destination at speed each frame (run by the player loop as a Behaviour's Update).
        void Update()
        {
            // Unlike Unity's agent, this one moves at full speed from the first frame, with no
            // acceleration, braking, obstacle avoidance or off-mesh links.
            if (!m_HasPath || isStopped) { m_Velocity = Vector3.zero; return; }
            Vector3 pos = transform.position, to = destination - pos;
            float dist = to.magnitude, step = speed * Time.deltaTime;
            if (dist <= Mathf.Max(stoppingDistance, 1e-4f)) { m_Velocity = Vector3.zero; return; }
            float move = Mathf.Min(step, dist - stoppingDistance);
            Vector3 dir = to / dist;
            m_Velocity = Time.deltaTime > 0f ? dir * move / Time.deltaTime : Vector3.zero;
            if (updatePosition) transform.position = pos + dir * move;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
        }
    }
}
