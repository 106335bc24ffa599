// Stand-in for the Unity Test Tools' test result state, written from this project's callers: the
// game's copy of ITestResult names the type and none of its values.
namespace UnityTest
{
    public enum TestResultState
    {
    }
}
