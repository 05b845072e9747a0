/*
 * A collection of aSession items carrying a longer display name.
 */
using System.Collections.ObjectModel;

namespace uCongress
{
    public class DaySesionGroup : ObservableCollection<aSession>
    {
        public string LongName { get; set; }

        public DaySesionGroup()
        { }
    }
}
