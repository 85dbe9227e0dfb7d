using UnityEngine;

/// <summary>
/// Scatters clouds around itself when it starts. They are its children, so moving the generator
/// (the boat cutscene keeps it on the boat) carries the clouds along.
/// </summary>
public class CloudGenerator : MonoBehaviour
{
    public GameObject[] cloudPrefabs;
    public int count = 20;
    public float radius = 60f;
    public float minHeight = 10f;
    public float maxHeight = 25f;
    public Vector2 scaleRange = new Vector2(0.75f, 1.5f);

    void Start()
    {
        if (cloudPrefabs == null || cloudPrefabs.Length == 0)
            return;

        for (int i = 0; i < count; i++)
        {
            GameObject prefab = cloudPrefabs[Random.Range(0, cloudPrefabs.Length)];
            if (prefab == null)
                continue;
            Vector2 flat = Random.insideUnitCircle * radius;
            Vector3 local = new Vector3(flat.x, Random.Range(minHeight, maxHeight), flat.y);
            GameObject cloud = Instantiate(prefab, transform);
            cloud.transform.localPosition = local;
            cloud.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            cloud.transform.localScale = Vector3.one * Random.Range(scaleRange.x, scaleRange.y);
        }
    }
}
