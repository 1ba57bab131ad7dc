/*
 * Re-runs an operation after failures. The Times overloads allow up to count attempts for
 * synchronous functions, Task<T> functions and plain Tasks. TimesUntilTrue also retries a false
 * result, and UntilTrue retries false results with no attempt limit. Each retry recurses with
 * count minus one after a pause, and the final failure either rethrows the caught exception or
 * returns a default.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Shared.Utils
{
    public static class Retry
    {
        public static T Times<T>(int count, Func<T> func, bool throwWhenUnsuccuessfull, int sleepMs = 200)
        {
            try
            {
                return func();
            }
            catch (Exception)
            {
                // Only the attempt made with count 1 is final. For example, count 3 failing
                // throughout gives three calls and two 200 ms sleeps, then the third exception is
                // rethrown or default(T) is returned.
                if (count == 1)
                    if (throwWhenUnsuccuessfull)
                        throw;
                    else
                        return default(T);
            }
            
            Thread.Sleep(sleepMs);
            return Times(count - 1, func, throwWhenUnsuccuessfull, sleepMs);
        }

        public static async Task<T> Times<T>(int count, Func<Task<T>> func, bool throwWhenUnsuccuessfull, int sleepMs = 200)
        {
            try
            {
                return await func();
            }
            catch (Exception)
            {
                if (count == 1)
                    if (throwWhenUnsuccuessfull)
                        throw;
                    else
                        return default(T);
            }

           

            // Thread.Sleep blocks the calling thread inside this async method instead of yielding
            // it.
            Thread.Sleep(sleepMs);
            return await Times(count - 1, func, throwWhenUnsuccuessfull, sleepMs);
        }

        public static async Task<bool> TimesUntilTrue (int count, Func<Task<bool>> func, bool throwWhenUnsuccuessfull, int sleepMs = 200)
        {
            try
            {
                var b = await func();
                // True returns at once, while false is retried until the last attempt, where it is
                // returned as is. For example, count 2 with false twice returns false after one
                // sleep.
                if (b || count == 1) return b;
            }
            catch (Exception)
            {
                // An exception on the last attempt rethrows or becomes false; earlier exceptions
                // fall through to a retry.
                if (count == 1)
                    if (throwWhenUnsuccuessfull)
                        throw;
                    else
                        return false;
            }


            Thread.Sleep(sleepMs);
            return await TimesUntilTrue(count - 1, func, throwWhenUnsuccuessfull, sleepMs);
        }

        public static async Task Times(int count, Func<Task> func, bool throwWhenUnsuccuessfull, int sleepMs = 200)
        {
            try
            {
                 await func();
                 return;
            }
            catch (Exception)
            {
                // Same scheme without a result: a final failure either rethrows or completes
                // silently.
                if (count == 1)
                    if (throwWhenUnsuccuessfull)
                        throw;
                    else
                        return;
            }



            Thread.Sleep(sleepMs);
            await Times(count - 1, func, throwWhenUnsuccuessfull, sleepMs);
        }

        public static async Task<bool> UntilTrue(Func<Task<bool>> func, bool throwWhenUnsuccuessfull, int sleepMs = 1000)
        {
            while (true)
            {
                try
                {
                    var b = await func();
                    if (b) return true;
                }
                catch (Exception)
                {
                    // Exceptions are never retried here; the first one rethrows or ends with
                    // false.
                    if (throwWhenUnsuccuessfull)
                        throw;
                    return false;
                }


                await Task.Delay(sleepMs);
                // A false result waits sleepMs without blocking, then recurses instead of looping,
                // so each call makes one pass of the while loop.
                if (await UntilTrue(func, throwWhenUnsuccuessfull, sleepMs))
                    return true;
                return false;
            }
        }
        
    }
}
