/*
 * Abstract presenter base tracking an Initialized flag: Initialize sets it true and Reset clears
 * it, so overrides skipping the base call leave it unchanged.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace Velrezo
{
    public abstract class PresenterBase : Entity
    {
        public Boolean Initialized { get; protected set; }

        public virtual void Initialize()
        {
            this.Initialized = true;
        }

        public virtual void Reset()
        {
            this.Initialized = false;
        }
    }
}
