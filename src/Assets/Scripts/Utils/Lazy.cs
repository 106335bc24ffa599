using System;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A simple lazy utility class.
    /// It will invoke the given 'factory function' on the first get, and later on it will return the created value.
    /// </summary>
    public class Lazy<T> where T : class
    {
        private Func<T> _lazyFactoryMethod;
        private T _value;

        /// <summary>
        /// Constructs a new factory with the given factory method
        /// </summary>
        /// <param name="lazyFactoryMethod">The method that should be used to create the value when needed</param>
        public Lazy(Func<T> lazyFactoryMethod)
        {
            if(lazyFactoryMethod == null)
                throw new Exception("Lazy factory method can't be null!");

            _lazyFactoryMethod = lazyFactoryMethod;
        }

        /// <summary>
        /// Constructs a new factory, with an empty factory method
        /// </summary>
        public Lazy()
        {
            // With this factory the first read of Value yields null and HasValue stays false.
            _lazyFactoryMethod = () => null;
        }

        /// <summary>
        /// Returns if the factory has any value
        /// </summary>
        public bool HasValue { get { return _value != null; } }

        /// <summary>
        /// The value of the lazy
        /// </summary>
        public T Value
        {
            get
            {
                // A null value while the factory is still held means not yet created.
                if (_value == null && _lazyFactoryMethod != null)
                {
                    _value = _lazyFactoryMethod();
                    // The factory is dropped after its one call, so whatever it captured can be
                    // collected.
                    _lazyFactoryMethod = null;
                }

                return _value;
            }
        }
    }
}
