namespace Telsarel.Communication.Telemetry
{
    /// <summary>
    /// Do not modify, this Misc Key/Value pair table
    /// </summary>
    public class Key
    {
        private string _Name;
        private int _Value;
        /// <summary>
        /// Immutable name and number pair; there are no setters after construction.
        /// </summary>
        public Key(string name, int value)
        {
            _Name = name;
            _Value = value;
        }
        public string Name
        {
            get { return _Name; }
        }
        public int Value
        {
            get { return _Value; }
        }
    }
}
