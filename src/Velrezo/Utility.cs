/*
 * Extension helpers over Unity components and collections: toggling a component's GameObject,
 * getting a typed component by child path, running an action per item, picking a random list
 * element and formatting a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velrezo
{
    public static class Utility
    {
        public static void SetActive(this Component component, bool active) =>
            component.gameObject.SetActive(active);

        /// <summary>
        /// The component T on the node at path under component's transform.
        /// </summary>
        public static T Find<T>(this Component component, string path) =>
            component.transform.Find(path).GetComponent<T>();

        public static T Find<T>(this GameObject gameObject, string path) => Find<T>(gameObject.transform, path);

        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// The int Range excludes its maximum, so a list of 3 gives index 0, 1 or 2; an empty list
        /// gives 0 and the indexer throws.
        /// </summary>
        public static T Random<T>(this IList<T> list) => list[UnityEngine.Random.Range(0, list.Count)];

        public static string Format(this string format, params object[] args) => string.Format(format, args);
    }
}
