using System;
using System.Collections.Generic;
using System.Linq;

namespace Velrezo
{
    public interface IPresenterManager
    {
        void Initialize();
        T Get<T>();
    }

    internal sealed class PresenterManager : GameModule, IPresenterManager
    {
        readonly List<PresenterBase> _presenters = new List<PresenterBase>();

        /// <summary>
        /// Makes one of each presenter class no other presenter derives from, then initializes
        /// them, so each may fetch the others.
        /// </summary>
        public void Initialize()
        {
            var types = typeof(PresenterBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(PresenterBase))).ToList();
            foreach (var type in types.Where(t => !t.IsAbstract && !types.Any(o => o.IsSubclassOf(t)))
                         .OrderBy(t => t.FullName))
                _presenters.Add((PresenterBase) Activator.CreateInstance(type));
            foreach (var presenter in _presenters)
                presenter.Initialize();
        }

        public T Get<T>() => _presenters.OfType<T>().FirstOrDefault();
    }
}
