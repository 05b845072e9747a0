/*
 * Holds one information item: a numeric id, a title and body text, as a plain settable data object
 * with no behaviour of its own.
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
    public class InfoItem
    {
        public int iId { get; set; }
        public string iTitle { get; set; }
        public string iBody { get; set; }
    }
}
