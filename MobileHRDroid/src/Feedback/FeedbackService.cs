/*
 * Registers this class with the Xamarin.Forms dependency service through the assembly attribute,
 * so shared code that looks up IFeedbackService on Android receives this no-op implementation.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Hardware;
using Android.OS;
using Android.Widget;
using Java.IO;
using Java.Util;
using MobileHR.Data;
using Xamarin.Forms;

[assembly: Dependency(typeof(MobileHR.Droid.Feedback.FeedbackService))]
namespace MobileHR.Droid.Feedback
{
    /// <summary>
    /// Every method returns an already completed task and produces no feedback, so callers awaiting
    /// IFeedbackService on Android continue immediately.
    /// </summary>
    class FeedbackService : IFeedbackService
    {
        /// <summary>
        /// Success, warning and failure share one empty body, so callers cannot tell them apart by
        /// any effect.
        /// </summary>
        public Task PerformSuccess()
        {
            return Task.CompletedTask;
        }

        public Task PerformWarning()
        {
            return Task.CompletedTask;
        }

        public Task PerformFailure()
        {
            return Task.CompletedTask;
        }

        public Task PerformSelection()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Task.CompletedTask is one cached finished task, so repeated calls allocate nothing.
        /// </summary>
        public Task PerformLight()
        {
            return Task.CompletedTask;
        }

        public Task PerformMedium()
        {
            return Task.CompletedTask;
        }

        public Task PerformHeavy()
        {
            return Task.CompletedTask;
        }
    }
}
