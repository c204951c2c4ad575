namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Levels are declared in increasing strictness, so their numeric order is Low &lt; Medium &lt;
    /// High.
    /// </summary>
    public enum PasswordComplexityLevel
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Counts of each character class in a password, plus its total length.
    /// </summary>
    internal struct PasswordMetrics
    {
        public int LowerCaseCharCount;

        public int UpperCaseCharCount;

        public int NumberCount;

        public int NonAlphaNumCount;

        /// <summary>
        /// Class counts need not add up to this length if some characters fall outside the counted
        /// classes.
        /// </summary>
        public int Length;
    }
}
