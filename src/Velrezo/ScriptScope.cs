/*
 * Wraps one Jint engine under a name, forwarding value access and script execution to it and
 * resetting its execution counters on dispose.
 */
using System;
using Jint;
using Velrezo;

namespace Velrezo
{
    internal class ScriptScope : IScriptScope
    {
        readonly Engine _engine;

        public ScriptScope(String name, Engine engine)
        {
            this.Name = name;
            this._engine = engine;
        }

        public String Name { get; private set; }

        public void SetValue(String key, Object parameter) =>
            this._engine.SetValue(key, parameter);

        public Object GetValue(String key) =>
            this._engine.GetValue(key);

        public void Execute(String src) =>
            this._engine.Execute(src);

        public Boolean TryExecute<T>(String src, out T value)
        {
            value = default(T);

            try
            {
                // The completion value of the last statement is converted to a CLR object and cast
                // to T; any script error or failed cast returns false with value left at default.
                value = (T) this._engine.Execute(src).GetCompletionValue().ToObject();
                return true;
            }
            catch { return false; }
        }

        /// Recovery state
        public void OnDispose()
        {
            this._engine.ResetCallStack();
            this._engine.ResetStatementsCount();
            this._engine.ResetTimeoutTicks();
        }
    }
}
