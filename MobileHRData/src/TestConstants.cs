/*
 * Settings for the vendor test environment: the test API base, a fixed app ID and version, and a
 * secret key rebuilt on each read from two XOR-masked byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MobileHR.Data
{
    class TestConstants : Constants
    {
        const String ALPHA = "ALPHAPLACEHOLDER00000000";

        public override string DOCUMENT_TYPES_URI => Address("https://content.example/DocumentTypesSVT.json");

        public override String API_BASE_URI => Address("https://apinams.ehealthvendortest.health.gov.au");

        public override String API_RESPONSE_BASE => "http://ns.electronichealth.net.au";

        public override String APP_ID => "YOUR_TEST_APP_ID";

        public override String SECRET_KEY
        {
            get
            {
                // The first half is the byte-wise XOR of a decoded base64 value with the decoded
                // ALPHA mask. Zip stops at the shorter array, so this half is as long as the
                // shorter of the two decodes.
                IEnumerable<byte> SCARY_ENCRYPTED =
                    Convert.FromBase64String("SECRETPART1PLACEHOLDER00").Zip(
                        Convert.FromBase64String(ALPHA),
                            (k, m) => (byte)(k ^ m));
                // The second half takes its mask from MobileHR.Data2.TestConstants.BETA, so the
                // two classes must change together.
                IEnumerable<byte> RAD_ENCRYPTED =
                    Convert.FromBase64String("SECRETPART2PLACEHOLDER00").Zip(
                        Convert.FromBase64String(MobileHR.Data2.TestConstants.BETA),
                            (k, m) => (byte)(k ^ m));

                // The first half comes before the second, and the joined bytes are decoded as
                // UTF-8. Byte sequences that are not valid UTF-8 become replacement characters.
                var CRAZY_KEY = SCARY_ENCRYPTED.Concat(RAD_ENCRYPTED).ToArray();
                return Encoding.UTF8.GetString(CRAZY_KEY, 0, CRAZY_KEY.Length);
            }
        }

        public override string APP_VERSION => "3.0.3";

        public override String RESOURCE_PREFIX => "fhir/v2.0.0";

        public override string IMMUNISATION_CONFIGURATION_URI => Address("https://content.example/ImmunisationsSVT.json");
    }
}
