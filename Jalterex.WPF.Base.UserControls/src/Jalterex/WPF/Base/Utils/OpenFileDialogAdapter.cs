/*
 * Builds a Win32 open-file dialog preset with a start folder, a filter and a title; the caller
 * shows it.
 */
using Microsoft.Win32;

namespace Jalterex.WPF.Base.Utils
{
    public static class OpenFileDialogAdapter
    {
        public static OpenFileDialog Create(string initialDirectory, string filter, string title)
        {
            return new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                Title = title
            };
        }
    }
}
