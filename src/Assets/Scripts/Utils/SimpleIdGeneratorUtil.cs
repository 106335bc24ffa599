/*
 * Both methods advance the same static counter starting from zero, so the first id is 1; only
 * GenerateIdThreadSafe increments atomically.
 */
using System.Threading;

namespace Assets.Scripts.Utils
{
    public static class SimpleIdGeneratorUtil
    {
        private static int _currentId = 0;

        public static int GenerateId()
        {
            _currentId++;
            return _currentId;
        }

        public static int GenerateIdThreadSafe()
        {
            return Interlocked.Increment(ref _currentId);
        }
    }
}
