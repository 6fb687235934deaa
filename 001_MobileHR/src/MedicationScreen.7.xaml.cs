using Xamarin.Forms;
using MobileHR.Data;

namespace MobileHR
{
	public partial class MedicationScreen : PatientBaseScreen
	{
		
		public MedicationScreen()
		{
			// Builds the XAML-defined grouped list, including its header and tap handlers.
			InitializeComponent();
		}
	}
}
