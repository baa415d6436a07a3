/*
 * Windows are plain objects bound to a view transform. Create fills the [AutoRef] fields by
 * matching field names against nodes found breadth-first in the view, then runs AfterInit and lets
 * the subclass list its group windows. Show and Close switch the view's active flag, call the
 * hooks and carry the group windows along; each does nothing when the window is already in that
 * state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Velrezo
{
    /// <summary>
    /// A window: a plain class over its view. Visible means the view is active. The hooks hold no
    /// duty of the base.
    /// </summary>
    public abstract class BaseUI : Entity
    {
        readonly List<BaseUI> _group = new List<BaseUI>();

        protected BaseUI()
        {
            // Example: a class ShopUI defaults to "UI/ShopUI.prefab"; subclasses may set another
            // path.
            AssetName = $"UI/{GetType().Name}.prefab";
        }

        public string AssetName { get; protected set; }

        public Transform Transform { get; private set; }

        public bool IsVisible => Transform.gameObject.activeSelf;

        /// <summary>
        /// Fills the [AutoRef] fields from the view, then AfterInit and the group.
        /// </summary>
        internal void Create(Transform view)
        {
            Transform = view;
            // Walks from the concrete type up to BaseUI, using DeclaredOnly, so each level's
            // private fields are seen exactly once.
            for (var type = GetType(); type != typeof(BaseUI); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<AutoRefAttribute>() == null) continue;
                    var node = Seek(view, field.Name);
                    // GameObject fields take the node itself; any other field type takes that
                    // component, which is null when absent and is then logged instead of set.
                    object value = node == null ? null
                        : field.FieldType == typeof(GameObject) ? node.gameObject
                        : node.GetComponent(field.FieldType);
                    if (value == null)
                        Debug.LogError($"{GetType().Name}: no {field.FieldType.Name} named \"{field.Name}\" in {AssetName}");
                    else
                        field.SetValue(this, value);
                }
            }
            AfterInit();
            ConfigureGroup(_group);
        }

        /// <summary>
        /// The nearest descendant of that name, inactive ones included.
        /// </summary>
        static Transform Seek(Transform root, string name)
        {
            // Breadth-first and the root itself is never matched, so a shallower node wins over a
            // deeper one with the same name.
            var queue = new Queue<Transform>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                for (int i = 0; i < node.childCount; i++)
                {
                    var child = node.GetChild(i);
                    if (child.name == name) return child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        public void Show() => Show(true);

        internal void Show(bool withGroup)
        {
            if (IsVisible) return;
            Transform.gameObject.SetActive(true);
            // AfterShow runs before the group windows open and AfterShowGroup after them;
            // Show(false) skips the group but still calls AfterShowGroup.
            AfterShow();
            if (withGroup)
                foreach (var ui in _group)
                    ui.Show();
            AfterShowGroup();
        }

        public void Close()
        {
            if (!IsVisible) return;
            // BeforeClose runs while the view is still active, and the group windows close before
            // this view does.
            BeforeClose();
            foreach (var ui in _group)
                ui.Close();
            Transform.gameObject.SetActive(false);
        }

        protected T Instantiate<T>(T original, Transform parent) where T : Object =>
            Object.Instantiate(original, parent);

        protected virtual void AfterInit() { }

        protected virtual void AfterShow() { }

        protected virtual void AfterShowGroup() { }

        protected virtual void BeforeClose() { }

        /// <summary>
        /// Adds the windows shown and closed with this one.
        /// </summary>
        protected virtual void ConfigureGroup(ICollection<BaseUI> groupWindows) { }

        /// <summary>
        /// Makes a node with no Button answer taps.
        /// </summary>
        public static void RegisterEventClick(Transform node, Action<PointerEventData> onClick) =>
            node.gameObject.AddComponent<EventClick>().Click += onClick;

        /// <summary>
        /// Each registration adds another of these components to the node, each holding its own
        /// handler.
        /// </summary>
        internal sealed class EventClick : MonoBehaviour, IPointerClickHandler
        {
            public Action<PointerEventData> Click;

            public void OnPointerClick(PointerEventData eventData) => Click?.Invoke(eventData);
        }
    }
}
