/*
 * Holds one entry of the agenda style menu: a numeric id that the page's tap handler switches on,
 * a display title and an icon file name.
 */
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AgendaStyleItem
    {
        public int iId { get; set; }
        public string iTitle { get; set; }
        public string iIcon { get; set; }
    }
}
