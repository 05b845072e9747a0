/*
 * Shows a list of contacts fetched from a web service and lets the user view, edit, save and
 * delete each contact's notes. Selecting a list item copies its data and notes into the text boxes
 * and records its position in xCIdx. xNotesUpdated marks unsaved note edits, and selection
 * changes, Close and Back all check it and ask before discarding. Saving posts the notes and
 * copies them into the in-memory contact, while deleting removes the contact on the server and
 * then from the list. The list is fetched once, on the page's first appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace uCongress
{
    public partial class MMListPage : ContentPage
    {
        /// <summary>
        /// Bound as the list view's ItemsSource, so adding or removing entries updates the visible
        /// list directly.
        /// </summary>
        ObservableCollection<aContact> AllContacts;
        /// <summary>
        /// Position in AllContacts of the contact whose text is in the text boxes, or -1 when none
        /// has been shown or the shown one was deleted.
        /// </summary>
        int xCIdx;
        /// <summary>
        /// Set by OnUpdNotes and cleared when another contact is loaded or a save succeeds; the
        /// discard prompts depend on it.
        /// </summary>
        bool xNotesUpdated;
        /// <summary>
        /// True only while the handler puts the previous selection back, so the ItemSelected event
        /// raised by that change is ignored.
        /// </summary>
        bool Reverting;
        /// <summary>
        /// GetMMList appends without clearing, so fetching on every appearance would duplicate
        /// entries.
        /// </summary>
        bool ListLoaded;
        public MMListPage()
		{
			InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            //Setup button colors
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
            {
                // The colour key is the xCode property followed by ".BtColor", and its value is
                // parsed as a hex colour.
                BtDelete.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
                BtSave.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
                BtClose.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
            }
            //Attach handler 
            MMListView.ItemSelected += async (sender, e) =>
            {
                // SelectedItem is null when the selection is cleared, and in that case the text
                // boxes keep their current content.
                if (((ListView)sender).SelectedItem != null && !Reverting)
                {
                    // The prompt is needed only when a contact was shown and its notes were edited
                    // since it was loaded or saved.
                    if (xCIdx != -1 && xNotesUpdated)
                    {
                        var answer = await DisplayAlert("Alert!", Application.Current.Resources["CnDiscardConfirm"].ToString(), "Yes", "No").ConfigureAwait(true);
                        if (!answer)
                        {
                            // Without this guard, the reassignment would raise ItemSelected again
                            // while xNotesUpdated is still true, and the same prompt would appear
                            // again.
                            Reverting = true;
                            ((ListView)sender).SelectedItem = AllContacts[xCIdx];
                            Reverting = false;
                        }
                        else
                        {
                            // On "Yes" the unsaved note text is overwritten by the newly selected
                            // contact's values.
                            TxData.Text = ((aContact)e.SelectedItem).xData;
                            TxNotes.Text = ((aContact)e.SelectedItem).xNotes;
                            xCIdx = AllContacts.IndexOf((aContact)MMListView.SelectedItem);
                            xNotesUpdated = false;
                        }
                    }
                    else
                    {
                        TxData.Text = ((aContact)e.SelectedItem).xData;
                        TxNotes.Text = ((aContact)e.SelectedItem).xNotes;
                        xCIdx = AllContacts.IndexOf((aContact)MMListView.SelectedItem);
                        // The flag is cleared after the text boxes are filled, so the newly loaded
                        // contact starts with no pending edits.
                        xNotesUpdated = false;
                    }
                }
            };
            AllContacts = new ObservableCollection<aContact>();
            MMListView.ItemsSource = AllContacts;
            xCIdx = -1;
            xNotesUpdated = false;
        }

        /// <summary>
        /// Requests all contacts with the xCode and vCode properties as query values and appends
        /// one aContact per xContact element in the XML reply.
        /// </summary>
        async Task GetMMList()
        {
            var client = new HttpClient();
            var url = Application.Current.Resources["WebServiceRootUrl"].ToString() +
                "xMeet/?c=GetAllContacts" +
                "&x=" + Application.Current.Properties["xCode"]?.ToString() +
                "&v=" + Application.Current.Properties["vCode"]?.ToString();
            try
            {
                var response = await client.GetAsync(new Uri(url)).ConfigureAwait(true);
                var responseContent = response.Content;
                string responseString = await responseContent.ReadAsStringAsync().ConfigureAwait(true);
                // The reply "ERROR" or "NODATA" leaves the list as it was and shows no alert.
                if (responseString != null && responseString != "ERROR" && responseString != "NODATA")
                {
                    XDocument xDoc = XDocument.Parse(responseString);
                    if (xDoc != null)
                        foreach (XElement xReg in xDoc.Descendants("xContact"))
                        {
                            // A missing Id attribute or xName, xData or xNotes element throws
                            // here; it is not caught, as only request failures, timeouts and XML
                            // that does not parse are reported through the list alert.
                            int xId = Convert.ToInt32(xReg.Attribute("Id").Value, CultureInfo.CurrentCulture);
                            AllContacts.Add(new aContact
                            {
                                Id = xId,
                                xName = xReg.Element("xName").Value,
                                xData = xReg.Element("xData").Value,
                                xNotes = xReg.Element("xNotes").Value
                            });
                        }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Xml.XmlException)
            {
                // Reached only for request failures, timeouts and unparsable XML. Other exceptions
                // leave the method before the client is disposed.
                await DisplayAlert("Error", Application.Current.Resources["CnNoList"].ToString(), "OK").ConfigureAwait(true);
            }
            client.Dispose();
        }

        /// <summary>
        /// Any call marks the notes as changed. The text is not compared with the saved value.
        /// </summary>
        void OnUpdNotes(object sender, EventArgs e)
        {
            xNotesUpdated = true;
        }

        /// <summary>
        /// Acts on the current list selection rather than xCIdx and asks for confirmation before
        /// sending the DeleteContact request with the contact's Id.
        /// </summary>
        async void cbDelClicked(object sender, EventArgs e)
        {
            var index = AllContacts.IndexOf((aContact)MMListView.SelectedItem);
            if (index != -1)
            {
                var answer = await DisplayAlert("Alert!", Application.Current.Resources["CnDelConfirm"].ToString(), "Yes", "No").ConfigureAwait(true);
                if (answer)
                {
                    var client = new HttpClient();
                    var url = Application.Current.Resources["WebServiceRootUrl"].ToString() +
                        "xMeet/?c=DeleteContact" +
                        "&x=" + Application.Current.Properties["xCode"]?.ToString() +
                        "&v=" + Application.Current.Properties["vCode"]?.ToString() +
                        "&p=" + AllContacts.ElementAt(index).Id.ToString();
                    try
                    {
                        var response = await client.GetAsync(new Uri(url)).ConfigureAwait(true);
                        var responseContent = response.Content;
                        string responseString = await responseContent.ReadAsStringAsync().ConfigureAwait(true);
                        // Any reply other than "ERROR" counts as success. For example, an empty
                        // reply still removes the contact from the list.
                        if (responseString != null && responseString != "ERROR")
                        {
                            // The index was taken before the awaited prompt and request, so it is
                            // used as it stood at that time.
                            AllContacts.RemoveAt(index);
                            // Resetting to -1 keeps the next selection from asking about notes of
                            // the removed contact. The text boxes still show its text.
                            xCIdx = -1;
                            await DisplayAlert("Result", Application.Current.Resources["CnRemoved"].ToString(), "OK").ConfigureAwait(true);
                        }
                    }
                    catch (HttpRequestException)
                    {
                        await DisplayAlert("Error", Application.Current.Resources["CnNoDel"].ToString(), "OK").ConfigureAwait(true);
                    }
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Posts the notes text as a form field named "notes" with the contact's Id in the query.
        /// Only the exact reply "OK" counts as saved.
        /// </summary>
        async void cbSaveClicked(object sender, EventArgs e)
        {
            var index = AllContacts.IndexOf((aContact)MMListView.SelectedItem);
            if (index != -1)
            {
                var client = new HttpClient();
                var url = Application.Current.Resources["WebServiceRootUrl"].ToString() +
                    "xMeet/?c=UpdateContact" +
                    "&x=" + Application.Current.Properties["xCode"]?.ToString() +
                    "&v=" + Application.Current.Properties["vCode"]?.ToString() +
                    "&p=" + AllContacts.ElementAt(index).Id.ToString();
                var pairs = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("notes", TxNotes.Text)
                };
                var content = new FormUrlEncodedContent(pairs);
                try
                {
                    var response = await client.PostAsync(new Uri(url), content).ConfigureAwait(true);
                    var responseContent = response.Content;
                    string responseString = await responseContent.ReadAsStringAsync().ConfigureAwait(true);
                    if (responseString == "OK")
                    {
                        // The in-memory contact gets the saved text, so selecting it again shows
                        // the new notes instead of the notes from the original fetch.
                        AllContacts.ElementAt(index).xNotes = TxNotes.Text;
                        await DisplayAlert("Info", Application.Current.Resources["CnUpdOk"].ToString(), "OK").ConfigureAwait(true);
                        xNotesUpdated = false;
                    }
                    else
                        await DisplayAlert("Error", responseString, "OK").ConfigureAwait(true);
                    responseContent.Dispose();
                    content.Dispose();
                }
                catch (HttpRequestException)
                {
                    await DisplayAlert("Error", Application.Current.Resources["CnNoSave"].ToString(), "OK").ConfigureAwait(true);
                }
                client.Dispose();
            }
        }

        /// <summary>
        /// The override must return synchronously, so the confirmation runs as queued main-thread
        /// work. Returning true stops the default back navigation until the user agrees.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (xNotesUpdated)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert("Alert!", "Discard updated Notes?", "Yes", "No").ConfigureAwait(true);
                    if (answer)
                        await Navigation.PopAsync().ConfigureAwait(true);
                });
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Pops the page directly when there are no edits. Otherwise it pops only after the user
        /// agrees to discard them.
        /// </summary>
        async void cbCloseClicked(object sender, EventArgs e)
        {
            if (xNotesUpdated)
            {
                var answer = await DisplayAlert("Alert!", Application.Current.Resources["CnNtDiscardConfirm"].ToString(), "Yes", "No").ConfigureAwait(true);
                if (answer)
                    await Navigation.PopAsync().ConfigureAwait(true);
            }
            else
                await Navigation.PopAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// OnAppearing runs each time the page becomes visible, and the flag limits the fetch to
        /// the first time.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!ListLoaded)
            {
                await GetMMList().ConfigureAwait(true);
                // The flag is set even when the fetch showed an error alert, so a failed load is
                // not retried on later appearances.
                ListLoaded = true;
            }
        }
    }
}
