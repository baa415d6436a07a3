/*
 * Creates, caches and shows game windows, one instance per window type. InitializeAsync must run
 * first: it makes the root object that GetOrCreate parents every view under, and that root is kept
 * across scene loads. On the first request for a type, GetOrCreate loads the view asset named by
 * AssetName, instantiates it under the root and hands its transform to the window's Create. The
 * Show overloads reuse that window and pass any arguments through Initialize before Show. Close
 * reaches only windows already made, and OnDispose destroys the root with every view under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Velrezo
{
    public interface IUIManager
    {
        IEnumerator InitializeAsync(string name);
        T GetOrCreate<T>() where T : BaseUI, new();
        void Show<T>(bool withGroup = true) where T : BaseUI, new();
        void Show<T, A>(A a, bool withGroup = true) where T : BaseUI, IInitializer<A>, new();
        void Show<T, A, B>(A a, B b, bool withGroup = true) where T : BaseUI, IInitializer<A, B>, new();
        void Show<T, A, B, C>(A a, B b, C c, bool withGroup = true) where T : BaseUI, IInitializer<A, B, C>, new();
        void Close<T>() where T : BaseUI, new();
    }

    /// <summary>
    /// Windows that take arguments implement this, and the matching Show overload calls Initialize
    /// before the window is shown, so it can fill its view first.
    /// </summary>
    public interface IInitializer<A>
    {
        void Initialize(A a);
    }

    public interface IInitializer<A, B>
    {
        void Initialize(A a, B b);
    }

    public interface IInitializer<A, B, C>
    {
        void Initialize(A a, B b, C c);
    }

    /// <summary>
    /// Marks a window field filled with the descendant of the window's view named like the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AutoRefAttribute : Attribute { }

    /// <summary>
    /// Makes each window once, its view under the UI root, hidden until shown.
    /// </summary>
    internal sealed class UIManager : GameModule, IUIManager
    {
        readonly Dictionary<Type, BaseUI> _windows = new Dictionary<Type, BaseUI>();
        GameObject _root;

        public IEnumerator InitializeAsync(string name)
        {
            _root = new GameObject(name);
            Object.DontDestroyOnLoad(_root);
            yield break;
        }

        public T GetOrCreate<T>() where T : BaseUI, new()
        {
            if (_windows.TryGetValue(typeof(T), out var window))
                return (T) window;
            var ui = new T();
            _windows[typeof(T)] = ui;
            // WaitForCompletion blocks the calling frame until the asset is loaded, so the view
            // exists before Create runs.
            var view = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>(ui.AssetName).WaitForCompletion(),
                _root.transform);
            view.name = typeof(T).Name;
            view.SetActive(false);
            ui.Create(view.transform);
            return ui;
        }

        public void Show<T>(bool withGroup = true) where T : BaseUI, new() => GetOrCreate<T>().Show(withGroup);

        public void Show<T, A>(A a, bool withGroup = true) where T : BaseUI, IInitializer<A>, new()
        {
            var ui = GetOrCreate<T>();
            ui.Initialize(a);
            ui.Show(withGroup);
        }

        public void Show<T, A, B>(A a, B b, bool withGroup = true) where T : BaseUI, IInitializer<A, B>, new()
        {
            var ui = GetOrCreate<T>();
            ui.Initialize(a, b);
            ui.Show(withGroup);
        }

        public void Show<T, A, B, C>(A a, B b, C c, bool withGroup = true)
            where T : BaseUI, IInitializer<A, B, C>, new()
        {
            var ui = GetOrCreate<T>();
            ui.Initialize(a, b, c);
            ui.Show(withGroup);
        }

        public void Close<T>() where T : BaseUI, new()
        {
            // Closing a window type that was never shown does nothing, and the window is not
            // created just to be closed.
            if (_windows.TryGetValue(typeof(T), out var ui))
                ui.Close();
        }

        public override void OnDispose()
        {
            if (_root != null)
                Object.Destroy(_root);
        }
    }
}
