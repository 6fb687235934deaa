// Part of the phone stand-in: what Xamarin.Forms.Platform.Android's Platform does on a phone,
// for a headless screen. It installs the platform for Forms core, keeps the modal pages
// (Application.NavigationProxy.Inner, as Android's Platform does), shows the top page, creates
// the renderers registered for the pages and views shown ([ExportRenderer] honoured), and sends
// Appearing/Disappearing as pages come and go. Alerts, action sheets and prompts arrive through
// MessagingCenter, as Android's popup manager receives them, and wait in Dialogs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    internal static class FormsHost
    {
        private static readonly ConditionalWeakTable<VisualElement, object> WithoutRenderer = new ConditionalWeakTable<VisualElement, object>();
        private static object subscriber;
        private static Context context;
        private static Application application;
        private static ModalNavigation modals = new ModalNavigation();
        private static List<Page> shown = new List<Page>();

        internal static Application Application => application;

        internal static IReadOnlyList<Page> ModalStack => modals.ModalStack;

        /// <summary>Forms.Init: the platform for Forms core.</summary>
        internal static void Install(Context activity)
        {
            context = activity;
            HttpWatch.Start();
            UiThread.Drained -= Sync;
            UiThread.Drained += Sync;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(Phone.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();

            if (subscriber != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            }
            subscriber = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Dialogs.Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Dialogs.Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) => Dialogs.Open(new Dialog(args)));

            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        /// <summary>LoadApplication: the app's pages go on the screen.</summary>
        internal static void SetApplication(Application app)
        {
            if (application != null)
                application.PropertyChanged -= OnApplicationPropertyChanged;
            application = app;
            modals = new ModalNavigation();
            shown = new List<Page>();
            Dialogs.Clear();
            app.NavigationProxy.Inner = modals;
            app.PropertyChanged += OnApplicationPropertyChanged;
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new main page replaces the whole screen, modal pages included.
            if (e.PropertyName == nameof(Application.MainPage))
                modals.Clear();
        }

        /// <summary>The pages shown, from the top modal (or main page) down to the page in front; a master-detail page's master pane before its detail.</summary>
        internal static List<Page> Chain()
        {
            var chain = new List<Page>();
            if (application != null)
                AddChain(chain, modals.ModalStack.LastOrDefault() ?? application.MainPage);
            return chain;
        }

        private static void AddChain(List<Page> chain, Page page)
        {
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is FlyoutPage master)
                    AddChain(chain, master.Flyout);
                page = page is IPageContainer<Page> container ? container.CurrentPage : page is FlyoutPage flyout ? flyout.Detail : null;
            }
        }

        internal static Page CurrentPage => Chain().LastOrDefault();

        /// <summary>The pages in front: the master pane's and the detail pane's on a master-detail page, else the one page (none on a blank screen).</summary>
        internal static List<Page> Panes()
        {
            var chain = Chain();
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null)
                return chain.Skip(chain.Count - 1).ToList();
            Page master = flyout.Flyout;
            while (master is IPageContainer<Page> container && container.CurrentPage != null)
                master = container.CurrentPage;
            return new List<Page> { master, chain.Last() };
        }

        /// <summary>The back button goes to the top page (to a master-detail page's detail pane first); false when nothing there took it.</summary>
        internal static bool SendBackButtonPressed()
        {
            var root = modals.ModalStack.LastOrDefault() ?? application?.MainPage;
            return root != null && ((root as FlyoutPage)?.Detail.SendBackButtonPressed() == true || root.SendBackButtonPressed());
        }

        /// <summary>After UI work: pages that left get Disappearing, new ones get renderers, Appearing and a size.</summary>
        private static void Sync()
        {
            if (application == null)
                return;
            var chain = Chain();
            foreach (var page in Enumerable.Reverse(shown).Where(p => !chain.Contains(p)).ToList())
            {
                (Xamarin.Forms.Platform.Android.Platform.GetRenderer(page)?.View)?.ClearFocus();
                page.SendDisappearing();
            }
            var appearing = chain.Where(p => !shown.Contains(p)).ToList();
            shown = chain;
            foreach (var page in appearing)
            {
                page.IsPlatformEnabled = true;
                EnsureRenderer(page);
            }
            foreach (var page in appearing)
            {
                page.SendAppearing();
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            foreach (var page in chain)
                foreach (var element in Descendants(page))
                    EnsureRenderer(element);
        }

        private static IEnumerable<VisualElement> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is Page)
                    continue;
                if (child is VisualElement visual)
                    yield return visual;
                foreach (var grandchild in Descendants(child))
                    yield return grandchild;
            }
        }

        private static void EnsureRenderer(VisualElement element)
        {
            if (Xamarin.Forms.Platform.Android.Platform.GetRenderer(element) != null || WithoutRenderer.TryGetValue(element, out _))
                return;
            if (Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(element, context) == null)
                WithoutRenderer.Add(element, null);
        }

        /// <summary>The modal pages, as Android's Platform keeps them; other navigation needs a NavigationPage.</summary>
        private sealed class ModalNavigation : INavigation
        {
            private readonly List<Page> stack = new List<Page>();

            public IReadOnlyList<Page> ModalStack => stack.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            internal void Clear() => stack.Clear();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                stack.Add(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = stack.LastOrDefault();
                if (page != null)
                    stack.RemoveAt(stack.Count - 1);
                return Task.FromResult(page);
            }

            public Task PushAsync(Page page) => throw NotGlobal("PushAsync");
            public Task PushAsync(Page page, bool animated) => throw NotGlobal("PushAsync");
            public Task<Page> PopAsync() => throw NotGlobal("PopAsync");
            public Task<Page> PopAsync(bool animated) => throw NotGlobal("PopAsync");
            public Task PopToRootAsync() => throw NotGlobal("PopToRootAsync");
            public Task PopToRootAsync(bool animated) => throw NotGlobal("PopToRootAsync");
            public void InsertPageBefore(Page page, Page before) => throw NotGlobal("InsertPageBefore");
            public void RemovePage(Page page) => throw NotGlobal("RemovePage");

            private static InvalidOperationException NotGlobal(string what) => new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");
        }
    }
}
