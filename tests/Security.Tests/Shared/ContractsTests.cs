/*
 * Checks two shared helpers directly, with no service running: the password complexity check,
 * whose failures throw CDSException with a message code, and the formatter that turns a code and
 * argument into the text from a table.
 */
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Xunit;

namespace Security.Tests.Shared
{
    public class ContractsTests
    {
        [Fact]
        public void PasswordComplexity_MediumNeedsEveryClassAndTheLength()
        {
            // Passes because no exception is thrown.
            ControlServicePasswords.PasswordMeetsComplexityLevel("Abcdef12", PasswordComplexityLevel.Medium, 8);

            var missingDigit = Assert.Throws<CDSException>(() =>
                ControlServicePasswords.PasswordMeetsComplexityLevel("Abcdefgh", PasswordComplexityLevel.Medium, 8));
            Assert.Equal(CDSException.PASSWORD_INSUFFICIENT_NUMBER, missingDigit.MessageCDSID);

            var tooShort = Assert.Throws<CDSException>(() =>
                ControlServicePasswords.PasswordMeetsComplexityLevel("Ab1", PasswordComplexityLevel.Low, 8));
            Assert.Equal(CDSException.PASSWORD_TOO_SHORT, tooShort.MessageCDSID);
        }

        [Fact]
        public void Formatter_FillsTheKnownCodesFormatAndPassesFreeText()
        {
            var messages = new Dictionary<int, string> { { 1029, "At least {0} characters" } };

            // The formatter splits "1029;8" at the semicolon, looks up 1029 and fills {0} with 8.
            // The exception form gives the same text.
            Assert.Equal("At least 8 characters", CDSExceptionFormatter.FormatMessage("1029;8", messages));
            Assert.Equal("At least 8 characters",
                CDSExceptionFormatter.FormatMessage(new CDSException(1029, "8"), messages));
            // -1 is not in the table, so the text after the semicolon passes through unchanged.
            Assert.Equal("server text", CDSExceptionFormatter.FormatMessage("-1;server text", messages));
        }
    }
}
