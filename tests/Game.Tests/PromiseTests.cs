/*
 * WaitForScene returns a promise: waiting on registered scene 90 resolves once it loads
 * additively, while waiting on scene 91, which never loads, rejects with TimeoutException after
 * its 1 s timeout.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PromiseTests
    {
        [Fact]
        public void WaitForSceneResolvesWhenTheSceneLoadsAndRejectsAtItsTimeout()
        {
            SceneManager.RegisterSceneLoader(90, "Promised", () => { });
            string loaded = null;
            string neverLoaded = null;
            SceneUtil.WaitForScene(90, 1f).Then(() => loaded = "resolved").Catch(e => loaded = e.GetType().Name);
            SceneUtil.WaitForScene(91, 1f).Then(() => neverLoaded = "resolved").Catch(e => neverLoaded = e.GetType().Name);

            SceneUtil.TryLoadSceneAdditive(90);
            PlayerLoop.RunFrame(0.1f);
            PlayerLoop.RunFrame(0.1f);
            Assert.Equal("resolved", loaded);
            // After 0.2 s the unloaded scene's wait has neither resolved nor timed out.
            Assert.Null(neverLoaded);

            // Ten more 0.1 s frames bring the total to 1.2 s, past the 1 s timeout.
            for (int i = 0; i < 10; i++)
            {
                PlayerLoop.RunFrame(0.1f);
            }
            Assert.Equal("TimeoutException", neverLoaded);
        }
    }
}
