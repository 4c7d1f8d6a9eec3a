namespace Telsarel.Libraries.Types
{
    /// <summary>
    /// Represents the results and message of an operation.
    /// </summary>
    /// <typeparam name="T">The type of the result.</typeparam>
    public class ResultWithMessage<T>
    {
        /// <summary>
        /// The result type.
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// The message.
        /// </summary>
        public string Message { get; set; }
    }
}
