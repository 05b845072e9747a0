using System;
using System.ComponentModel;

namespace uCongress
{
    /// <summary>
    /// One agenda row. IsFav ("True"/"False") and IsActive change while the list shows the row,
    /// so they notify.
    /// </summary>
    public class aSession : INotifyPropertyChanged
    {
        string isFav;
        bool isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Title { get; set; }
        public string Date { get; set; }
        public DateTime StHour { get; set; }
        public DateTime EndHour { get; set; }
        public string Track { get; set; }

        public string IsFav
        {
            get { return isFav; }
            set { isFav = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFav))); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive))); }
        }
    }
}
