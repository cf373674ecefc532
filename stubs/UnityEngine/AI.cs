// Stand-in for the game engine's API (not the engine): navigation without a mesh. An agent walks straight to its
// destination; every point counts as on the mesh.
using System;
using System.Linq;

namespace UnityEngine.AI
{
	public class NavMeshPath
	{
		internal Vector3[] cornersField = new Vector3[0];
		public Vector3[] corners { get { return cornersField; } }
	}

	public class NavMeshObstacle : Behaviour { }

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f, angularSpeed = 120f, stoppingDistance;
		public bool updatePosition = true, updateRotation = true, updateUpAxis = true, isStopped;
		Vector3 target, simulated;
		bool hasTarget, placed;

		// With updatePosition the agent stands where its transform is; without, at its own simulated position.
		Vector3 Position
		{
			get
			{
				if (updatePosition || !placed) { simulated = transform.position; placed = true; }
				return simulated;
			}
		}
		public Vector3 nextPosition
		{
			get { return Position; }
			set { simulated = value; placed = true; if (updatePosition) transform.position = value; }
		}
		public Vector3 destination { get { return hasTarget ? target : Position; } set { SetDestination(value); } }
		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
			this.target = target;
			hasTarget = true;
			return true;
		}
		public bool hasPath { get { return hasTarget; } }
		public bool pathPending { get { return false; } }
		public bool isOnNavMesh { get { return isActiveAndEnabled; } }
		public float remainingDistance { get { return hasTarget ? Vector3.Distance(Position, target) : 0f; } }
		public Vector3 steeringTarget { get { return hasTarget ? target : Position; } }
		public NavMeshPath path
		{
			get { return new NavMeshPath { cornersField = hasTarget ? new[] { Position, target } : new Vector3[0] }; }
		}
		public void ResetPath() { hasTarget = false; }

		// Each frame: a step of speed * dt toward the destination, turning at angularSpeed; the path ends on arrival.
		internal static void StepAll(float dt)
		{
			foreach (NavMeshAgent a in Engine.Live<NavMeshAgent>().ToArray()) if (a.enabled && !a.destroyed) a.Step(dt);
		}
		void Step(float dt)
		{
			if (!hasTarget || dt <= 0f) return;
			Vector3 p = Position, to = target - p;
			float d = to.magnitude;
			if (d < 1e-4f) { hasTarget = false; return; }
			if (isStopped || d <= stoppingDistance) return;
			Vector3 move = to / d * Math.Min(speed * dt, d);
			nextPosition = p + move;
			if (d <= speed * dt) hasTarget = false;
			Vector3 flat = new Vector3(to.x, 0f, to.z);
			if (updateRotation && flat.sqrMagnitude > 1e-8f)
			{
				Quaternion from = transform.rotation, look = Quaternion.LookRotation(flat);
				float angle = 2f * Mathf.Rad2Deg * (float)Math.Acos(Math.Min(1f, Math.Abs(Quaternion.Dot(from, look))));
				transform.rotation = angle <= angularSpeed * dt ? look : Quaternion.Slerp(from, look, angularSpeed * dt / angle);
			}
		}
	}
}
