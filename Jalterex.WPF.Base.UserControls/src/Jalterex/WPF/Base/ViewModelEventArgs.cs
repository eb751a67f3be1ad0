/*
 * Carries an event name and a handler's method from ViewModel's RegisterEvent or UnRegisterEvent
 * to their subscribers.
 */
using System;
using System.Reflection;

namespace Jalterex.WPF.Base
{
    public class ViewModelEventArgs : EventArgs
    {
        public ViewModelEventArgs(string eventName, MethodInfo methodInfo)
        {
            EventName = eventName;
            MethodInfo = methodInfo;
        }

        public string EventName { get; }

        public MethodInfo MethodInfo { get; }
    }
}
