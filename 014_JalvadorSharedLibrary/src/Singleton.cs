namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One instance per AppDomain, created on first access (sibling of SingletonPerThread).
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static readonly object _lock = new object();
        private static T _theInstance;
        private static bool _created;

        public static T Instance
        {
            get
            {
                // The second check inside the lock ensures two threads racing on first access
                // construct only one T.
                if (!_created)
                {
                    lock (_lock)
                    {
                        if (!_created)
                        {
                            // If the constructor throws, _created stays false and the next access
                            // tries again.
                            _theInstance = new T();
                            _created = true;
                        }
                    }
                }
                return _theInstance;
            }
        }
    }
}
