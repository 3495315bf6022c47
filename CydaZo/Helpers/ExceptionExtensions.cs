/*
 * Lazily yields the exception and then its InnerException chain, outermost first; a null exception
 * yields nothing.
 */
using System;
using System.Collections.Generic;

namespace CydaZo.Helpers
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> Flatten(this Exception ex)
        {
            if (ex == null) yield break;

            do
            {
                yield return ex;
                ex = ex.InnerException;
            } 
            while (ex != null);
        }
    }
}
