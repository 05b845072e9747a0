/*
 * Builds a list of agenda filters from the congress XML cached in application properties, choosing
 * days, tracks or speakers by the style number. Tapping an entry opens AgendaPage with the same
 * style and the entry's id, so what that id means depends on the style. Days and tracks fill a
 * flat list, while speakers fill a grouped list keyed by the first character of their name.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AgendaFilterItem
    {
        /// <summary>
        /// Passed to AgendaPage as text when the entry is tapped; it holds a session-level, track
        /// or speaker id depending on the style.
        /// </summary>
        public int iId { get; set; }
        public string iTitle { get; set; }
        public ImageSource iIcon { get; set; }

        public AgendaFilterItem()
        { }
    }
    /// <summary>
    /// One labelled section of the grouped speaker list, holding consecutive speakers whose names
    /// share a leading character.
    /// </summary>
    public class AgendaFilterGroup : ObservableCollection<AgendaFilterItem>
    {
        public string GroupName { get; set; }

        public AgendaFilterGroup()
        { }
    }
    public partial class AgendaFilterPage : ContentPage
    {
        private ObservableCollection<AgendaFilterGroup> xAgendaFilterGroup { get; set; }
        private ObservableCollection<AgendaFilterItem> xAgendaFilterList = new ObservableCollection<AgendaFilterItem>();

        public AgendaFilterPage(int style)
        {
            InitializeComponent();
            // Clears the selection as soon as it is set so no row stays highlighted; navigation is
            // handled by ItemTapped instead.
            AgendaFilterView.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            AgendaFilterView.ItemTapped += async (sender, e) => { await Navigation.PushAsync(new AgendaPage(style, ((AgendaFilterItem)e.Item).iId.ToString(CultureInfo.CurrentCulture))).ConfigureAwait(true); };

            // The XML lives under a key made from the current xCode value plus ".Data"; if that
            // key is absent the list stays empty.
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
            {
                XDocument doc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
                if (doc != null)
                {
                    switch (style)
                    {
                        case 2:
                            AgendaFilterView.ItemsSource = xAgendaFilterList;
                            foreach (XElement papa in doc.Descendants("Agenda").Descendants("xDay"))
                            {
                                // The id comes from the Id attribute of the first child of the
                                // day's first child element, and the title from the day's dt
                                // attribute.
                                xAgendaFilterList.Add(new AgendaFilterItem { iId = Convert.ToInt32(papa.Descendants().First().Descendants().First().Attribute("Id").Value, CultureInfo.CurrentCulture), iTitle = papa.Attribute("dt").Value, iIcon = ImageSource.FromFile("date.png") });
                            }
                            break;
                        case 3:
                            AgendaFilterView.ItemsSource = xAgendaFilterList;
                            foreach (XElement papa in doc.Descendants("Agenda").Descendants("xDay"))
                            {
                                foreach (XElement child in papa.Descendants("xTrk"))
                                {
                                    int iMatch = Convert.ToInt32(child.Attribute("id").Value, CultureInfo.CurrentCulture);
                                    // A track is listed under every day it runs; this check keeps
                                    // only its first occurrence, so track 5 on days 1 and 2 yields
                                    // one entry.
                                    if (!xAgendaFilterList.Any(x => x.iId == iMatch))
                                    {
                                        xAgendaFilterList.Add(new AgendaFilterItem { iId = Convert.ToInt32(child.Attribute("id").Value, CultureInfo.CurrentCulture), iTitle = child.Attribute("tl").Value, iIcon = ImageSource.FromFile("hall.png") });
                                    }
                                }
                            }
                            break;
                        case 4:
                            AgendaFilterView.IsGroupingEnabled = true;

                            xAgendaFilterGroup = new ObservableCollection<AgendaFilterGroup>();
                            AgendaFilterView.ItemsSource = xAgendaFilterGroup;

                            AgendaFilterGroup tempGroup = null;
                            // Starting from "~" makes the first speaker open a group unless the
                            // name begins with "~".
                            string group = "~";
                            foreach (XElement papa in doc.Descendants("Speakers").Descendants("spk"))
                            {
                                // A new group opens whenever the first character changes, so names
                                // must arrive sorted; Ana, Ben, Alex gives two separate "A"
                                // groups.
                                if (!papa.Element("nm").Value.StartsWith(group, StringComparison.CurrentCulture))
                                {
                                    group = papa.Element("nm").Value.Substring(0, 1);
                                    tempGroup = new AgendaFilterGroup { GroupName = group };
                                    xAgendaFilterGroup.Add(tempGroup);
                                }
                                tempGroup.Add(new AgendaFilterItem { iId = Convert.ToInt32(papa.Attribute("id").Value, CultureInfo.CurrentCulture), iTitle = papa.Element("nm").Value, iIcon = ImageSource.FromFile("ic_person.png") });
                            }
                            break;
                        // Any other style leaves the list without an items source.
                        default:
                            break;
                    }
                }
            }
        }
    }
}
