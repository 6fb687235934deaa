/*
 * Asks for the fingerprint permission at run time and returns the answer as a Task of bool. Each
 * instance registers itself under a random request code in a static dictionary when it is
 * constructed. OnRequestPermissionsResult, when called with the activity's result, looks up the
 * request by that code and completes its task. If the permission is already granted, a completed
 * true task is returned and no prompt is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace MobileHR.Droid.Helpers
{
    public class FingerprintPermissionRequest
    {
        private static Dictionary<int, FingerprintPermissionRequest> permissionRequests = new Dictionary<int, FingerprintPermissionRequest>();
        private static Random randomNumberGenerator = new Random();

        private int requestCode;
        private TaskCompletionSource<bool> source;

        public FingerprintPermissionRequest()
        {
            // Random.Next returns a non-negative int, and that number is both the dictionary key
            // and the code sent with the request.
            requestCode = randomNumberGenerator.Next();
            permissionRequests[requestCode] = this;
        }

        public Task<bool> CheckAndRequestPermission()
        {
            if (ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.UseFingerprint) ==
                        Permission.Granted)
            {
                return Task.FromResult(true);
            }

            // If we already have one ongoing, throw an exception.
            if (source != null)
            throw new Exception("Permission request already in progress.");

            source = new TaskCompletionSource<bool>();

            ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.UseFingerprint }, requestCode);

            return source.Task;
        }

        public void Cancel()
        {
            source.SetCanceled();
        }

        /// <summary>
        /// The result is true only when the first grant result is Granted. An empty result array
        /// gives false, and unknown codes are ignored. TrySetResult leaves an already completed or
        /// cancelled task as it is.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (permissionRequests.ContainsKey(requestCode))
            {
                var request = permissionRequests[requestCode];

                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    request.source.TrySetResult(true);
                }
                else
                {
                    request.source.TrySetResult(false);
                }
            }
        }
    }
}
