namespace Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling
{
    /// <summary>
    /// Named error codes; each value is a CDSException code, so the formatter's message for that
    /// code applies. Cast to int to build a CDSException.
    /// </summary>
    public enum ErrorCode
    {
        CvsDatabaseNullEntry = CDSException.ENTRY_TO_DELETE_NOT_FOUND,
        MissingDependency = CDSException.OPENLDAP_NOT_INSTALLED
    }
}
