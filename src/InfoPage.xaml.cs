/*
 * Builds the list of info sections for the current event from the agenda XML that login caches in
 * the application properties, and opens a detail page for the tapped section. The list is filled
 * once, in the constructor. Only each section's id goes to the detail page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace uCongress
{
    public partial class InfoPage : ContentPage
    {
        /// <summary>
        /// Set as the list's items source, so each item added in the constructor appears as a row.
        /// </summary>
        readonly ObservableCollection<InfoItem> infoMenu = new ObservableCollection<InfoItem>();

        public InfoPage()
        {
            InitializeComponent();

            // Clearing the selection at once stops a row from staying highlighted and lets the
            // same row be tapped again.
            InfoView.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };

            InfoView.ItemTapped += async (sender, e) =>
            {
                InfoItem inItem = (InfoItem)e.Item;
                // Only the section id is passed on, not the title or body already loaded here.
                await Navigation.PushAsync(new InfoItemPage(inItem.iId)).ConfigureAwait(false);
            };

            InfoView.ItemsSource = infoMenu;

            // The key is the current event code plus ".Data", e.g. event code "ABC" reads
            // "ABC.Data", the raw agenda XML that LoginPage stores.
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data")) {
                XDocument xmlIn = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
                if (xmlIn != null) {
                    XElement xmlInfo = xmlIn.Descendants("AppInfo").Descendants("Info").FirstOrDefault();
                    // Falls back to AppInfo itself when it has no Info child, so sections placed
                    // directly under AppInfo still load.
                    if (xmlInfo == null) xmlInfo = xmlIn.Descendants("AppInfo").FirstOrDefault();

                    foreach (XElement xel in xmlInfo.Descendants("section")) {
                        // The id attribute is parsed as an integer, and the title and body come
                        // from the text of the child elements.
                        infoMenu.Add(new InfoItem() {
                            iId = Convert.ToInt32(xel.Attribute("id").Value, System.Globalization.CultureInfo.CurrentCulture),
                            iTitle = xel.Element("title").Value,
                            iBody = xel.Element("body").Value
                        });
                    }
                }
            }
        }
    }
}
