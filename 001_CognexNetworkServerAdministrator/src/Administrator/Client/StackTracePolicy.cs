namespace Administrator.Client
{
    /// <summary>
    /// Describes the policy for requesting stack traces from exceptions. 
    /// </summary>
    public enum StackTracePolicy
    {
        /// <summary>
        /// Only include StackTrace when running under a debugger or when running locally.
        /// </summary>
        OnlyWhenDebuggingOrRunningLocally,
        /// <summary>
        /// Always include stack trace.
        /// </summary>
        Always,
        /// <summary>
        /// No additional stack traces are provided.
        /// </summary>
        Never
    }
}
