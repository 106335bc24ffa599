/*
 * Names every animator parameter the game uses in one enum and maps each name to its hash from
 * Animator.StringToHash. The map is built once, when the class is first used, so callers look a
 * hash up by enum value instead of hashing a string at each call. Each member's text is used as
 * the parameter name, so a member must be spelled exactly like its parameter in the animator
 * controllers. Renaming a member changes the hash it maps to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The animator parameters the game's animators share, by name, and their hashes.
/// </summary>
public static class AnimatorConsts
{
    /// <summary>
    /// Only the members' names are hashed, never their numeric values, so reordering or inserting
    /// members leaves every hash unchanged.
    /// </summary>
    public enum AnimatorParameterName
    {
        Armor,
        ArmyOccupying,
        ArmyWon,
        Ascend,
        Attack,
        BallEnter,
        BallExit,
        BumpCurrencyIcon,
        BumpWinnerLogo,
        BurrowEnter,
        BurrowExit,
        CardIn,
        CloseNarratorPopup,
        Descend,
        Destroyed,
        Die,
        Fire,
        ForceClosed,
        ForceEmpty,
        HandpointerClick,
        HandpointerClickAndHold,
        HandpointerSwipeLeft,
        HandpointerSwipeRight,
        Hide,
        HideUpgradedScreen,
        HumanInfestation,
        Idle,
        In,
        IsCrawlBall,
        IsShooting,
        MonsterOccupying,
        MonstersWon,
        Movement,
        Opened,
        Out,
        PavementLift,
        PavementToss,
        Pickedup,
        Play,
        PreTeleportIn,
        Rage,
        ResetRoundEndScreen,
        RoundStartArmy,
        RoundStartMonster,
        ShootFlak,
        Show,
        ShowChests,
        ShowLeveledUpPoup,
        ShowNarratorPopup,
        ShowRewards,
        ShowRewardsAfterStars,
        ShowUpgradedScreen,
        Sink,
        SlideInScoreTopLists,
        Smash,
        SmashCrack1,
        SmashCrack2,
        SmashCrack3,
        Spawn,
        Spit,
        StopHandpointerClick,
        SummaryIn,
        SummaryOpened,
        SummaryOut,
        SupressMovement,
        SwipeSideToggle,
        TeleportIn
    }

    /// <summary>
    /// Each parameter's hash, the engine's hash of its name.
    /// </summary>
    public static readonly IDictionary<AnimatorParameterName, int> AnimatorParameterHashes =
        Enum.GetValues(typeof(AnimatorParameterName)).Cast<AnimatorParameterName>()
            .ToDictionary(name => name, name => Animator.StringToHash(name.ToString()));
}
