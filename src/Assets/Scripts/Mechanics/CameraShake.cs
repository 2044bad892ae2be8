using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;
    [SerializeField]
    float tension;
    [SerializeField]
    float damping = 0.8f;
    Vector3 velocity = Vector3.zero;

    void Awake() {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Spring pull toward the local origin, proportional to displacement times tension.
        velocity -= transform.localPosition*tension*Time.deltaTime;
        
        // Pow over deltaTime makes the decay frame-rate independent. With 0.8, velocity loses 20%
        // per second.
        velocity *= Mathf.Pow(damping, Time.deltaTime);

        transform.localPosition += velocity*Time.deltaTime;
    }

    /// <summary>
    /// An instant velocity kick, not scaled by time or mass.
    /// </summary>
    public void AddForce(Vector3 force) {
        velocity += force;
    }
}
