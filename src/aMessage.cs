using System;
using System.ComponentModel;

namespace uCongress
{
    /// <summary>
    /// One message of the list; a tap changes iIcon to the read glyph, so it notifies.
    /// </summary>
    public class aMessage : INotifyPropertyChanged
    {
        string icon;

        public event PropertyChangedEventHandler PropertyChanged;

        public int id { get; set; }
        public DateTime xDate { get; set; }
        public string xBody { get; set; }

        public string iIcon
        {
            get { return icon; }
            set { icon = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(iIcon))); }
        }
    }
}
