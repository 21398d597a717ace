/*
 * Base for setting toggles that show a stored flag through the animator's "Enabled" bool. Start
 * and every OnEnable read GameSettings through persistence. If persistence is not ready, the read
 * is queued and tried again in a later LateUpdate, one queued action per frame. Disabling drops
 * pending retries, and subclasses choose the flag through GetSetting.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;

namespace Assets.Scripts.UI.Buttons.Settings
{
    public abstract class AbstractBooleanSetting : AbstractSetting
    {
        protected bool _enabled;
        protected readonly Queue<Action> _delayedActions;

        protected AbstractBooleanSetting()
        {
            _delayedActions = new Queue<Action>();
        }

        public bool Enabled
        {
            get { return _enabled; }
            // Always writes the animator, even when the value is unchanged.
            protected set
            {
                _animator.SetBool("Enabled", value);
                this.Log("Setting {0}.", value);
                _enabled = value;
            }
        }

        #region Unity Lifetime

        [UsedImplicitly]
        protected virtual void LateUpdate()
        {
            // Runs at most one queued action per frame. A retry that fails queues itself again, so
            // it keeps polling once per frame until persistence is ready.
            if (_delayedActions.Count == 0)
            {
                return;
            }

            _delayedActions.Dequeue().Invoke();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // _persistence is assigned in the base Start, so an OnEnable that comes before Start
            // finds it null and queues a retry.
            RetrySetup();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Pending retries are dropped; the next OnEnable queues a new one if needed.
            _delayedActions.Clear();
        }

        protected override void Start()
        {
            base.Start();
            RetrySetup();
        }

        #endregion

        private void RetrySetup()
        {
            if (_persistence == null || 
                _persistence.GameSettingsDao == null || 
                !_persistence.Enabled)
            {
                _delayedActions.Enqueue(RetrySetup);
                return;
            }

            // Served from the shared DAO cache; if no row exists, one is created with the
            // defaults.
            var settings = _persistence.GameSettingsDao.Get();
            Enabled = GetSetting(settings);
        }

        protected abstract bool GetSetting(GameSettings settings);
    }
}
