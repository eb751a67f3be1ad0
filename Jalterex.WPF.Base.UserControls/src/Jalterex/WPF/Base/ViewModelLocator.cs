/*
 * Creates one instance of each view model type when constructed and indexes every public event of
 * those instances. View models can then ask, by event name, for one of their own methods to be
 * attached to or detached from another view model's event. The constructor subscribes to each
 * instance's register and unregister requests before calling RegisterEvents, so requests raised
 * during that call are handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jalterex.WPF.Base
{
    public class ViewModelLocator
    {
        private readonly List<ViewModel> _viewModels;
        /// <summary>
        /// Maps each event to the instance that declares it, so a name lookup yields both the
        /// reflection handle and the object to subscribe on.
        /// </summary>
        private readonly Dictionary<EventInfo, ViewModel> _events;

        public ViewModelLocator()
        {
            _viewModels = new List<ViewModel>();
            _events = new Dictionary<EventInfo, ViewModel>();

            // Only direct subclasses of ViewModel in the entry assembly are found; a type deriving
            // from another view model is skipped. Each needs a public parameterless constructor. A
            // host with no entry assembly, such as a designer, gets no view models.
            Type[] viewModels = (Assembly.GetEntryAssembly()?.GetTypes() ?? Type.EmptyTypes).Where(x => x.BaseType == typeof(ViewModel)).Where(type => type.Name != GetType().Name).ToArray();
            foreach (Type type in viewModels)
            {
                // If any step throws, the type is left out of ViewModels, but events indexed
                // before the failure stay in the map.
                try
                {
                    ViewModel viewModel = (ViewModel)Activator.CreateInstance(type);
                    viewModel.OnRegisterEvent += instance_OnRegisterEvent;
                    viewModel.OnUnRegisterEvent += instance_OnUnRegisterEvent;
                    EventInfo[] events = viewModel.GetType().GetEvents();
                    foreach (EventInfo eventInfo in events)
                    {
                        _events.Add(eventInfo, viewModel);
                    }
                    _viewModels.Add(viewModel);
                }
                catch (Exception)
                {
                }
            }

            foreach (ViewModel viewModel in ViewModels)
            {
                viewModel.RegisterEvents();
            }
        }

        private void instance_OnUnRegisterEvent(object sender, ViewModelEventArgs e)
        {
            // Matches by name alone, so if two view models declare the same event name, whichever
            // entry enumerates first wins. No match leaves a default pair with a null Value.
            var eventItem = _events.FirstOrDefault(x => x.Key.Name == e.EventName);
            if (eventItem.Value == null)
                return;

            try
            {
                // The named method must be an instance method on sender that fits EventHandler,
                // and the event must accept EventHandler; otherwise the request is silently
                // dropped.
                Delegate del = Delegate.CreateDelegate(typeof(EventHandler), sender, e.MethodInfo.Name);
                eventItem.Key.RemoveEventHandler(eventItem.Value, del);
            }
            catch { }
        }

        private void instance_OnRegisterEvent(object sender, ViewModelEventArgs e)
        {
            var eventItem = _events.FirstOrDefault(x => x.Key.Name == e.EventName);
            if (eventItem.Value == null)
                return;

            try
            {
                Delegate del = Delegate.CreateDelegate(typeof(EventHandler), sender, e.MethodInfo.Name);
                eventItem.Key.AddEventHandler(eventItem.Value, del);
            }
            catch { }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<ViewModel> ViewModels
        {
            get { return _viewModels; }
        }
    }

    public delegate void ViewModelEventHandler(object sender, ViewModelEventArgs e);
}
