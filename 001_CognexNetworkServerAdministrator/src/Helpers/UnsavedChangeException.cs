/*
 * Thrown by PageBase when the user cancels leaving a page with unsaved changes.
 */
using System;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
    public class UnsavedChangeException : Exception
    {
    }
}
