/*
 * Ends an asynchronous service call and makes sure the IBusy subject leaves its busy state
 * afterwards, whether the call returned or threw. Both overloads turn a ProtocolException into a
 * CDSException. The value-returning overload also rethrows a CDSException, but swallows any other
 * exception and returns the type's default value.
 */
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using GalaSoft.MvvmLight.Threading;
using System;
using System.ServiceModel;

namespace Cognex.NetworkServer.Administrator.Client.Framework.DataLayer
{
    public static class FailSafe
    {
        public static void Query(Action<IAsyncResult> call, IAsyncResult result, IBusy subject)
        {
            try
            {
                call(result);
            }
            catch (Exception e)
            {
                // A ProtocolException propagates as CDSException 1032; any other exception, such as
                // a failed or timed-out connection, propagates as it is.
                if (e is ProtocolException)
                {
                    throw new CDSException(CDSException.GENERAL_COMMUNICATION_ERROR);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // This is in finally, so IsBusy is cleared after success and failure alike, with
                // the assignment queued to the UI thread through the dispatcher.
                DispatcherHelper.RunAsync(() => subject.IsBusy = false);
            }
        }

        public static T Query<T>(Func<IAsyncResult, T> call, IAsyncResult result, IBusy subject)
        {
            try
            {
                return call(result);
            }
            catch (Exception e)
            {
                if (e is ProtocolException)
                {
                    throw new CDSException(CDSException.GENERAL_COMMUNICATION_ERROR);
                }
                else if (e is CDSException)
                {
                    throw;
                }
            }
            finally
            {
                DispatcherHelper.RunAsync(() => subject.IsBusy = false);
            }

            // Reached only after an exception that is neither ProtocolException nor CDSException;
            // gives null for a reference type, or 0 for int.
            return default(T);
        }
    }
}
