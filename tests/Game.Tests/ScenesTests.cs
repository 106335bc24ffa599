/*
 * Loads SRDebugger as persistent and Meta as non-persistent, then single-loads scene 93. The
 * persistent scene's object survives that load, while the other scene's object is destroyed.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ScenesTests : FreshProcess
    {
        [Fact]
        public void ThePersistentDebugSceneOutlivesTheNextSingleLoadAndTheOtherDoesNot()
        {
            GameObject debugPanel = null;
            GameObject lobbyObject = null;
            // Each loader records the object its scene creates so that the object's survival can
            // be checked afterwards.
            SceneManager.RegisterSceneLoader((int)SceneIndexEnum.SRDebugger, "SRDebugger", () => debugPanel = new GameObject("SRDebugger"));
            SceneManager.RegisterSceneLoader((int)SceneIndexEnum.MetaScene, "Meta", () => lobbyObject = new GameObject("Lobby"));
            SceneManager.RegisterSceneLoader(93, "Next", () => { });

            Assert.True(SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: true));
            Assert.True(SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.MetaScene, isPersistent: false));
            PlayerLoop.RunFrame(0.1f);
            PlayerLoop.RunFrame(0.1f);
            // Loading a scene that is already loaded is refused, even with a different
            // isPersistent value.
            Assert.False(SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: false));

            SceneManager.LoadScene(93);
            PlayerLoop.RunFrame(0.1f);
            PlayerLoop.RunFrame(0.1f);
            // Unity's == reports a destroyed object as null, so the comparison shows which object
            // survived.
            Assert.True(debugPanel != null);
            Assert.True(lobbyObject == null);
        }
    }
}
