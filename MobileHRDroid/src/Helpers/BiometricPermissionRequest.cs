/*
 * Requests the USE_BIOMETRIC runtime permission and turns the answer into an awaitable bool. Each
 * instance registers itself in a static dictionary under a random request code. The activity's
 * permission-result handler must forward to OnRequestPermissionsResult, which looks the instance
 * up by code and completes its task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content.PM;
using Android.Runtime;

using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace MobileHR.Droid.Helpers
{
    public class BiometricPermissionRequest
    {
        private static Dictionary<int, BiometricPermissionRequest> permissionRequests = new Dictionary<int, BiometricPermissionRequest>();
        private static Random randomNumberGenerator = new Random();

        private int requestCode;
        private TaskCompletionSource<bool> source;

        public BiometricPermissionRequest()
        {
            // Next(65535) yields 0 to 65534, inside the 16-bit range Android allows for permission
            // request codes.
            requestCode = randomNumberGenerator.Next(65535);
            permissionRequests[requestCode] = this;
        }

        /// <summary>
        /// Completes with true at once when the permission is held. Otherwise it completes with the
        /// user's answer, which OnRequestPermissionsResult sets on source.
        /// </summary>
        public Task<bool> CheckAndRequestPermission()
        {
            if (ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.UseBiometric) == Permission.Granted)
                return Task.FromResult(true);

            // source is never cleared, so each instance asks at most once. Later calls throw
            // unless the permission has since been granted.
            if (source != null)
                throw new Exception("Permission request already in progress.");

            source = new TaskCompletionSource<bool>();

            ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.UseBiometric }, requestCode);

            return source.Task;
        }

        /// <summary>
        /// Awaiting callers then get a TaskCanceledException. SetCanceled throws if no request was
        /// started or the task has already completed.
        /// </summary>
        public void Cancel()
        {
            source.SetCanceled();
        }

        /// <summary>
        /// Codes not in the dictionary are ignored. Only the first result is read because one
        /// permission is requested. TrySetResult lets a result that arrives after Cancel pass
        /// without throwing.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (permissionRequests.ContainsKey(requestCode))
            {
                var request = permissionRequests[requestCode];

                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    request.source.TrySetResult(true);
                else
                    request.source.TrySetResult(false);
            }
        }
    }
}
