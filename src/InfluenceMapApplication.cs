/*
 * Pairs an influence mask with its application type and a multiplier that the mask copy and
 * combine code scales the mask's values by.
 */
using Assets.Scripts.AI.Influence_Maps;

public class InfluenceMapApplication {
    public readonly AstarInfluenceMask Mask;
    public readonly MaskApplicationType ApplicationType;
    public readonly float Multiplier;

    public InfluenceMapApplication(AstarInfluenceMask mask, MaskApplicationType applicationType, float multiplier) {
        Mask = mask;
        ApplicationType = applicationType;
        Multiplier = multiplier;
    }
}
