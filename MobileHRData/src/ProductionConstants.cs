/*
 * Supplies the production server's settings for the abstract Constants base: the API base, app id,
 * version and content feed addresses, which go through Address so MOBILEHR_SERVER can redirect
 * them. The key is rebuilt on every read from two XOR-combined byte halves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MobileHR.Data
{
    class ProductionConstants : Constants
    {
        const String ALPHA = "ALPHAPLACEHOLDER00000000";

        public override string DOCUMENT_TYPES_URI => Address("https://content.example/DocumentTypes.json");

        public override String API_BASE_URI => Address("https://apinams.ehealth.gov.au");

        public override String API_RESPONSE_BASE => "http://ns.electronichealth.net.au";

        public override String APP_ID => "YOUR_PRODUCTION_APP_ID";

        public override String SECRET_KEY
        {
            get
            {
                // Same two-half XOR scheme as the test settings; each base64 pair must decode to
                // matching lengths or the extra bytes are dropped.
                IEnumerable<byte> SCARY_ENCRYPTED =
                    Convert.FromBase64String("SECRETPART1PLACEHOLDER00").Zip(
                        Convert.FromBase64String(ALPHA),
                            (k, m) => (byte)(k ^ m));
                // The second mask is BETA from MobileHR.Data2.ProductionConstants, so changing
                // that constant changes this key.
                IEnumerable<byte> RAD_ENCRYPTED =
                    Convert.FromBase64String("SECRETPART2PLACEHOLDER00").Zip(
                        Convert.FromBase64String(MobileHR.Data2.ProductionConstants.BETA),
                            (k, m) => (byte)(k ^ m));

                // ToArray runs both lazy Zips, first half before second.
                var CRAZY_KEY = SCARY_ENCRYPTED.Concat(RAD_ENCRYPTED).ToArray();
                return Encoding.UTF8.GetString(CRAZY_KEY, 0, CRAZY_KEY.Length);
            }
        }

        public override String APP_VERSION => "4.0.0";

        public override String RESOURCE_PREFIX => "fhir/v2.0.0";

        public override string IMMUNISATION_CONFIGURATION_URI => Address("https://content.example/Immunisations.json");
    }
}
