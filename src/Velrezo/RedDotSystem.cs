/*
 * Tracks an on/off state per key and the dot instances placed under UI nodes. HandleEvent stores a
 * key's state and switches every dot with that key. AddRedDot needs InitializeAsync to have loaded
 * the dot view first; a dot added later takes the stored state, which is off for a key never set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Velrezo
{
    public interface IRedDotSystem
    {
        IEnumerator InitializeAsync(string address);
        void AddRedDot(Component node, string key);
        void RemoveRedDot(Component node);
        void HandleEvent(bool on, string key, int count = 0);
        void PublishEvent(string key, int count = 0, bool on = false);
    }

    /// <summary>
    /// A dot (an instance of the red dot view) under a node, shown while its key is on.
    /// </summary>
    internal sealed class RedDotSystem : GameModule, IRedDotSystem
    {
        readonly Dictionary<string, bool> _states = new Dictionary<string, bool>();
        readonly List<(Component Node, string Key, GameObject Dot)> _dots = new List<(Component, string, GameObject)>();
        GameObject _view;

        public IEnumerator InitializeAsync(string address)
        {
            var handle = Addressables.LoadAssetAsync<GameObject>(address);
            yield return handle;
            _view = handle.Result;
        }

        public void AddRedDot(Component node, string key)
        {
            // Dots of destroyed nodes are gone with them.
            _dots.RemoveAll(d => d.Dot == null);
            // A second dot for the same node and key is not made.
            if (_dots.Exists(d => d.Node == node && d.Key == key)) return;
            var dot = Object.Instantiate(_view, node.transform);
            dot.SetActive(_states.TryGetValue(key, out var on) && on);
            _dots.Add((node, key, dot));
        }

        /// <summary>
        /// Removes every dot under the node, those of its descendants too.
        /// </summary>
        public void RemoveRedDot(Component node)
        {
            // IsChildOf is true for the node itself as well, so dots placed directly under it
            // match; entries whose dot was already destroyed are dropped too.
            foreach (var dot in _dots.FindAll(d => d.Dot == null || d.Dot.transform.IsChildOf(node.transform)))
            {
                if (dot.Dot != null)
                    Object.Destroy(dot.Dot);
                _dots.Remove(dot);
            }
        }

        public void HandleEvent(bool on, string key, int count = 0)
        {
            // The state is kept even for keys with no dots yet, so dots added later start in the
            // right state.
            _states[key] = on;
            foreach (var dot in _dots)
                if (dot.Key == key && dot.Dot != null)
                    dot.Dot.SetActive(on);
        }

        /// <summary>
        /// With its defaults this turns the key off.
        /// </summary>
        public void PublishEvent(string key, int count = 0, bool on = false) => HandleEvent(on, key, count);
    }
}
