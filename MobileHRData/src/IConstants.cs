/*
 * Lists the string settings the app reads for its login callback, API and response bases, resource
 * and document lookups, app identification and remote content endpoints. Implementations supply
 * the values.
 */
namespace MobileHR.Data
{
    interface IConstants
    {
        string CALLBACK_URL { get; }
        string API_BASE_URI { get; }
        string RESOURCE_PREFIX { get; }
        string SCOPE { get; }

        string AUTHORISATION_SCHEME { get; }
        string APP_ID { get; }
        string USER_AGENT_NAME { get; }
        string APP_VERSION { get; }

        string DOCUMENT_TYPES_URI { get; }

        string IMMUNISATION_CONFIGURATION_URI { get; }

        string VERSION_BLACKLIST_URI { get; }

        string STATIC_MESSAGES_URI { get; }
        string BLOG_ARTICLES_URI { get; }
        string SECRET_KEY { get; }
        string API_RESPONSE_BASE { get; }
    }
}
