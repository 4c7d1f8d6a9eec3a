namespace Telsarel.Libraries.Types
{
    /// <summary>
    /// This class is similar to a .NET Framework <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>, but its <see cref="Value"/>
    /// property is mutable. This class is useful in scenarios where you need to wrap a class in a pair to associate
    /// more information to it, particularly in scenarios where you'd like to keep the same instance of the pair you've
    /// created, but ultimately replace the <see cref="Value"/> inside it.
    /// </summary>
    /// <typeparam name="T1"> The type of the first item in the pair. </typeparam>
    /// <typeparam name="T2"> The type of the second item in the pair. </typeparam>
    public class MutableKeyValuePair<T1, T2>
    {
        /// <summary>
        /// The key is fixed at construction. Only Value can be reassigned, so the pair can stay in
        /// a collection while its payload changes.
        /// </summary>
        private readonly T1 _key;

        /// <summary>
        /// Initializes a new instance of <see cref="MutableKeyValuePair{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key"> The <see cref="Key"/> of the pair. </param>
        /// <param name="value"> The initial <see cref="Value"/> of the pair. </param>
        public MutableKeyValuePair(T1 key, T2 value)
        {
            _key = key;
            Value = value;
        }

        /// <summary>
        /// Gets the key of the pair as a reference to an object of type <typeparamref name="T1"/>.
        /// </summary>
        public T1 Key => _key;

        /// <summary>
        /// Gets or sets the value of the pair as a reference to an object of type <typeparamref name="T2"/>.
        /// </summary>
        public T2 Value { get; set; }
    }
}
