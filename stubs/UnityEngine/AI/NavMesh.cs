// Stand-in for Unity's UnityEngine.AI NavMesh queries, NavMeshPath, NavMeshHit and their enums (the whole world is one open, flat-free navmesh: points sample to themselves, paths are straight lines, rays hit nothing), written from how src/ calls them.
namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public enum ObstacleAvoidanceType
	{
		NoObstacleAvoidance = 0,
		LowQualityObstacleAvoidance = 1,
		MedQualityObstacleAvoidance = 2,
		GoodQualityObstacleAvoidance = 3,
		HighQualityObstacleAvoidance = 4
	}

	public struct NavMeshHit
	{
		private Vector3 m_Position;
		private float m_Distance;
		private int m_Hit;

		public Vector3 position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public float distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}

		public bool hit
		{
			get { return m_Hit != 0; }
			set { m_Hit = value ? 1 : 0; }
		}
	}

	public sealed class NavMeshPath
	{
		private Vector3[] m_Corners = new Vector3[0];

		public NavMeshPath()
		{
		}

		public Vector3[] corners
		{
			get { return (Vector3[])m_Corners.Clone(); }
		}

		public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

		internal void SetStraight(Vector3 from, Vector3 to)
		{
			m_Corners = new Vector3[] { from, to };
			status = NavMeshPathStatus.PathComplete;
		}

		internal void Clear()
		{
			m_Corners = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		// Every point lies on the navmesh.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.distance = 0f;
			hit.hit = true;
			return true;
		}

		// Nothing blocks a ray: it reaches the target, and false means "not blocked".
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit();
			hit.position = targetPosition;
			hit.distance = Vector3.Distance(sourcePosition, targetPosition);
			hit.hit = false;
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.SetStraight(sourcePosition, targetPosition);
			return true;
		}

		// The navmesh has no edges.
		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.distance = float.PositiveInfinity;
			hit.hit = false;
			return false;
		}

		// Unity's three built-in areas.
		public static int GetAreaFromName(string areaName)
		{
			switch (areaName)
			{
				case "Walkable":
					return 0;
				case "Not Walkable":
					return 1;
				case "Jump":
					return 2;
				default:
					return -1;
			}
		}
	}
}
