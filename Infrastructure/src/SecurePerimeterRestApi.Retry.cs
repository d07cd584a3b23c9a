using System;

namespace Infrastructure
{
    /// <summary>
    /// Retry support of the Rest Api client.
    /// </summary>
    public partial class SecurePerimeterRestApi
    {
        /// <summary>
        /// Runs func up to maxAttempts times (at least once). After a TException that is not the
        /// last attempt, retryMethod runs (for example to refresh the token) before the next try.
        /// Any other exception ends the attempts at once. Nothing is thrown: the last exception is
        /// handed back in exception, which stays null on success.
        /// </summary>
        /// <returns>True if func succeeded</returns>
        private static bool TryExecute<T, TException>(Func<T> func, Action retryMethod, int maxAttempts, out T result, out Exception exception) where TException : Exception
        {
            result = default(T);
            exception = null;
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    result = func();
                    return true;
                }
                catch (TException ex)
                {
                    if (attempt >= maxAttempts)
                    {
                        exception = ex;
                        return false;
                    }
                    Logger.Info(string.Format("Attempt {0} of {1} failed, retrying => {2}", attempt, maxAttempts, ex.Message));
                    retryMethod?.Invoke();
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return false;
                }
            }
        }

        /// <summary>
        /// TryExecute for an action that returns nothing.
        /// </summary>
        /// <returns>True if func succeeded</returns>
        private static bool TryExecute<TException>(Action func, Action retryMethod, int maxAttempts, out Exception exception) where TException : Exception
        {
            object result;
            return TryExecute<object, TException>(() => { func(); return null; }, retryMethod, maxAttempts, out result, out exception);
        }
    }
}
