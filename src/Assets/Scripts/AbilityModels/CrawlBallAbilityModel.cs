/*
 * Makes the crawl variant of the ball ability: it sets the animator's IsCrawlBall flag to true
 * before firing the shared ball enter trigger, so the flag is already set when the trigger fires.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    /// <summary>
    /// Responsible for the visuals and events of CrawlBall ability
    /// </summary>
    public class CrawlBallAbilityModel : BaseCrawlerBallAbilityModel
    {
        public override void PlayBallEnter()
        {
            OwnerMonsterAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsCrawlBall, true);

            base.PlayBallEnter();
        }
    }
}
