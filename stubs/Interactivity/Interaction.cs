// Stand-in for the XAML namespace http://schemas.microsoft.com/expression/2010/interactivity
// (System.Windows.Interactivity), which no package served here provides. It holds only what
// MultiRowTextBox.xaml uses: Interaction.Triggers, EventTrigger with EventName, and
// InvokeCommandAction with Command and CommandParameter.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        /// <summary>
        /// Registered under another name than Triggers, so that XAML reaches the collection
        /// through GetTriggers, which creates it on first use.
        /// </summary>
        private static readonly DependencyProperty TriggersStoreProperty = DependencyProperty.RegisterAttached(
            "TriggersStore", typeof(FreezableCollection<EventTrigger>), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Each trigger added to the element's collection starts listening to the element.
        /// </summary>
        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject element)
        {
            var triggers = (FreezableCollection<EventTrigger>)element.GetValue(TriggersStoreProperty);
            if (triggers == null)
            {
                triggers = new FreezableCollection<EventTrigger>();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (sender, e) =>
                {
                    if (e.NewItems == null)
                        return;
                    foreach (EventTrigger trigger in e.NewItems)
                        trigger.Attach(element);
                };
                element.SetValue(TriggersStoreProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>
    /// Runs its actions whenever the element it is attached to raises the event named EventName.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            "Actions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        public EventTrigger()
        {
            SetValue(ActionsProperty, new FreezableCollection<InvokeCommandAction>());
        }

        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions
        {
            get { return (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty); }
        }

        internal void Attach(DependencyObject element)
        {
            EventInfo eventInfo = element.GetType().GetEvent(EventName);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions)
                action.Invoke();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>
    /// Executes Command with CommandParameter when the command can execute.
    /// </summary>
    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        internal void Invoke()
        {
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
