/*
 * Shows a list of six agenda view choices and opens the matching page when one is tapped. The
 * constructor wires the ListView's selection and tap handlers, then binds the ObservableCollection
 * and fills it; items added after binding still appear because the collection is observable. Tap
 * handling depends only on each item's iId: ids 1 and 5 open AgendaPage with that id, 2 to 4 open
 * AgendaFilterPage, and 6 opens AgendaSrchPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;

namespace uCongress
{
    public partial class AgendaStylePage : ContentPage
    {
        //menu item collection
        ObservableCollection<AgendaStyleItem> AgendaStyleMenu = new ObservableCollection<AgendaStyleItem>();
        public AgendaStylePage()
        {
            InitializeComponent();

            AgendaStyleView.ItemSelected += delegate (System.Object sender, SelectedItemChangedEventArgs e)
            {
                //prevent "hover" effect
                ((ListView)sender).SelectedItem = null;
            };
            AgendaStyleView.ItemTapped += async delegate (System.Object sender, ItemTappedEventArgs e)
            {
                AgendaStyleItem item = (AgendaStyleItem)e.Item;
                // An id outside 1 to 6 matches no case, so the tap does nothing.
                switch (item.iId)
                {
                    case 1:                        
                    case 5:
                        await Navigation.PushAsync(new AgendaPage(item.iId, "")).ConfigureAwait(false);
                        break;
                    case 2:
                    case 3:
                    case 4:
                        await Navigation.PushAsync(new AgendaFilterPage(item.iId)).ConfigureAwait(false);
                        break;
                    case 6:
                        await Navigation.PushAsync(new AgendaSrchPage()).ConfigureAwait(false);
                        break;
                }                
            };
            //bind menu list
            AgendaStyleView.ItemsSource = AgendaStyleMenu;
            // The ids set here must match the cases in the tap handler above; a new entry needs a
            // new case there to do anything when tapped.
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 1, iTitle = "Full", iIcon = "aFull.png" });
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 2, iTitle = "Per Day", iIcon = "date.png" });
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 3, iTitle = "Per Room", iIcon = "hall.png" });
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 4, iTitle = "Per Speaker", iIcon = "ic_person.png" });
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 5, iTitle = "My Favorites", iIcon = "aFav.png" });
            AgendaStyleMenu.Add(new AgendaStyleItem() { iId = 6, iTitle = "Search", iIcon = "aSrch.png" });
        }
    }
}
