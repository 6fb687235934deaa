/*
 * Abstract base for per-environment settings: subclasses supply app identity, secret, version, API
 * base and content addresses, while the authorisation scheme, callback URL, scope, user agent and
 * three content feeds are fixed here for every environment. Each fixed content address passes
 * through Address.
 */
using System;

namespace MobileHR.Data
{
    abstract class Constants : IConstants
    {
        public abstract String APP_ID { get; }
        public abstract String SECRET_KEY { get; }

        public abstract String API_BASE_URI { get; }
        public abstract String IMMUNISATION_CONFIGURATION_URI { get; }
        public abstract string DOCUMENT_TYPES_URI { get; }
        public abstract String APP_VERSION { get; }
        public String AUTHORISATION_SCHEME => "Bearer";
        public String CALLBACK_URL => "healthioauth://token";
        public String SCOPE => "https://localhost:8090/pcehr";
        public abstract String RESOURCE_PREFIX { get; }
        public abstract String API_RESPONSE_BASE { get; }
        public String USER_AGENT_NAME => "HealthiApp";
        /// <summary>
        /// Address runs on every read and reads MOBILEHR_SERVER each time, so changing the variable
        /// affects later reads.
        /// </summary>
        public String VERSION_BLACKLIST_URI => Address("https://content.example/Versions.json");
        public String STATIC_MESSAGES_URI => Address("https://content.example/StaticMessagesToUsers.json");
        public String BLOG_ARTICLES_URI => Address("https://blog.content.example/feed/");

        /// <summary>
        /// The setting MOBILEHR_SERVER (e.g. http://127.0.0.1:5080), when set, sends each fixed
        /// address to that server with its path kept. Unset, the address stays as it is.
        /// </summary>
        protected static String Address(String uri)
        {
            var server = Environment.GetEnvironmentVariable("MOBILEHR_SERVER");
            if (String.IsNullOrEmpty(server))
            {
                return uri;
            }
            var path = new Uri(uri).PathAndQuery;
            return server.TrimEnd('/') + (path == "/" ? "" : path);
        }
    }
}
