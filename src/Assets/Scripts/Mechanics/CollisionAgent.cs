/*
 * A per-unit helper, not a component, that holds knockback velocity and pushes its owner out of
 * other agents and walls. Each step, DetectAgentCollisions calls GetColliderOverlap to fill two
 * stacks, then drains them into a summed push in spacingDir. CollisionSpacing then applies that
 * push horizontally and calls the owner's move callback. MoveUsingVelocity separately moves the
 * owner by velocity and slows it at a constant rate, and ExpectedTravel predicts that same motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollisionAgent {
	public delegate void OnMoveDelegate();
	public delegate float GetSpeedDelegate();
	private SphereCollider sphereCollider;
	public Transform transform {get; private set;}

	OnMoveDelegate OnMove;
	public GetSpeedDelegate GetExpectedSpeed {get; private set;}
	/// <summary>
	/// Shared buffer for overlap queries; any hits beyond 15 colliders are dropped.
	/// </summary>
	protected Collider[] col = new Collider[15];
	private float mass = 1;
	/// <summary>
	/// Speed lost per second, in units per second squared.
	/// </summary>
	public const float deceleration = 40;

	private Stack<CollisionAgent> currentOverlap = new Stack<CollisionAgent>();
	private Stack<BoxCollider> wallOverlap = new Stack<BoxCollider>();

	private Vector3 spacingDir = Vector3.zero;

	private Vector3 velocity = Vector3.zero;

	public bool detectCollisions = true;

	public bool disabled = false;

    public CollisionAgent(SphereCollider sphereCollider, Transform parent, float mass, GetSpeedDelegate speedDelegate, OnMoveDelegate OnMove)
    {
        this.sphereCollider = sphereCollider;
        this.mass = mass;
        transform = parent;
        GetExpectedSpeed = speedDelegate;
        this.OnMove = OnMove;
    }
	public float GetColliderRadius() {
		// Only the x scale is used to scale the radius.
		return sphereCollider.radius*transform.localScale.x;
	}
	//Retrieves all colliders inside the boid's collider and puts all the ones that are CollisionAgents (that isn't equal to this) 
	//onto the currentOverlap stack.
    public void GetColliderOverlap() {
		// With detection off nothing is pushed, so the following detection pass leaves spacingDir
		// at zero.
		if (!detectCollisions) {
			return;
		}
		// The query sphere is centred half a unit above the owner's position.
		int count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up*0.5f, GetColliderRadius(), col);
		for (int i = 0; i < count; i++) {
			CollisionAgent agent = col[i]?.GetComponent<IHaveCollisionAgent>()?.GetCollisionAgent();
			if (agent != null && agent != this) {
				currentOverlap.Push(agent);
			}
		}
		// Walls are searched with half the x scale as radius, on the wall layer only, and only box
		// colliders are kept.
		count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up*0.5f, transform.localScale.x/2, col, LayerLibrary.wallLayer);
		for (int i = 0; i < count; i++) {
			if (col[i] != null && col[i] is BoxCollider) {
				wallOverlap.Push(col[i] as BoxCollider);
			}
		}
	}

	/// <summary>
	/// Corners of an axis-aligned square with half-size radius, at the height of pos.
	/// </summary>
	Vector3[] GetBoxCorners(Vector3 pos, float radius) {
		return new Vector3[4] {
			pos + new Vector3(radius, 0, radius),
			pos + new Vector3(radius, 0, -radius),
			pos + new Vector3(-radius, 0, radius),
			pos + new Vector3(-radius, 0, -radius)
		};
	}

	Vector3 GetClosestBoxCorner(Vector3 pos, float radius) {
		Vector3[] corners = GetBoxCorners(pos, radius);
		Vector3 closest = Vector3.zero;
		bool set = false;
		for (int i = 0; i < corners.Length; i++) {
			// On a tie the earlier corner is kept.
			if (!set || Vector3.Distance(corners[i], transform.position) < Vector3.Distance(closest, transform.position)) {
				set = true;
				closest = corners[i];
			}
		}
		return closest;
	}

	public void MoveUsingVelocity() {
		transform.position += velocity * Time.deltaTime;
		// Speed drops by deceleration times the frame time and stops at 0. For example, speed 10
		// with a frame time of 0.1 becomes 6.
		velocity = velocity.normalized * Mathf.Max(0, velocity.magnitude - deceleration * Time.deltaTime);
	}

	public void AddVelocity(Vector3 newVelocity) {
		// A heavier agent changes speed less; a mass of 2 halves the added velocity.
		velocity += newVelocity / mass;
	}
	//Detects the amount one is overlapping with other boids and walls, and changes the spacingDir accordingly.
	public void DetectAgentCollisions() {
		GetColliderOverlap();
		//Reset the spacingDir.
		spacingDir = Vector3.zero;
		float spacingLimit = 0;
		while (currentOverlap.Count > 0) {
			//Pops top agent.
			CollisionAgent boidAgent = currentOverlap.Pop();
			// Half the overlap depth, since each of the pair moves half. For example, radii 0.5
			// and 0.5 at distance 0.6 give 0.2.
			float basePushFactor = (GetColliderRadius() + boidAgent.GetColliderRadius() - Vector3.Distance(transform.position, boidAgent.transform.position))/2;
			// Equal masses give 1. A mass of 1 against 3 gives 2, so the lighter agent is pushed
			// further.
			float weightedPushFactor = (mass + boidAgent.mass)/mass/2;
			// If both positions coincide, the direction normalizes to zero and no push is added.
			Vector3 nextPush = ((transform.position - boidAgent.transform.position).normalized)*basePushFactor*weightedPushFactor;
			//Changes the direction of follow based on the direction away from the other agent and amount of overlap.
			spacingLimit = Mathf.Max(nextPush.magnitude, spacingLimit);
			spacingDir += nextPush;
		}
		while (wallOverlap.Count > 0) {
			//Pops top wall.
			BoxCollider wall = wallOverlap.Pop();
			// Only size.x is read, so the wall is treated as a square of that size.
			float halfSize = wall.size.x / 2;
			Vector3 offset = transform.position - wall.transform.position;
			Vector3 offsetDir = offset.normalized;
			// Both axes lie beyond the half-size, so the agent is beside a corner and is pushed
			// away from the nearest corner by its radius minus its distance to that corner.
			if (Mathf.Abs(offset.x) > halfSize && Mathf.Abs(offset.z) > halfSize) {
				//We're past one of the diagonals.
				Vector3 closestCorner = GetClosestBoxCorner(wall.transform.position, halfSize);
				Vector3 nextPush = (transform.position - closestCorner).normalized * (GetColliderRadius() - Vector3.Distance(transform.position, closestCorner));
				//Changes the direction of follow based on the direction away from the corner and amount of overlap.
				spacingLimit = Mathf.Max(nextPush.magnitude, spacingLimit);
				spacingDir += nextPush;
			}
			//Determine which dimension is larger.
			else if (Mathf.Abs(offsetDir.x) > Mathf.Abs(offsetDir.z)) {
				Vector3 dir = new Vector3(Mathf.Sign(offsetDir.x)*halfSize, 0, 0);
				// Pushes out along x until the agent's edge clears the face. For example,
				// half-size 1, radius 0.5 and offset.x 1.2 give a push of 0.3.
				Vector3 nextPush = dir.normalized * (halfSize + GetColliderRadius() - Mathf.Abs(offset.x));
				spacingLimit = Mathf.Max(nextPush.magnitude, spacingLimit);
				spacingDir += nextPush;
			}
			else {
				float zDir = Mathf.Sign(offsetDir.z)*halfSize;
				Vector3 dir = new Vector3(0, 0, zDir);
				Vector3 nextPush = dir.normalized * (halfSize + GetColliderRadius() - Mathf.Abs(offset.z));
				spacingLimit = Mathf.Max(nextPush.magnitude, spacingLimit);
				spacingDir += nextPush;
			}
		}
		// The direction comes from the sum, but the length is capped at the largest single push,
		// so several overlaps on one side don't add up past the deepest one.
		spacingDir = spacingDir.normalized * Mathf.Min(spacingDir.magnitude, spacingLimit);
	}
	public virtual void CollisionSpacing() {
		
		// The y part is dropped, so spacing never changes height.
		transform.position += new Vector3(spacingDir.x, 0, spacingDir.z);
		OnMove();
	}

	public Vector3 ExpectedTravel(float time) {
		// Time is capped at the moment velocity reaches zero. For example, speed 20 over 1 s is
		// capped to 0.5 s, giving 20*0.5 - 40*0.25/2 = 5 units.
		time = Mathf.Min(time, velocity.magnitude/deceleration);
		return velocity.normalized * Mathf.Max(0, velocity.magnitude*time - deceleration*time*time/2);
	}

	public void ClearState() {
		disabled = false;
		detectCollisions = true;
		velocity = Vector3.zero;
	}
}
