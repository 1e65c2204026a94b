namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The two boxed booleans, shared so that converters and dependency properties do not box anew.
    /// </summary>
    public static class BoxedBool
    {
        public static readonly object _true = true;
        public static readonly object _false = false;

        public static object True { get { return _true; } }
        public static object False { get { return _false; } }

        public static object Box(bool value)
        {
            return value ? _true : _false;
        }
    }
}
