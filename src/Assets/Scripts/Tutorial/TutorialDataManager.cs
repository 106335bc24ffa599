/*
 * Holds shared tutorial state: the training monster's name, two ability metadata slots and the
 * index of the chest the tutorial targets.
 */
using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Tutorial
{
    public class TutorialDataManager
    {
        public readonly string TrainingMonsterName = "Training Monster";
        
        public DynamicAbilityMetadata UpgradeableAbilityMetadata { get; set; }
       
        public TutorialDataManager()
        {
            // Sets the chest index to the first chest.
            TargetTutorialChestIndex = 0;
        }
        
        #region Chest Opening 

        public int TargetTutorialChestIndex { get; set; }

        #endregion

        public DynamicAbilityMetadata AvailableEpicAbilityMetadata { get; set; }
      
    }
}
