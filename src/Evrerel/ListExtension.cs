/*
 * Shuffles the list in place with one Fisher–Yates pass: each position i swaps with a random index
 * from i to the end.
 */
using System;
using System.Collections.Generic;

namespace Evrerel
{
    public static class ListExtension
    {
        public static void Shuffle<T>(this List<T> list)
        {
            Random rnd = new Random();
            for (int i = 0; i != list.Count; i++)
            {
                int swapIndex = i + rnd.Next(list.Count - i);
                //swap
                T temp = list[swapIndex];
                list[swapIndex] = list[i];
                list[i] = temp;
            }
        }
    }
}
