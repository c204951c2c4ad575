using System;

using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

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

    /// <summary>
    /// Checks a password against the required complexity level and length.
    /// </summary>
    public static class ControlServicePasswords
    {
        /// <summary>
        /// Throws CDSException (PASSWORD_TOO_SHORT or PASSWORD_INSUFFICIENT_*, parameter: the
        /// required count) when the password fails; returns normally when it passes.
        /// </summary>
        public static void PasswordMeetsComplexityLevel(string password, PasswordComplexityLevel level, int requiredLength)
        {
            PasswordMetrics metrics = GetMetrics(password);

            if (metrics.Length < requiredLength)
            {
                throw new CDSException(CDSException.PASSWORD_TOO_SHORT, requiredLength.ToString());
            }

            // Low: length only; Medium: also one lower-case, one upper-case letter and one digit; High: also one non-alphanumeric character.
            if (level >= PasswordComplexityLevel.Medium)
            {
                if (metrics.LowerCaseCharCount < 1)
                {
                    throw new CDSException(CDSException.PASSWORD_INSUFFICIENT_LOWERCASE, "1");
                }
                if (metrics.UpperCaseCharCount < 1)
                {
                    throw new CDSException(CDSException.PASSWORD_INSUFFICIENT_UPPERCASE, "1");
                }
                if (metrics.NumberCount < 1)
                {
                    throw new CDSException(CDSException.PASSWORD_INSUFFICIENT_NUMBER, "1");
                }
            }

            if (level >= PasswordComplexityLevel.High && metrics.NonAlphaNumCount < 1)
            {
                throw new CDSException(CDSException.PASSWORD_INSUFFICIENT_NONALPHANUM, "1");
            }
        }

        /// <summary>
        /// A null password counts as empty.
        /// </summary>
        private static PasswordMetrics GetMetrics(string password)
        {
            PasswordMetrics metrics = new PasswordMetrics();
            if (password == null)
            {
                return metrics;
            }

            metrics.Length = password.Length;
            foreach (char c in password)
            {
                if (Char.IsLower(c))
                {
                    metrics.LowerCaseCharCount++;
                }
                else if (Char.IsUpper(c))
                {
                    metrics.UpperCaseCharCount++;
                }
                else if (Char.IsDigit(c))
                {
                    metrics.NumberCount++;
                }
                else if (!Char.IsLetterOrDigit(c))
                {
                    metrics.NonAlphaNumCount++;
                }
            }
            return metrics;
        }
    }
}
