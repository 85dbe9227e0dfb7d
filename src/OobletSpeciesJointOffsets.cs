/// <summary>
/// Holds one animation offset for each retargetable joint of an ooblet species and maps a
/// RetargetTag to the matching field. Because the class is serializable, each field can be set per
/// species in an asset, and Get is the single lookup for code that walks the joints by tag.
/// </summary>
[System.Serializable]
public class OobletSpeciesJointOffsets
{
    public OobletJointAnimOffset body;
    public OobletJointAnimOffset leftLeg;
    public OobletJointAnimOffset rightLeg;
    public OobletJointAnimOffset leftArm;
    public OobletJointAnimOffset rightArm;
    public OobletJointAnimOffset leftArmB;
    public OobletJointAnimOffset rightArmB;
    public OobletJointAnimOffset leftArmC;
    public OobletJointAnimOffset rightArmC;
    public OobletJointAnimOffset leftLowerLeg;
    public OobletJointAnimOffset rightLowerLeg;
    public OobletJointAnimOffset leftFoot;
    public OobletJointAnimOffset rightFoot;
    public OobletJointAnimOffset leftBackLeg;
    public OobletJointAnimOffset rightBackLeg;

    /// <summary>
    /// Each tag returns the field of the same name, and the arm B and C tags map to their own
    /// fields. Any tag value without a case returns null, so callers must handle null.
    /// </summary>
    public OobletJointAnimOffset Get(RetargetTag tag)
    {
        switch (tag)
        {
            case RetargetTag.body:
                return body;
            case RetargetTag.leftLeg:
                return leftLeg;
            case RetargetTag.leftArm:
                return leftArm;
            case RetargetTag.rightLeg:
                return rightLeg;
            case RetargetTag.rightArm:
                return rightArm;
            case RetargetTag.leftLowerLeg:
                return leftLowerLeg;
            case RetargetTag.rightLowerLeg:
                return rightLowerLeg;
            case RetargetTag.leftFoot:
                return leftFoot;
            case RetargetTag.rightFoot:
                return rightFoot;
            case RetargetTag.leftArmB:
                return leftArmB;
            case RetargetTag.leftArmC:
                return leftArmC;
            case RetargetTag.rightArmB:
                return rightArmB;
            case RetargetTag.rightArmC:
                return rightArmC;
            case RetargetTag.leftBackLeg:
                return leftBackLeg;
            case RetargetTag.rightBackLeg:
                return rightBackLeg;
            default:
                return null;
        }
    }
}
