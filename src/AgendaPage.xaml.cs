/*
 * Builds a day-grouped session list from agenda XML cached in the application properties under the
 * key formed from the "xCode" property plus ".Data", and filters it by the style passed to the
 * constructor. The saved favorite ids are loaded first, because every filter marks each session's
 * IsFav flag from them, and the style 5 filter keeps only those ids. A 180-second timer then
 * refreshes each session's IsActive flag, from a web service when the device has network access
 * and from the clock when it has none. Tapping a row opens SessionPage and subscribes to its
 * "AddFav" and "DelFav" messages. Those messages change the favorite flag, schedule or cancel a
 * local notification, and save the favorite list back to the properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

using Plugin.LocalNotifications;

namespace uCongress
{
    public partial class AgendaPage : ContentPage
    {
        /// <summary>
        /// Bound as the list's ItemsSource, so each day group added here shows up through
        /// collection change notifications. Each group holds one day's sessions, and the timer
        /// reads and writes the sessions inside them.
        /// </summary>
        private ObservableCollection<DaySesionGroup> AllGroupedSessions { get; set; }
        /// <summary>
        /// Favorite session ids, kept in the order they were saved or added. It must be filled
        /// before GetAgendaXML runs, since every filter reads it.
        /// </summary>
        private List<int> AllFavSessions;
        /// <summary>
        /// Gates the timer's work. OnAppearing sets it, OnDisappearing clears it, and the
        /// constructor sets it before the timer starts.
        /// </summary>
        bool sTimerOn;
        /// <summary>
        /// Earliest start and latest end over every session loaded into the list, and the timer
        /// does work only between them. default(DateTime) means that no session has been loaded
        /// yet. If the filter loads nothing, both stay at that default, so no time falls strictly
        /// between them and the timer never does any work.
        /// </summary>
        DateTime MinStHour;
        DateTime MaxEndHour;

        /// <summary>
        /// The style chooses the filter, and extra is its argument. Styles 1 and 5 show all
        /// sessions or only favorites and ignore extra. Style 2 shows the day holding the session
        /// whose Id equals extra. Style 3 shows one track id, style 4 one speaker id, and style 6
        /// takes extra as search text.
        /// </summary>
        public AgendaPage(int style, string extra)
        {
            InitializeComponent();

            AllGroupedSessions = new ObservableCollection<DaySesionGroup>();
            // Clearing the selection keeps no row highlighted. Opening a session is left to
            // ItemTapped, which still fires when the same row is tapped again.
            AgendaView.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            AgendaView.ItemTapped += Agenda_ItemTapped;
            // The collection is bound before it is filled, so the list picks up each day group as
            // GetAgendaXML adds it.
            AgendaView.ItemsSource = AllGroupedSessions;

            // This runs before GetAgendaXML because that method reads AllFavSessions while it
            // builds each session.
            GetFavSessionList();
            GetAgendaXML(style, extra);

            sTimerOn = true;
            // The first tick comes 180 seconds after construction, so no IsActive flag is set
            // until then.
            Device.StartTimer(TimeSpan.FromSeconds(180), () =>
            {
                if (sTimerOn)
                {
                    // The time is taken once per tick and reused by the offline branch, which runs
                    // later on the main thread.
                    DateTime crntTime = DateTime.Now;
                    // The bounds are full dates and times, so the window also covers the hours
                    // between days. For sessions from 09:00 to 17:30 on one day, a tick at 12:00
                    // refreshes the flags and a tick at 18:00 does nothing.
                    if (crntTime > MinStHour && crntTime < MaxEndHour)
                    {
                        // The work runs on a pool thread, and the timer callback returns straight
                        // away. A slow request does not hold up the timer; the next tick fires 180
                        // seconds later no matter how long this takes. The flags are set on the main
                        // thread, since the list shows them.
                        Task.Run(async () =>
                        {
                            // Without network access, a session counts as active when the clock
                            // falls inside its own hours, rather than when the server lists it.
                            if (Connectivity.NetworkAccess != NetworkAccess.None)
                            {
                                using HttpClient httpClient = new HttpClient();
                                // Only HttpRequestException is caught here. When it is thrown, the
                                // flags keep their previous values until a later tick succeeds.
                                try
                                {
                                    // The request URL is the "WebServiceRootUrl" resource followed
                                    // by a fixed path, with the "xCode" property as the x query
                                    // value.
                                    string sUrlPath = ((string)Application.Current.Resources["WebServiceRootUrl"] + "xAgenda/ActSession.asp?x=" + Application.Current.Properties["xCode"]);
                                    // ConfigureAwait(false) resumes on a pool thread. That is why
                                    // the flag updates further down are sent back to the main
                                    // thread.
                                    HttpResponseMessage response = await httpClient.GetAsync(new Uri(sUrlPath)).ConfigureAwait(false);

                                    // The body is read whatever the status code is. A body that
                                    // lacks the expected prefix changes nothing.
                                    string responseStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                                    // Got some response. Data could beine. Try to decode it
                                    if (responseStr.StartsWith("ACTIVESESSIONS:", StringComparison.Ordinal))
                                    {
                                        // 15 is the length of "ACTIVESESSIONS:", so this is the
                                        // comma-separated id list that follows the prefix. An
                                        // empty list clears every IsActive flag.
                                        string sessions = responseStr.Substring(15);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            foreach (DaySesionGroup DayGroup in AllGroupedSessions)
                                            {
                                                foreach (aSession item in DayGroup)
                                                {
                                                    // Wrapping both the list and the id in commas
                                                    // matches whole ids only. For sessions "3,12", the
                                                    // text searched is ",3,12,". Id 1 looks for ",1,"
                                                    // and is not found, while id 12 finds ",12,". An id
                                                    // is formatted in the current culture, so the
                                                    // server's ids must be plain digits.
                                                    if (("," + sessions + ",").IndexOf("," + item.Id.ToString(CultureInfo.CurrentCulture) + ",", StringComparison.Ordinal) != -1)
                                                    {
                                                        item.IsActive = true;
                                                    }
                                                    else
                                                    {
                                                        item.IsActive = false;
                                                    }
                                                }
                                            }
                                        });
                                    }
                                }
                                catch (HttpRequestException) { }
                            }
                            else
                            {
                                // No Connectivity
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    foreach (DaySesionGroup DayGroup in AllGroupedSessions)
                                    {
                                        foreach (aSession item in DayGroup)
                                        {
                                            // Both bounds are strict. A session from 10:00 to
                                            // 11:00 is inactive at exactly 10:00 and exactly
                                            // 11:00, and active at 10:30.
                                            if ((crntTime > item.StHour) && (crntTime < item.EndHour))
                                            {
                                                item.IsActive = true;
                                            }
                                            else
                                            {
                                                item.IsActive = false;
                                            }
                                        }
                                    }
                                });
                            }
                        });
                    }
                }

                // Device.StartTimer repeats while the callback returns true. While another page
                // covers this one, OnDisappearing has cleared sTimerOn and ticks do nothing until
                // OnAppearing sets it again; once the page is popped, the timer stops on its next tick.
                return Parent != null; // True = Repeat again, False = Stop the timer
            });
        }

        /// <summary>
        /// Reads the agenda cached in the properties. The XML it expects has Agenda/xDay (dt), then
        /// xTrk (id, tl), then xSes (Id, sh, eh, with sTl and sDt elements). It also has
        /// Speakers/spk (id, with nm and ss elements). When the cached key is missing, the method
        /// returns with the list empty and shows no alert.
        /// </summary>
        private void GetAgendaXML(int style, string extra)
        {
            // Read XML File
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"].ToString() + ".Data"))
            {
                // Parse throws on text that is not well-formed XML, and that exception leaves the
                // constructor.
                XDocument xmlDoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"].ToString() + ".Data"].ToString());
                if (xmlDoc != null)
                {
                    // Any style not handled below adds no groups, and the list stays empty.
                    switch (style)
                    {
                        case 1:     // Regular
                        case 5:     // My Agenda
                            // Every xDay becomes a group, even when the filter leaves it with no
                            // sessions. In style 5, a day without favorites therefore shows as an
                            // empty group.
                            var xDay = from nm in xmlDoc.Descendants("Agenda").Descendants("xDay") select nm;
                            foreach (XElement xD in xDay)
                            {
                                DaySesionGroup dayGrop = new DaySesionGroup();
                                dayGrop.LongName = xD.Attribute("dt").Value;
                                var TrackList = from d in xD.Descendants("xTrk") select d;
                                foreach (XElement xT in TrackList)
                                {
                                    var Sessions = from d in xT.Descendants("xSes") select d;
                                    foreach (XElement xS in Sessions)
                                    {
                                        // Convert.ToInt32 throws if an Id attribute is not numeric
                                        // in the current culture.
                                        int ThisSessionId = Convert.ToInt32(xS.Attribute("Id").Value, CultureInfo.CurrentCulture);
                                        if(style == 5)
                                        {
                                            // Is this a favorite session?
                                            if (!AllFavSessions.Contains(ThisSessionId))
                                            {
                                                // No favorites - skip this one
                                                continue;
                                            }
                                        }
                                        // The sh and eh values are parsed with the device's
                                        // current culture, so the cached text must be in a format
                                        // that culture accepts.
                                        var dtStHour = Convert.ToDateTime(xS.Attribute("sh").Value, CultureInfo.CurrentCulture);
                                        var dtEndHour = Convert.ToDateTime(xS.Attribute("eh").Value, CultureInfo.CurrentCulture);
                                        // MinStHour and MaxEndHour are set by the first loaded
                                        // session and then widened, so they span every loaded
                                        // session of every day.
                                        if (MinStHour != default(DateTime))
                                        {
                                            if (MinStHour > dtStHour)
                                            {
                                                MinStHour = dtStHour;
                                            }
                                            if (MaxEndHour < dtEndHour)
                                            {
                                                MaxEndHour = dtEndHour;
                                            }
                                        }
                                        else
                                        {
                                            MinStHour = dtStHour;
                                            MaxEndHour = dtEndHour;
                                        }
                                        // IsFav holds "True" or "False" as text, because
                                        // bool.ToString ignores the format provider.
                                        // MakeSessionFavorite writes the same form.
                                        dayGrop.Add(new aSession
                                        {
                                            Id = ThisSessionId,
                                            Title = xS.Element("sTl").Value,
                                            Date = xD.Attribute("dt").Value,
                                            StHour = dtStHour,
                                            EndHour = dtEndHour,
                                            Track = xT.Attribute("tl").Value,
                                            IsFav = AllFavSessions.Contains(ThisSessionId).ToString(CultureInfo.CurrentCulture)
                                        });
                                    }
                                }
                                // Add day to session list
                                AllGroupedSessions.Add(dayGrop);
                            }
                            break;
                        case 2:     // Sessions
                            // The Id attribute is compared as exact text with extra, so "07" does
                            // not match "7".
                            var Sess = from nm in xmlDoc.Descendants("Agenda").Descendants("xDay").Descendants("xTrk").Descendants("xSes") where (string)nm.Attribute("Id") == extra select nm;
                            // Parent.Parent steps from xSes to xTrk to xDay, so the session must
                            // sit directly inside a track that sits directly inside a day. extra
                            // must name a session that exists in the agenda.
                            var xWantedDay = Sess.FirstOrDefault().Parent.Parent;
                            DaySesionGroup dayGrop2 = new DaySesionGroup();
                            dayGrop2.LongName = xWantedDay.Attribute("dt").Value;
                            var TrackList2 = from d in xWantedDay.Descendants("xTrk") select d;
                            foreach (XElement xT in TrackList2)
                            {
                                var Sessions = from d in xT.Descendants("xSes") select d;
                                foreach (XElement xS in Sessions)
                                {
                                    int ThisSessionId = Convert.ToInt32(xS.Attribute("Id").Value, CultureInfo.CurrentCulture);
                                    var dtStHour = Convert.ToDateTime(xS.Attribute("sh").Value, CultureInfo.CurrentCulture);
                                    var dtEndHour = Convert.ToDateTime(xS.Attribute("eh").Value, CultureInfo.CurrentCulture);

                                    // This case builds a single group, so the count tells whether
                                    // this is the first session. MinStHour and MaxEndHour then
                                    // span only that day.
                                    if (dayGrop2.Count > 0)
                                    {
                                        if (MinStHour > dtStHour)
                                        {
                                            MinStHour = dtStHour;
                                        }
                                        if (MaxEndHour < dtEndHour)
                                        {
                                            MaxEndHour = dtEndHour;
                                        }
                                    }
                                    else
                                    {
                                        MinStHour = dtStHour;
                                        MaxEndHour = dtEndHour;
                                    }
                                    dayGrop2.Add(new aSession
                                    {
                                        Id = ThisSessionId,
                                        Title = xS.Element("sTl").Value,
                                        Date = xWantedDay.Attribute("dt").Value,
                                        StHour = dtStHour,
                                        EndHour = dtEndHour,
                                        Track = xT.Attribute("tl").Value,
                                        IsFav = AllFavSessions.Contains(ThisSessionId).ToString(CultureInfo.CurrentCulture)
                                    });
                                }
                            }
                            // Add day to session list
                            AllGroupedSessions.Add(dayGrop2);
                            break;
                        case 3:     // By Track
                            var xDayByTrack = from nm in xmlDoc.Descendants("Agenda").Descendants("xDay") select nm;
                            foreach (XElement xD in xDayByTrack)
                            {
                                DaySesionGroup dayGrop = new DaySesionGroup();
                                dayGrop.LongName = xD.Attribute("dt").Value;
                                var TrackList = from d in xD.Descendants("xTrk") select d;
                                foreach (XElement xT in TrackList)
                                {
                                    // Tracks match on their lowercase "id" attribute, while
                                    // sessions use "Id". Every day is still added as a group, so
                                    // days without this track show empty.
                                    if (xT.Attribute("id").Value == extra)
                                    {
                                        var Sessions = from d in xT.Descendants("xSes") select d;
                                        foreach (XElement xS in Sessions)
                                        {
                                            int ThisSessionId = Convert.ToInt32(xS.Attribute("Id").Value, CultureInfo.CurrentCulture);
                                            var dtStHour = Convert.ToDateTime(xS.Attribute("sh").Value, CultureInfo.CurrentCulture);
                                            var dtEndHour = Convert.ToDateTime(xS.Attribute("eh").Value, CultureInfo.CurrentCulture);
                                            if (MinStHour != default(DateTime))
                                            {
                                                if (MinStHour > dtStHour)
                                                {
                                                    MinStHour = dtStHour;
                                                }
                                                if (MaxEndHour < dtEndHour)
                                                {
                                                    MaxEndHour = dtEndHour;
                                                }
                                            }
                                            else
                                            {
                                                MinStHour = dtStHour;
                                                MaxEndHour = dtEndHour;
                                            }
                                            dayGrop.Add(new aSession
                                            {
                                                Id = ThisSessionId,
                                                Title = xS.Element("sTl").Value,
                                                Date = xD.Attribute("dt").Value,
                                                StHour = dtStHour,
                                                EndHour = dtEndHour,
                                                Track = xT.Attribute("tl").Value,
                                                IsFav = AllFavSessions.Contains(ThisSessionId).ToString(CultureInfo.CurrentCulture)
                                            });
                                        }
                                    }
                                }
                                // Add day to session list
                                AllGroupedSessions.Add(dayGrop);
                            }
                            break;
                        case 4:     // Speaker
                            // Takes the speaker whose id equals extra. That speaker's ss element
                            // holds a comma-separated list of session ids, so extra must name an
                            // existing speaker.
                            var xSp = from s in xmlDoc.Descendants("Speakers").Descendants("spk") where s.Attribute("id").Value == extra select s;
                            string sSes = xSp.FirstOrDefault().Element("ss").Value;

                            var xDaySp = from nm in xmlDoc.Descendants("Agenda").Descendants("xDay") select nm;
                            foreach (XElement xD in xDaySp)
                            {
                                DaySesionGroup dayGrop = new DaySesionGroup();
                                dayGrop.LongName = xD.Attribute("dt").Value;
                                var TrackList = from d in xD.Descendants("xTrk") select d;
                                foreach (XElement xT in TrackList)
                                {
                                    var Sessions = from d in xT.Descendants("xSes") select d;
                                    foreach (XElement xS in Sessions)
                                    {
                                        int ThisSessionId = Convert.ToInt32(xS.Attribute("Id").Value, CultureInfo.CurrentCulture);
                                        // The same comma wrapping as the timer uses. With ss
                                        // "4,15", session 5 looks for ",5," in ",4,15," and is
                                        // skipped, while session 15 matches.
                                        if (("," + sSes + ",").Contains("," + ThisSessionId.ToString(CultureInfo.CurrentCulture) + ",", StringComparison.CurrentCulture))
                                        {
                                            var dtStHour = Convert.ToDateTime(xS.Attribute("sh").Value, CultureInfo.CurrentCulture);
                                            var dtEndHour = Convert.ToDateTime(xS.Attribute("eh").Value, CultureInfo.CurrentCulture);
                                            if (MinStHour != default(DateTime))
                                            {
                                                if (MinStHour > dtStHour)
                                                {
                                                    MinStHour = dtStHour;
                                                }
                                                if (MaxEndHour < dtEndHour)
                                                {
                                                    MaxEndHour = dtEndHour;
                                                }
                                            }
                                            else
                                            {
                                                MinStHour = dtStHour;
                                                MaxEndHour = dtEndHour;
                                            }
                                            dayGrop.Add(new aSession
                                            {
                                                Id = ThisSessionId,
                                                Title = xS.Element("sTl").Value,
                                                Date = xD.Attribute("dt").Value,
                                                StHour = dtStHour,
                                                EndHour = dtEndHour,
                                                Track = xT.Attribute("tl").Value,
                                                IsFav = AllFavSessions.Contains(ThisSessionId).ToString(CultureInfo.CurrentCulture)
                                            });
                                        }
                                    }
                                }
                                // Add day to session list
                                AllGroupedSessions.Add(dayGrop);
                            }
                            break;
                        case 6:     // Search
                            string sSesAr = "";
                            // Both sides are lowercased, so the name match ignores case. Only the
                            // first speaker that matches supplies session ids. Other matching
                            // speakers count only if the search text also appears in a session's
                            // title or sDt.
                            var xSpAr = from s in xmlDoc.Descendants("Speakers").Descendants("spk") where s.Element("nm").Value.ToLower(CultureInfo.CurrentCulture).Contains(extra.ToLower(CultureInfo.CurrentCulture), StringComparison.CurrentCulture) select s;
                            // When no speaker matches, sSesAr stays empty, so the wrapped list
                            // ",," matches no id. Sessions can then match only on their text.
                            if (xSpAr.Any())
                            {
                                sSesAr = xSpAr.FirstOrDefault().Element("ss").Value;
                            }

                            var xDayAr = from nm in xmlDoc.Descendants("Agenda").Descendants("xDay") select nm;
                            foreach (XElement xD in xDayAr)
                            {
                                DaySesionGroup dayGrop = new DaySesionGroup();
                                dayGrop.LongName = xD.Attribute("dt").Value;
                                var TrackList = from d in xD.Descendants("xTrk") select d;
                                foreach (XElement xT in TrackList)
                                {
                                    var Sessions = from d in xT.Descendants("xSes") select d;
                                    foreach (XElement xS in Sessions)
                                    {
                                        int ThisSessionId = Convert.ToInt32(xS.Attribute("Id").Value, CultureInfo.CurrentCulture);
                                        // A session is kept if it belongs to the matched speaker,
                                        // or if its title or its sDt text contains the search
                                        // text. An empty search text is contained in every string,
                                        // so every session is kept.
                                        if (("," + sSesAr + ",").Contains("," + ThisSessionId.ToString(CultureInfo.CurrentCulture) + ",", StringComparison.CurrentCulture)
                                            || xS.Element("sTl").Value.ToLower(CultureInfo.CurrentCulture).Contains(extra.ToLower(CultureInfo.CurrentCulture), StringComparison.CurrentCulture)
                                            || xS.Element("sDt").Value.ToLower(CultureInfo.CurrentCulture).Contains(extra.ToLower(CultureInfo.CurrentCulture), StringComparison.CurrentCulture))
                                        {
                                            var dtStHour = Convert.ToDateTime(xS.Attribute("sh").Value, CultureInfo.CurrentCulture);
                                            var dtEndHour = Convert.ToDateTime(xS.Attribute("eh").Value, CultureInfo.CurrentCulture);
                                            if (MinStHour != default(DateTime))
                                            {
                                                if (MinStHour > dtStHour)
                                                {
                                                    MinStHour = dtStHour;
                                                }
                                                if (MaxEndHour < dtEndHour)
                                                {
                                                    MaxEndHour = dtEndHour;
                                                }
                                            }
                                            else
                                            {
                                                MinStHour = dtStHour;
                                                MaxEndHour = dtEndHour;
                                            }
                                            dayGrop.Add(new aSession
                                            {
                                                Id = ThisSessionId,
                                                Title = xS.Element("sTl").Value,
                                                Date = xD.Attribute("dt").Value,
                                                StHour = dtStHour,
                                                EndHour = dtEndHour,
                                                Track = xT.Attribute("tl").Value,
                                                IsFav = AllFavSessions.Contains(ThisSessionId).ToString(CultureInfo.CurrentCulture)
                                            });
                                        }
                                    }
                                }
                                // Add day to session list
                                AllGroupedSessions.Add(dayGrop);
                            }
                            break;
                    } // End Swich
                }
                else
                {
                    // The alert is not awaited, so construction carries on while it is shown.
                    DisplayAlert("Error", Application.Current.Resources["AgendaError"].ToString(), "OK");
                }
            }
        }

        /// <summary>
        /// Finds the first group that holds the session id and sets that session's IsFav text. It
        /// adds the id to the list or removes it, and schedules or cancels the notification. It
        /// then saves the whole favorite list, even when no group held the id. It is called from
        /// the "AddFav" and "DelFav" message handlers.
        /// </summary>
        private async Task MakeSessionFavorite(int sId, bool bFav)
        {
            foreach(DaySesionGroup Group in AllGroupedSessions)
            {
                // The loop stops at the first group that holds the id, so the code treats ids as
                // unique across days.
                var aSes = Group.FirstOrDefault(item => item.Id == sId);
                if(aSes != null)
                {
                    aSes.IsFav = bFav.ToString(CultureInfo.CurrentCulture);
                    if (bFav)
                    {
                        // The session id is also the notification id, which lets Cancel(sId) below
                        // remove exactly this reminder. For a session at 10:00, the reminder is
                        // set for 09:55. A session that has already started gets no reminder.
                        AllFavSessions.Add(sId);

                        // Check if it's in the past
                        if (aSes.StHour > DateTime.Now)
                        {
                            // Setup notification 5 minutes before session starts
                            CrossLocalNotifications.Current.Show("Session Starting in 5 min", aSes.Title, sId, aSes.StHour.AddMinutes(-5));
                        }
                    }
                    else
                    {
                        // Removes only the first occurrence of the id. A missing id is skipped,
                        // and the notification is cancelled either way.
                        int iId = AllFavSessions.IndexOf(sId);
                        if (iId != -1)
                        {
                            AllFavSessions.RemoveAt(iId);
                        }

                        CrossLocalNotifications.Current.Cancel(sId);
                    }
                    break;
                }
            }

            // The ids are joined with commas, for example [3, 12] becomes "3,12". That is the
            // format GetFavSessionList splits and parses back.
            Application.Current.Properties[Application.Current.Properties["xCode"].ToString() + ".Favorites"] = string.Join(",", AllFavSessions.ConvertAll(x=>x.ToString(CultureInfo.CurrentCulture)).ToArray());
            // The save writes the properties to storage, so the favorites outlast the app.
            await Application.Current.SavePropertiesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An empty or missing stored value gives an empty list. Any entry that is not an integer
        /// makes int.Parse throw a FormatException, which leaves the constructor.
        /// </summary>
        private void GetFavSessionList()
        {
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"].ToString() + ".Favorites"))
            {
                string FavArray = Application.Current.Properties[Application.Current.Properties["xCode"].ToString() + ".Favorites"].ToString();
                if (!string.IsNullOrEmpty(FavArray))
                {
                    AllFavSessions = FavArray.Split(',').Select(int.Parse).ToList();
                }
                else
                {
                    AllFavSessions = new List<int>();
                }
            }
            else
            {
                AllFavSessions = new List<int>();
            }
        }

        /// <summary>
        /// Gives SessionPage the starting favorite state of the tapped session.
        /// </summary>
        public bool IsFav(int sId)
        {
            return AllFavSessions.Contains(sId);
        }

        #region Events
        /// <summary>
        /// Turning the flag back on lets the still-running timer resume work on its next tick.
        /// </summary>
        protected override void OnAppearing()
        {
            sTimerOn = true;
            base.OnAppearing();
        }

        /// <summary>
        /// Pauses the timer's work while another page covers this one, without stopping the timer
        /// itself.
        /// </summary>
        protected override void OnDisappearing()
        {
            sTimerOn = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Subscribes to the session page's favorite messages, then opens that page for the tapped
        /// session. The messages carry the session id as a string.
        /// </summary>
        private async void Agenda_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Unsubscribing before each subscribe keeps exactly one handler per message, however
            // many rows are tapped. The subscriptions stay in place after SessionPage closes.
            MessagingCenter.Unsubscribe<SessionPage, string>(this, "AddFav");
            MessagingCenter.Subscribe<SessionPage, string>(this, "AddFav", async (msgSender, arg) =>
            {
                await MakeSessionFavorite(Convert.ToInt32(arg, CultureInfo.CurrentCulture), true).ConfigureAwait(false);
            });
            MessagingCenter.Unsubscribe<SessionPage, string>(this, "DelFav");
            MessagingCenter.Subscribe<SessionPage, string>(this, "DelFav", async (msgSender, arg) =>
            {
                await MakeSessionFavorite(Convert.ToInt32(arg, CultureInfo.CurrentCulture), false).ConfigureAwait(false);
            });

            // ConfigureAwait(true) keeps whatever follows the navigation on the UI context.
            await Navigation.PushAsync(new SessionPage(((aSession)e.Item).Id, IsFav(((aSession)e.Item).Id))).ConfigureAwait(true);
        }
        #endregion Events
    }
}
