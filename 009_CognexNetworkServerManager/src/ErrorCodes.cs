namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// Codes the manager raises itself as CDSException; they lie outside the server's codes
    /// (1000 to 1042).
    /// </summary>
    public enum ErrorCodes
    {
        PasswordsDidntMatch = 2000
    }
}
