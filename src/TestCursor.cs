/*
 * Moves a debug sphere around the player from free-camera stick input and throws physics spheres
 * when P is pressed. The cursor offset is built on the camera's horizontal plane and capped at 3
 * units from the player. The component survives scene loads.
 */
using UnityEngine;


public class TestCursor : MonoBehaviour
{
    public float mass = 15.0f;
    public float dra = 2.0f;
    public float angularDrag = 2.0f;

    private Vector3 offset = new Vector3();
    private Transform crsr;

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        if (Player.HasInstance == false)
        {
            return;
        }

        Transform player = Player.instance.transform;
        // The cursor is placed using last frame's offset, and this frame's input is added
        // afterwards.
        Crsr().position = player.position + offset;

        InputController.GetInputObjects(out InputController inputController, out Rewired.Player rewiredPlayer);
        float pitch = inputController.FreeCamPitch(rewiredPlayer);
        float orientation = inputController.FreeCamOrientation(rewiredPlayer);        

        Vector3 frwd = Camera.main.transform.forward;
        frwd *= pitch;

        // Pitch moves along the camera's forward axis and orientation along its right axis.
        // Zeroing y keeps the motion flat, so when the camera looks steeply down, forward moves
        // get shorter.
        Vector3 cameraPlane = (Camera.main.transform.right * orientation) + frwd;
        cameraPlane.y = 0;
        // Scaling by deltaTime makes cursorSpeed a rate in units per second.
        cameraPlane *= NumberLibrary.Get().cursorSpeed * Time.deltaTime;
        offset += cameraPlane;
        offset = HelperMonkey.ClampMagnitude(offset, 3f);

        ThrowStuff_Update();
    }

    Transform Crsr()
    {
        if (crsr == null)
        {
            // The sphere is created on first use and again if it has been destroyed.
            var crsrRef = HelperMonkey.DrawSphere(Vector3.zero, Color.green, 0.5f, -1f);
            crsr = crsrRef.transform;
        }
        return crsr;
    }

    void ThrowStuff_Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            Throw();
        }
    }

    void Throw()
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.transform.localScale *= 0.5f;

        // The ball spawns 0.3 units ahead of the player and 2 units up.
        go.transform.position = Player.instance.transform.position + (Player.instance.transform.forward * 0.3f) + (Vector3.up * 2f);

        Rigidbody rb = CreateRigidbody(go);
        // Adding the upward offset before normalising tilts the throw upward. Normalising keeps
        // the impulse size equal to testForce.
        Vector3 force = Player.instance.transform.forward + NumberLibrary.Get().upwardOffset;
        force.Normalize();
        rb.AddForce(force * NumberLibrary.Get().testForce, ForceMode.Impulse);
    }

    Rigidbody CreateRigidbody(GameObject onObj)
    {
        var i = onObj.AddComponent<Rigidbody>();
        i.mass = mass;
        i.drag = dra;
        i.angularDrag = angularDrag;
        i.useGravity = true;        
        return i;
    }
}
