/*
 * Memoizes func(obj, param) for the last param only. CachedData recomputes only when param differs
 * from the stored one and ignores obj, so a different obj with the same param gets the old result.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib
{
    public class Cache<O, T, R> : ICacheData<O, T, R>
        where T: IEquatable<T>
        where R: IEquatable<R>
    {
        private T eqParam;
        private bool hasResult;
        private Func<O, T, R> func;
        private R result;

        public Cache(Func<O, T, R> func)
        {
            this.func = func;
        }

        public R CachedData(O obj, T param)
        {
            if (!hasResult || param.Equals(eqParam) == false)
            {
                hasResult = true;
                eqParam = param;
                result = func(obj, param);
            }
            return result;
        }

        /// <summary>
        /// Always calls func and replaces the stored result when it differs, without touching
        /// eqParam or hasResult.
        /// </summary>
        public bool IsNew(O obj, T param)
        {
            R temp = func(obj, param);
            if (temp.Equals(result) == false)
            {
                result = temp;
                return true;
            }
            return false;
        }

        public R Data(O obj, T param)
        {
            return func(obj, param);
        }
    }
}
