/*
 * Makes the roll variant of the ball ability: it clears IsCrawlBall before the shared ball enter
 * trigger, so the animator sees the non-crawl variant.
 */
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class RollBallAbilityModel : BaseCrawlerBallAbilityModel
    {
        public override void PlayBallEnter()
        {
            OwnerMonsterAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsCrawlBall, false);

            base.PlayBallEnter();
        }
    }
}
