/*
 * Memoizes func per obj for one param at a time. A change of param clears every stored result, and
 * each obj is then computed once and kept in the dictionary until the next param change or
 * Invalidate.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
    public class CacheEx<O, T, R>
        where T : IEquatable<T>
        where R : IEquatable<R>
    {
        private T eqParam;
        private Dictionary<O, R> results = new Dictionary<O, R>();

        private Func<O, T, R> func;

        public CacheEx(Func<O, T, R> func)
        {
            this.func = func;
        }

        public R CachedData(O obj, T param)
        {
            if (param.Equals(eqParam) == false)
            {
                eqParam = param;
                results.Clear();
            }
            R result;
            if (!results.TryGetValue(obj, out result))
            {
                result = func(obj, param);
                results.Add(obj, result);
            }
            return result;
        }

        /// <summary>
        /// Recomputes and stores the value for obj, and returns true when obj had no entry or its
        /// value changed. It neither checks nor updates eqParam.
        /// </summary>
        public bool IsNew(O obj, T param)
        {
            R temp = func(obj, param), result;
            if (!results.TryGetValue(obj, out result) || !(temp.Equals(result)))
            {
                result = temp;
                results[obj] = result;
                return true;
            }
            return false;
        }

        public R Data(O obj, T param)
        {
            return func(obj, param);
        }

        public void Invalidate()
        {
            results.Clear();
        }
    }
}
