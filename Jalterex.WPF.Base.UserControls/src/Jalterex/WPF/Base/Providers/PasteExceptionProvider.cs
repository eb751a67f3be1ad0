using System;

namespace Jalterex.WPF.Base.Providers
{
    /// <summary>
    /// Tells the application why a paste was refused.
    /// </summary>
    public static class PasteExceptionProvider
    {
        public static event EventHandler<string> PasteException;

        public static void SendPasteException(string message)
        {
            PasteException?.Invoke(null, message);
        }
    }
}
