// Stand-in for Unity's UnityEngine.AI.NavMeshAgent (walks in a straight line to its destination at its speed each frame), written from how src/ calls it.
namespace UnityEngine.AI
{
	// A MonoBehaviour here (a native Behaviour in Unity) so that the player loop runs its Update.
	public sealed class NavMeshAgent : MonoBehaviour
	{
		private Vector3 m_Destination;
		private bool m_HasPath;
		private Vector3 m_Velocity;

		public float speed { get; set; } = 3.5f;

		public float angularSpeed { get; set; } = 120f;

		public float acceleration { get; set; } = 8f;

		public float stoppingDistance { get; set; }

		public bool autoBraking { get; set; } = true;

		public float baseOffset { get; set; }

		public float radius { get; set; } = 0.5f;

		public int avoidancePriority { get; set; } = 50;

		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

		public bool updatePosition { get; set; } = true;

		public bool isStopped { get; set; }

		// Paths are found at once.
		public bool pathPending
		{
			get { return false; }
		}

		public bool hasPath
		{
			get { return m_HasPath; }
		}

		// An enabled agent in an active object is always on the (endless) navmesh.
		public bool isOnNavMesh
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector3 destination
		{
			get { return m_Destination; }
			set { SetDestination(value); }
		}

		public float remainingDistance
		{
			get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; }
		}

		public NavMeshPathStatus pathStatus
		{
			get { return NavMeshPathStatus.PathComplete; }
		}

		public NavMeshPath path
		{
			get
			{
				NavMeshPath p = new NavMeshPath();
				if (m_HasPath)
				{
					p.SetStraight(transform.position, m_Destination);
				}
				return p;
			}
		}

		public Vector3 pathEndPosition
		{
			get { return m_HasPath ? m_Destination : transform.position; }
		}

		public Vector3 steeringTarget
		{
			get { return m_HasPath ? m_Destination : transform.position; }
		}

		public Vector3 nextPosition
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		// A new path resumes a stopped agent (the game stops its player on arrival and never
		// resumes it by hand before pathing to the next target).
		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_HasPath = true;
			isStopped = false;
			return true;
		}

		public bool SetPath(NavMeshPath path)
		{
			Vector3[] corners = path.corners;
			if (path.status == NavMeshPathStatus.PathInvalid || corners.Length == 0)
			{
				ResetPath();
				return false;
			}
			return SetDestination(corners[corners.Length - 1]);
		}

		public void ResetPath()
		{
			m_HasPath = false;
			m_Destination = transform.position;
		}

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			m_HasPath = false;
			m_Destination = newPosition;
			m_Velocity = Vector3.zero;
			return true;
		}

		// One frame of movement: straight toward the destination, or, without a path or when
		// stopped, along a velocity set from outside that then brakes at the agent's acceleration.
		private void Update()
		{
			float dt = Time.deltaTime;
			Vector3 position = transform.position;
			if (m_HasPath && !isStopped)
			{
				Vector3 toTarget = m_Destination - position;
				float distance = toTarget.magnitude;
				float step = speed * dt;
				if (step >= distance)
				{
					// Arrived: the path is used up.
					position = m_Destination;
					m_Velocity = Vector3.zero;
					m_HasPath = false;
				}
				else
				{
					Vector3 direction = toTarget / distance;
					position += direction * step;
					m_Velocity = direction * speed;
				}
			}
			else if (m_Velocity != Vector3.zero)
			{
				position += m_Velocity * dt;
				m_Velocity = Vector3.MoveTowards(m_Velocity, Vector3.zero, acceleration * dt);
			}
			else
			{
				return;
			}
			// The agent turns to face where it goes.
			Vector3 flat = new Vector3(m_Velocity.x, 0f, m_Velocity.z);
			if (flat.sqrMagnitude > 0.0001f)
			{
				transform.rotation = Quaternion.LookRotation(flat);
			}
			if (updatePosition)
			{
				transform.position = position;
			}
		}
	}

	public sealed class NavMeshObstacle : Behaviour
	{
		public bool carving { get; set; }

		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;
	}

	public sealed class OffMeshLink : Behaviour
	{
		public Transform startTransform { get; set; }

		public Transform endTransform { get; set; }
	}
}
