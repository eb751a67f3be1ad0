using System;

namespace Jalterex.WPF.Base
{
    /// <summary>
    /// The base of an application's view models. ViewModelLocator creates every direct subclass and
    /// then calls RegisterEvents, where a view model subscribes its own handlers to other view
    /// models' events by name.
    /// </summary>
    public abstract class ViewModel
    {
        public event ViewModelEventHandler OnRegisterEvent;

        public event ViewModelEventHandler OnUnRegisterEvent;

        public virtual void RegisterEvents()
        {
        }

        /// <summary>
        /// Subscribes the handler, a method of this view model, to the event of that name.
        /// </summary>
        protected void RegisterEvent(string eventName, EventHandler handler)
        {
            OnRegisterEvent?.Invoke(this, new ViewModelEventArgs(eventName, handler.Method));
        }

        protected void UnRegisterEvent(string eventName, EventHandler handler)
        {
            OnUnRegisterEvent?.Invoke(this, new ViewModelEventArgs(eventName, handler.Method));
        }
    }
}
