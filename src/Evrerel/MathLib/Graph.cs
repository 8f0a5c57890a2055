/*
 * Holds a graph as a vertex list plus arcs stored as key/value pairs, and matches vertices through
 * CompareTo. Neighbour scans every arc: a positive directionTo follows arcs out of the vertex, a
 * negative one follows arcs into it, and 0 takes both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
    public class Graph<T>
        where T : IComparable<T>
    {
        public List<T> vertices;
        public List<KeyValuePair<T, T> > arcs;

        public Graph(int n)
        {
            // n only sets the capacity, so the vertex list starts empty.
            vertices = new List<T>(n);
            arcs = new List<KeyValuePair<T, T> >();
        }

        public Graph(List<T> vertices)
        {
            this.vertices = vertices;
            this.arcs = new List<KeyValuePair<T, T>>();
        }

        public Graph(List<T> vertices, List<KeyValuePair<T, T>> arcs)
        {
            this.vertices = vertices;
            this.arcs = arcs;
        }

        /// <summary>
        /// Collects arc endpoints in first-seen order without duplicates. List.Contains uses
        /// default equality here, not CompareTo.
        /// </summary>
        public Graph(List<KeyValuePair<T, T>> arcs)
        {
            this.arcs = arcs;
            List<T> temp = new List<T>();
            foreach (KeyValuePair<T, T> i in arcs)
            {
                if (!temp.Contains(i.Key))
                    temp.Add(i.Key);
                if (!temp.Contains(i.Value))
                    temp.Add(i.Value);
            }
            vertices = temp;
        }

        public List<T> Neighbour(T vertex, int directionTo = 0)
        {
            List<T> neighbour = new List<T>();
            foreach (KeyValuePair<T, T> i in arcs)
            {
                if (directionTo >= 0)
                {
                    if (i.Key.CompareTo(vertex) == 0)
                        neighbour.Add(i.Value);
                }
                // With directionTo 0, a self-loop (v, v) yields v twice, and arcs (a, b) and (b,
                // a) list b twice for a.
                if (directionTo <= 0)
                {
                    if (i.Value.CompareTo(vertex) == 0)
                        neighbour.Add(i.Key);
                }
            }
            return neighbour;
        }

        public override string ToString()
        {
            string result = String.Format("[Graph]\n");
            result += "vertices:\n";
            foreach (T i in vertices)
            {
                result += i.ToString() + "\n";
            }
            result += "arcs:\n";
            foreach (KeyValuePair<T, T> i in arcs)
            {
                // Each arc prints with "<->" whatever its direction.
                result += i.Key.ToString() + " <-> " + i.Value.ToString() + "\n";
            }

            return result;
        }
    }
}
