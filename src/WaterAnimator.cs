/*
 * Moves one spawned copy of particlePrefab per starterNodes entry along the ordered nodes. Each
 * copy steers toward its current node, advances when close, and wraps back to node 0 after the
 * last. Restart builds the copies and aims each node at the next, so node rotations set the
 * direction particles turn toward. Update drives the motion and also rebuilds when restart is
 * ticked.
 */
using UnityEngine;
/// <summary>
/// Creates a river from a list of nodes with particles going down it.
/// </summary>
public class WaterAnimator : MonoBehaviour
{
    public Transform[] nodes;
    public bool restart;
    public GameObject particlePrefab;
    private GameObject[] instancedParticles;
    private int[] currentNodes;
    public float speed;
    public int[] starterNodes;
    public float turnSpeed = 3f;
    private void Start()
    {
        Restart();
    }

    private void Restart()
    {
        if (instancedParticles != null) {
            DestroyInstancedParticles();
        }
        instancedParticles = new GameObject[starterNodes.Length];
        for (int i = 0; i < instancedParticles.Length; i++)
        {
            // Copies are activated explicitly because the template is deactivated at the end of
            // Restart; copies made by any later Restart would otherwise start inactive.
            instancedParticles[i] = Instantiate(particlePrefab);
            instancedParticles[i].SetActive(true);
        }
        currentNodes = new int[starterNodes.Length];
        for (int i = 0; i < currentNodes.Length; i++)
        {
            currentNodes[i] = starterNodes[i];
            // Each copy starts on its starter node, so every starterNodes value must be a valid
            // index into nodes.
            instancedParticles[i].transform.position = nodes[currentNodes[i]].position;
        }
        // Each node but the last faces the next one; the last keeps the rotation it had.
        for (int i = 0; i < nodes.Length - 1; i++) {
            nodes[i].transform.LookAt(nodes[i + 1].transform);        
        }
        particlePrefab.SetActive(false);
    }

    private void DestroyInstancedParticles()
    {
        for (int i = 0; i < instancedParticles.Length; i++)
        {
            Destroy(instancedParticles[i]);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (restart) {
            Restart();
            // restart is a one-shot trigger that rebuilds and clears itself on the same frame.
            restart = false;
        }

        if (instancedParticles == null) {
            return;
        }

        for (int i = 0; i < instancedParticles.Length; i++)
        {
            MoveInstanceTowardsNode(i);
        }
    }

    private void MoveInstanceTowardsNode(int index)
    {
        Transform instance = instancedParticles[index].transform;
        Vector3 targetPos = nodes[currentNodes[index]].position;

        Quaternion targetRot = nodes[currentNodes[index]].rotation;
        // Lerp with deltaTime × turnSpeed eases the rotation, covering a fraction of the remaining
        // angle each frame, while position moves at a steady speed units per second.
        instance.rotation = Quaternion.Lerp(instance.rotation, targetRot, Time.deltaTime * turnSpeed);
        instance.position = Vector3.MoveTowards(instance.position, targetPos, Time.deltaTime * speed);

        // Within 0.3 units the particle moves on to the next node without reaching this one
        // exactly.
        if (Vector3.Distance(instance.position, targetPos) < 0.3)
        {
            NextNode(index);
        }
    }

    private void NextNode(int index)
    {
        currentNodes[index]++;
        // Past the last index the particle wraps to node 0 and is teleported there; with 4 nodes,
        // index 3 becomes 4, which is over 3, so it resets to 0.
        if (currentNodes[index] > nodes.Length - 1) {
            currentNodes[index] = 0;
            instancedParticles[index].transform.position = nodes[currentNodes[index]].position;
        }
    }
}
