/*
 * Shared base page: each instance binds to itself, opens as an iOS page sheet, and sends an
 * analytics event named after its concrete type whenever it appears. Async work passed through
 * SingleRunAsync or CatchExceptions is guarded, so an exception shows a generic alert on the main
 * thread and is reported to crash tracking instead of propagating. DisplayIssues turns issues into
 * IssueTemplate views on the main thread, optionally with a retry that goes through the same
 * guard. Size changes feed SetInsets, which picks among six empty virtual hooks by orientation,
 * idiom and platform for subclasses to override.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileHR.Data;
using MobileHR.Model;
using MobileHR.Template;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class BaseScreen : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Concrete subclass name, used as the analytics event name.
        /// </summary>
        protected string InternalPageName;
        /// <summary>
        /// Set and cleared by SingleRunAsync; calls made while it is true return at once without
        /// running their operation.
        /// </summary>
        bool isRunning;

        /// <summary>
        /// Last size seen by OnSizeAllocated; both start at 0, so any first allocation with a
        /// nonzero side counts as a change.
        /// </summary>
        public double pagewidth;
        public double pageheight;

        public Settings Settings => Settings.Current;

        public BaseScreen()
        {
            InternalPageName = GetType().Name;

            // Set before InitializeComponent so XAML bindings resolve against this page, such as
            // the Settings property.
            BindingContext = this;

            InitializeComponent();

            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.PageSheet);
        }

        /// <summary>
        /// The 100 ms delay keeps the flag set slightly after the operation finishes, so a second
        /// tap arriving just then is also dropped.
        /// </summary>
        protected async Task SingleRunAsync(Func<Task> operation)
        {
            if (isRunning)
                return;

            isRunning = true;
            await CatchExceptions(operation);
            await Task.Delay(100);
            isRunning = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reapplies the hooks using the orientation last recorded by any page's
            // OnSizeAllocated, since the device may have rotated while another page was showing.
            if (Device.RuntimePlatform == "iOS")
                SetInsets(App.iPhoneXLandscape);

            // Tracking runs on a thread-pool task so appearing is not held up by the analytics
            // call.
            Task.Run(() =>
            {
                Analytics.TrackEvent(InternalPageName);
            });
        }

        /// <summary>
        /// Exceptions are swallowed: the caller's await completes normally after the alert is
        /// dismissed and the error is reported.
        /// </summary>
        protected async Task CatchExceptions(Func<Task> operation)
        {
            try
            {
                await operation();
            }
            catch (Exception ex)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await DisplayAlert("Unknown error", "An unknown error has occurred.", "OK");
                });
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Views are added later on the main thread, so issues is enumerated then, not before this
        /// returns; with no retry, IssueModel receives null.
        /// </summary>
        protected void DisplayIssues(Layout<View> container, IEnumerable<Issue> issues, Func<Task> retryCommand = null)
        {
            Func<Task> command = null;
            if (retryCommand != null)
            {
                command = async () =>
                {
                    await CatchExceptions(retryCommand);
                };
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var issue in issues)
                {
                    container.Children.Add(new IssueTemplate(new IssueModel(issue, command)));
                }
            });
        }

        /// <summary>
        /// A List argument binds here as the more specific overload; the behaviour matches the
        /// IEnumerable version.
        /// </summary>
        protected void DisplayIssues(Layout<View> container, List<Issue> issues, Func<Task> retryCommand = null)
        {
            Func<Task> command = null;
            if (retryCommand != null)
            {
                command = async () =>
                {
                    await CatchExceptions(retryCommand);
                };
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var issue in issues)
                {
                    container.Children.Add(new IssueTemplate(new IssueModel(issue, command)));
                }
            });
        }

        protected void DisplayIssue(Layout<View> container, Issue issue, Func<Task> retryCommand = null)
        {
            // A one-element array is not a List, so this call goes to the IEnumerable overload.
            DisplayIssues(container, new[] { issue }, retryCommand);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout can report the same size repeatedly; for example 375x812 followed by 812x375
            // passes this check and flips landscape to true.
            if (width != pagewidth || height != pageheight)
            {
                pagewidth = width;
                pageheight = height;

                // Static shared across pages so OnAppearing on another page can reuse it.
                App.iPhoneXLandscape = width > height;
                SetInsets(width > height);
            }
        }

        /// <summary>
        /// An iOS phone in landscape gets OnLandscapeAllDevices then OnLandscape; an iOS tablet
        /// gets OnLandscape then OnLandscapeLargeScreen; an Android phone gets only the AllDevices
        /// hook.
        /// </summary>
        public virtual void SetInsets(bool landscape)
        {
            if (landscape)
            {
                double safeinsets = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Left;

                // In landscape, safe-area use is turned off only when the left inset is positive;
                // portrait turns it off unconditionally.
                if (safeinsets > 0)
                    this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(false);

                if (Device.Idiom == TargetIdiom.Phone)
                    OnLandscapeAllDevices();

                if (Device.RuntimePlatform == "iOS")
                    OnLandscape();

                if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                    OnLandscapeLargeScreen();
            }
            else
            {
                this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(false);
                if (Device.Idiom == TargetIdiom.Phone)
                    OnPortraitAllDevices();

                if (Device.RuntimePlatform == "iOS")
                    OnPortrait();

                if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                    OnPortraitLargeScreen();
            }
        }

        /// <summary>
        /// Empty defaults, so subclasses override just the hooks they need.
        /// </summary>
        public virtual void OnLandscape() { }
        public virtual void OnPortrait() { }
        public virtual void OnLandscapeAllDevices() { }
        public virtual void OnPortraitAllDevices() { }
        public virtual void OnLandscapeLargeScreen() { }
        public virtual void OnPortraitLargeScreen() { }
    }
}
