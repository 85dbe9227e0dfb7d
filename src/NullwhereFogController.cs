/*
 * Keeps a global fog effect's height at the player's y plus offset, setting it in Awake and then
 * every frame unless xboxBuild is set. It uses 0 as the base when no player exists.
 */
using UnityEngine;

public class NullwhereFogController : MonoBehaviour
{
    public UnityStandardAssets.ImageEffects.GlobalFog fog;
    public float offset;

    bool xboxBuild;

    private void Awake()
    {
        fog.height = CamPos() + offset;
    }

    void Update()
    {
        if (xboxBuild) {
            return;
        }
        fog.height = CamPos() + offset;
    }

    float CamPos() {
        if (Player.HasInstance) {
            return Player.instance.transform.position.y;
        }
        return 0;
    }
}
