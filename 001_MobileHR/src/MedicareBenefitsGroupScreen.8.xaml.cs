using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {
    }
}
