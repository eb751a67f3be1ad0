namespace Jalterex.Functional
{
    /// <summary>
    /// A value that may be missing. A null converts to the empty value, never to a null reference.
    /// </summary>
    public struct Maybe<T> where T : class
    {
        private Maybe(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public bool HasNoValue => Value == null;

        public static implicit operator Maybe<T>(T value)
        {
            return new Maybe<T>(value);
        }
    }
}
