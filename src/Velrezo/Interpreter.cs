/*
 * Hands out named script scopes, each wrapping its own Jint Engine, so values set in one scope are
 * not seen in another. A repeated name returns the same scope, and disposing the module disposes
 * every scope and forgets them.
 */
using System;
using System.Collections.Generic;
using Jint;

namespace Velrezo
{
    public interface IInterpreter
    {
        IScriptScope GetOrCreate(String name);
    }

    public interface IScriptScope
    {
        String Name { get; }
        void SetValue(String key, Object parameter);
        Object GetValue(String key);
        void Execute(String src);
        Boolean TryExecute<T>(String src, out T value);
        void OnDispose();
    }

    /// <summary>
    /// One script scope per name, each over its own engine.
    /// </summary>
    internal sealed class Interpreter : GameModule, IInterpreter
    {
        readonly Dictionary<String, IScriptScope> _scopes = new Dictionary<String, IScriptScope>();

        public IScriptScope GetOrCreate(String name)
        {
            // Names are matched case-sensitively by the default dictionary comparer.
            if (!_scopes.TryGetValue(name, out var scope))
                _scopes[name] = scope = new ScriptScope(name, new Engine());
            return scope;
        }

        public override void OnDispose()
        {
            foreach (var scope in _scopes.Values)
                scope.OnDispose();
            _scopes.Clear();
        }
    }
}
