/*
 * Demo environment settings, where the document types, immunisation configuration and API base all
 * go through Address. The app ID, secret key and app version are left empty.
 */
using System;

namespace MobileHR.Data
{
    class DemoConstants : Constants
    {
        public override string DOCUMENT_TYPES_URI => Address("https://content.example/DocumentTypesSVT.json");

        public override String API_BASE_URI => Address("https://content.example/DemoData");

        public override String API_RESPONSE_BASE => "http://ns.electronichealth.net.au";

        public override String APP_ID => string.Empty;

        public override String SECRET_KEY => string.Empty;

        public override String APP_VERSION => string.Empty;

        public override String RESOURCE_PREFIX => "fhir/v2.0.0";

        public override string IMMUNISATION_CONFIGURATION_URI => Address("https://content.example/ImmunisationsSVT.json");
    }
}
