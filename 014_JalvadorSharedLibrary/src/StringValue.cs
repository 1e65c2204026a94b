/*
 * Wraps a string with a modified flag: the constructors set the value without marking it, SetValue
 * marks it only on a real change, and callers may clear IsModified themselves.
 */
namespace Jalvador.SharedLibrary
{
    public class StringValue
    {
        public StringValue()
        { }
        public StringValue(string v)
        {
            _value = v ;
        }
        /// <summary>
        /// This dereferences v, so converting a null StringValue throws instead of yielding null.
        /// </summary>
        public static implicit operator string(StringValue v)
        {
            return v._value;
        }
        public override string ToString()
        {
            return _value ;
        }

        private string _value;
        private bool _isModified = false;

        public bool IsModified{get{return _isModified;}set{_isModified = value;}}

        public void SetValue(string v)
        {
            if (v != _value)
            {
                _isModified = true;
                _value = v;
            }
        }
    }
}
