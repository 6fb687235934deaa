/*
 * Provides canned health-record responses instead of live calls. Each public method names one
 * bundled JSON asset file and loads it through LoadTestData. That helper deserializes the file
 * into a Bundle, or into a Binary for the document. The methods take an access token so their
 * signatures match token-based calls, but the token does not change which file is returned.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MobileHR.Data.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileHR.Data
{
    public class MyHealthRecordApiTest
    {
        public async Task<Bundle> GetPatientDetails(string accessToken)
        {
            return await LoadTestData<Bundle>("PatientDetailsTest.json");
        }

        public async Task<Bundle> GetRecordList(string accessToken)
        {
            return await LoadTestData<Bundle>("RelatedPersonTest.json");
        }

        public async Task<Bundle> GetDocumentReference(string accessToken)
        {
            return await LoadTestData<Bundle>("GetDocumentsTest.json");
        }

        public async Task<Binary> GetDocument(string accessToken)
        {
            return await LoadTestData<Binary>("DocumentTest.json");
        }

        public async Task<Bundle> GetAllergy(string accessToken)
        {
            return await LoadTestData<Bundle>("AllergyTest.json");
        }

        public async Task<Bundle> GetPbsItems(string accessToken)
        {
            return await LoadTestData<Bundle>("PBSItemsTest.json");
        }

        public async Task<Bundle> GetMedicationStatement(string accessToken)
        {
            return await LoadTestData<Bundle>("Get_Medication_Statement_Response.json");
        }

        public async Task<Bundle> GetPrescription(string accessToken)
        {
            return await LoadTestData<Bundle>("getMedicationOrderTest.json");
        }

        public async Task<Bundle> GetDispense(string accessToken)
        {
            return await LoadTestData<Bundle>("getDispense.json");
        }

        /// <summary>
        /// The stream comes from the platform IFileManager each time. The using block disposes the
        /// reader once the whole file has been read, and Json.NET then builds the requested type
        /// from the text.
        /// </summary>
        private async Task<T> LoadTestData<T>(string filename)
        {
            var fileManager = DependencyService.Get<IFileManager>();
            using (StreamReader reader = await fileManager.GetAssetFileStream(filename))
            {
                string unparsedJson = await reader.ReadToEndAsync();
                return JsonConvert.DeserializeObject<T>(unparsedJson);
            }
        }
    }
}
