/*
 * Fills an ability icon's four UI images from the shared SpriteManager for one ability type: the
 * icon, its background and both frame halves, which get the same outline sprite. Each call
 * overwrites all four sprites, so calling it again switches the icon to another type.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Abilities
{
    public class AbilityIcon : MonoBehaviour
    {
        [SerializeField] private Image _frameLeft;
        [SerializeField] private Image _frameRight;
        [SerializeField] private Image _frameBackground;
        [SerializeField] private Image _abilityIcon;

        public void SetAbilityIcon (AbilityType abilityType)
        {
            SpriteManager spriteManager = SpriteManager.instance;
            _abilityIcon.sprite = spriteManager.GetAbilityImage (abilityType);
            _frameLeft.sprite = spriteManager.GetAbilityImageOutlineImage (abilityType);
            _frameRight.sprite = spriteManager.GetAbilityImageOutlineImage (abilityType);
            _frameBackground.sprite = spriteManager.GetAbilityTypeBackgroundImage (abilityType);
        }
    }
}
