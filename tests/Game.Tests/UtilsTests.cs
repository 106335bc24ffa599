/*
 * Checks easing results from TweenEases, and ResourceManager lookups of prefabs registered under a
 * folder path. For easeInOutQuad from 10 to 20 at t 0.25, the first half follows 2t², 2 × 0.0625 =
 * 0.125, which gives 11.25. For easeInCubic from 0 to 10 at t 0.5, 0.125 × 10 gives 1.25.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void EaseCurvesMeetTheirEndsAndShapeTheMiddle()
        {
            var inOutQuad = TweenEases.GetEasingFunction(TweenEases.EaseType.easeInOutQuad);
            Assert.Equal(10f, inOutQuad(10f, 20f, 0f), 4);
            Assert.Equal(15f, inOutQuad(10f, 20f, 0.5f), 4);
            Assert.Equal(20f, inOutQuad(10f, 20f, 1f), 4);
            Assert.Equal(11.25f, inOutQuad(10f, 20f, 0.25f), 4);

            var inCubic = TweenEases.GetEasingFunction(TweenEases.EaseType.easeInCubic);
            Assert.Equal(1.25f, inCubic(0f, 10f, 0.5f), 4);
            Assert.Equal(10f, TweenEases.GetEasingFunction(TweenEases.EaseType.easeOutExpo)(0f, 10f, 1f), 4);
        }

        [Fact]
        public void ResourceManagerFindsPrefabsByTypeAndMissesTheRest()
        {
            var cell = new GameObject("Building cell").AddComponent<Cell>();
            // The path is the manager's folder followed by the enum name, which is how
            // GetPrefab(CellType.Building) finds the cell.
            Resources.Register("TestCells/Building", cell.gameObject);
            var manager = new ResourceManager<CellType, Cell>("TestCells");

            Assert.Same(cell, manager.GetPrefab(CellType.Building));
            Assert.Null(manager.GetPrefab(CellType.Defense));
            // With no prefab for Defense, both GetPrefab and Instantiate return null instead of
            // throwing.
            Assert.Null(manager.Instantiate(CellType.Defense));
        }
    }
}
