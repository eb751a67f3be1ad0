using System.ComponentModel;

namespace Jalterex.WPF.Base.Utils
{
    /// <summary>
    /// One editable text and its position in the list it came from.
    /// </summary>
    public class TextWrapper : INotifyPropertyChanged
    {
        private string _text;

        public TextWrapper(string text, int index)
        {
            _text = text;
            Index = index;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
