// Stands in for the record system's OAuth endpoints and the myGov sign-in (part of the server that
// also stands in for the content host and the FHIR API). The sign-in approves at once: it sends the
// browser back to redirect_uri with a fresh code. The token endpoint exchanges only codes and refresh
// tokens that it issued itself, each once, and the FHIR API accepts only the access tokens it issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MobileHR.Server
{
    class TokenStore
    {
        const int ACCESS_SECONDS = 3600;
        static readonly TimeSpan CODE_LIFETIME = TimeSpan.FromMinutes(10);
        static readonly TimeSpan REFRESH_LIFETIME = TimeSpan.FromDays(30);

        public class Grant
        {
            public string Kind { get; set; }
            public DateTime Expires { get; set; }
            public string RedirectUri { get; set; }
        }

        readonly string file;
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();

        public TokenStore(string file)
        {
            this.file = file;
            if (file != null && File.Exists(file))
            {
                grants = JsonSerializer.Deserialize<Dictionary<string, Grant>>(File.ReadAllText(file));
            }
        }

        /// <summary>The myGov sign-in: approves and redirects to redirect_uri with a new code.</summary>
        public Reply Authorize(Query query)
        {
            var redirectUri = query.Get("redirect_uri");
            if (string.IsNullOrEmpty(redirectUri))
            {
                return Reply.Text(400, "redirect_uri is required");
            }
            var code = Issue("code", CODE_LIFETIME, redirectUri);
            return new Reply
            {
                Status = 302,
                Location = redirectUri + (redirectUri.Contains('?') ? "&" : "?") + "code=" + code,
                ContentType = "text/plain",
            };
        }

        /// <summary>The token endpoint, for grant_type authorization_code and refresh_token.</summary>
        public Reply Exchange(Query form)
        {
            var grantType = form.Get("grant_type");
            var kind = grantType == "authorization_code" ? "code" : grantType == "refresh_token" ? "refresh" : null;
            if (kind == null)
            {
                return Error("unsupported_grant_type", $"The grant type {grantType} is not supported.");
            }
            var presented = form.Get(kind == "code" ? "code" : "refresh_token") ?? "";
            lock (grants)
            {
                if (!grants.TryGetValue(presented, out var grant) || grant.Kind != kind || grant.Expires < DateTime.UtcNow
                    || (kind == "code" && grant.RedirectUri != form.Get("redirect_uri")))
                {
                    return Error("invalid_grant", "The provided authorization grant or refresh token is invalid, expired or revoked.");
                }
                grants.Remove(presented);
                var accessToken = Issue("access", TimeSpan.FromSeconds(ACCESS_SECONDS), null);
                var refreshToken = Issue("refresh", REFRESH_LIFETIME, null);
                return Reply.Json(200, new JsonObject
                {
                    ["access_token"] = accessToken,
                    ["token_type"] = "Bearer",
                    ["expires_in"] = ACCESS_SECONDS,
                    ["refresh_token"] = refreshToken,
                });
            }
        }

        /// <summary>True for an "Authorization: Bearer ..." header with a live access token.</summary>
        public bool IsAccessToken(string authorization)
        {
            const string scheme = "Bearer ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (grants)
            {
                return grants.TryGetValue(authorization.Substring(scheme.Length).Trim(), out var grant)
                    && grant.Kind == "access" && grant.Expires > DateTime.UtcNow;
            }
        }

        string Issue(string kind, TimeSpan lifetime, string redirectUri)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            lock (grants)
            {
                foreach (var expired in grants.Where(g => g.Value.Expires < DateTime.UtcNow).Select(g => g.Key).ToList())
                {
                    grants.Remove(expired);
                }
                grants[token] = new Grant { Kind = kind, Expires = DateTime.UtcNow + lifetime, RedirectUri = redirectUri };
                if (file != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                    File.WriteAllText(file, JsonSerializer.Serialize(grants));
                }
            }
            return token;
        }

        static Reply Error(string error, string description) =>
            Reply.Json(400, new JsonObject { ["error"] = error, ["error_description"] = description });
    }
}
