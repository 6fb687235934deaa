/*
 * Runs token-dependent operations so that each gets a usable access token. Under a single-permit
 * semaphore it checks the token held in memory, refreshes it when it is within 10 seconds of
 * expiry, and updates document types. The operation itself then runs outside the lock. The token
 * is loaded from the credential manager on construction and saved back whenever SetToken replaces
 * it. In the demo environment the login and expiry checks are skipped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MobileHR.Data;

namespace MobileHR
{
    public class Authentication
    {
        /// <summary>
        /// The single permit keeps concurrent callers from refreshing the same token at once. The
        /// finally block releases it on every exit path, including the early returns.
        /// </summary>
        private SemaphoreSlim taskSemaphore = new SemaphoreSlim(1);

        private OAuthToken token;
        private CredentialManager credentialManager;

        public Authentication(CredentialManager credentialManager)
        {
            this.credentialManager = credentialManager;

            token = this.credentialManager.RetreiveOAuthToken();
        }


        public async Task<ServiceResponse<T>> AuthenticatedTask<T>(Func<string, Task<ServiceResponse<T>>> operation)
        {
            try
            {
                await taskSemaphore.WaitAsync();

                if (!App.DataManager.IsDemoEnvironment)
                {
                    if (string.IsNullOrEmpty(token?.AccessToken))
                    {
                        return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "Not currently logged in."));
                    }

                    // For example, with expiry at 12:00:05 and now at 12:00:00, the 5 seconds left
                    // is under 10, so the token is refreshed. An already expired token gives a
                    // negative value and is refreshed too.
                    if ((token.ExpiryTime - DateTime.Now).TotalSeconds < 10)
                    {
                        var response = await App.DataManager.RefreshIndividualAccessToken(token);
                        if (!response.WasSuccess)
                        {
                            return new ServiceResponse<T>(response.Issues);
                        }

                        SetToken(response.Data);
                    }
                }

                //UPDATE DOCUMENT TYPES (done only after we have re-authorised the individual to avoid inducing DIR_ERROR_76006)
                var documentTypeIssue = await App.DataManager.UpdateDocumentTypes();
                if (documentTypeIssue != null)
                {
                    return new ServiceResponse<T>(documentTypeIssue);
                }
            }
            catch (Exception)
            {
                // Any exception from the refresh or the document-type update becomes an error
                // response, and the operation is not run.
                return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "Failed to update My Health Record authorisation.\n\n(You may need to reauthorise the app by updating your myGov login.)"));
            }
            finally
            {
                taskSemaphore.Release();
            }

            // This runs after the permit is released, so several operations can be in flight
            // together. In the demo environment the token may be null, and null is passed.
            var requestResponse = await operation(token?.AccessToken);

            //SERVER TIME AMENDMENT SO THAT WE CAN RE-WORK THE REQUEST IF THE TIMESTAMP ERROR IS FOUND (the app and/or server clock is out-of-sync)
            if (requestResponse.Issues.Any(issue => issue.Diagnostic == "PCEHR_ERROR_9902"))
            {
                // Setting the expiry to now makes the next AuthenticatedTask call refresh the
                // token before retrying.
                token.ExpiryTime = DateTime.Now; //FORCE ATTEMPT TO RE-USE AUTHENTICATED TASK
            }

            return requestResponse;
        }

        public void SetToken(OAuthToken token)
        {
            // ExpiresIn is counted from now: 3600 gives an expiry one hour ahead. The passed-in
            // object itself is modified before it is stored and persisted.
            token.ExpiryTime = DateTime.Now.AddSeconds(token.ExpiresIn);
            this.token = token;

            credentialManager.StoreOAuthToken(token);
        }

        public bool HasAccessToken() => (token?.AccessToken != null);
    }
}
