using UnityEngine;

/// <summary>
/// One joint of an ooblet model driven by the matching joint of the shared animation rig: each
/// frame it takes on the reference joint's local pose. In the UI the root keeps the position the
/// UI gives it and takes only the rotation.
/// </summary>
public class RetargetedJoint_New : MonoBehaviour
{
    public new RetargetTag tag;
    public Transform referenceJoint;

    bool isUI;

    void LateUpdate()
    {
        ManualUpdate();
    }

    /// <summary>
    /// Applies the reference joint's pose now, for callers that pose the reference in code.
    /// </summary>
    public void ManualUpdate()
    {
        if (referenceJoint == null)
            return;

        if (!isUI)
            transform.localPosition = referenceJoint.localPosition;
        transform.localRotation = referenceJoint.localRotation;
    }

    public void SetIsUI()
    {
        isUI = true;
    }
}
