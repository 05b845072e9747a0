/*
 * Plain data holder for one contact: a numeric Id and name, data and notes strings.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;


namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class aContact
    {
        public int Id { get; set; }
        public string xName { get; set; }
        public string xData { get; set; }
        public string xNotes { get; set; }
    }
}
