using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
    public Transform target;
    public Transform _transform;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void Awake() {
        _transform = transform;
    }

    // Update is called once per frame
    void Update()
    {
        // No target means the rotation is left as is.
        if (target) {
            _transform.LookAt(target);
        }
    }
}
