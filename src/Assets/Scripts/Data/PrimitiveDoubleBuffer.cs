namespace Assets.Scripts.Data
{
    /// <summary>
    /// Two arrays of values: reads see the read side while writes go to the write side, until the two are swapped.
    /// </summary>
    public class PrimitiveDoubleBuffer<T> where T : struct
    {
        private T[] _read;
        private T[] _write;

        public PrimitiveDoubleBuffer(int length)
        {
            _read = new T[length];
            _write = new T[length];
        }

        /// <summary>
        /// Gets from the read side, sets on the write side.
        /// </summary>
        public T this[int index]
        {
            get { return _read[index]; }
            set { _write[index] = value; }
        }

        public T GetWriteValue(int index)
        {
            return _write[index];
        }

        /// <summary>
        /// The written values become the read side; the old read side is written next.
        /// </summary>
        public void SwapBuffers()
        {
            var read = _read;
            _read = _write;
            _write = read;
        }
    }
}
