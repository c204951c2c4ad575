/*
 * Represents an outcome as one of two nested subclasses: Success holding a TSuccess item, or
 * Failure holding a TFailure item. Callers tell the two apart by type.
 */
namespace Cognex.CNSM.Service
{
    public abstract class Result<TSuccess, TFailure>
    {
        protected Result()
        {
        }

        public class Success : Result<TSuccess, TFailure>
        {
            public Success(TSuccess item)
            {
                Item = item;
            }
            public TSuccess Item { get; }
        }

        public class Failure : Result<TSuccess, TFailure>
        {
            public Failure(TFailure item)
            {
                Item = item;
            }
            public TFailure Item { get; }
        }
    }
}
