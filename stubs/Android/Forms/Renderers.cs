// Stands in for Xamarin.Forms.Platform.Android's renderers: ElementChangedEventArgs, the
// renderer bases (VisualElementRenderer, PageRenderer, ViewRenderer) that app renderers derive
// from, Platform's renderer lookup (the Registrar, so [ExportRenderer] is honoured), and
// WebViewRenderer, which loads a Forms WebView's source into an Android WebView and raises
// Navigating for each address on the way (redirects too; a cancel stops it) and Navigated where
// it lands.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using AWebView = global::Android.Webkit.WebView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Page), typeof(Xamarin.Forms.Platform.Android.PageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        /// <summary>
        /// A null element is accepted here and passed to OnElementChanged as the new element;
        /// Xamarin's renderer throws ArgumentNullException for it.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(AContext context) : base(context)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public const string AssetBaseUrl = "file:///android_asset/";
        private WebNavigationEvent eventState = WebNavigationEvent.NewPage;

        public WebViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var webView = new AWebView(Context);
                webView.SetWebViewClient(new FormsWebViewClient(this));
                SetNativeControl(webView);
            }
            // Only ReloadRequested is followed here; Xamarin's renderer also answers the element's
            // GoBack, GoForward and JavaScript evaluation requests, which nothing in this stub
            // handles.
            if (e.OldElement != null)
                ((IWebViewController)e.OldElement).ReloadRequested -= OnReloadRequested;
            if (e.NewElement != null)
            {
                ((IWebViewController)e.NewElement).ReloadRequested += OnReloadRequested;
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        private void OnReloadRequested(object sender, EventArgs e)
        {
            eventState = WebNavigationEvent.Refresh;
            Load();
        }

        private void Load()
        {
            Element?.Source?.Load(this);
        }

        public void LoadHtml(string html, string baseUrl)
        {
            eventState = WebNavigationEvent.NewPage;
            Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);
        }

        public void LoadUrl(string url)
        {
            if (!SendNavigatingCanceled(url))
            {
                eventState = WebNavigationEvent.NewPage;
                Control.LoadUrl(url);
            }
        }

        /// <summary>Raises Navigating; true when the app cancelled it.</summary>
        internal bool SendNavigatingCanceled(string url)
        {
            if (Element == null || string.IsNullOrWhiteSpace(url))
                return true;
            if (url == AssetBaseUrl)
                return false;
            var args = new WebNavigatingEventArgs(eventState, new UrlWebViewSource { Url = url }, url);
            Element.SendNavigating(args);
            return args.Cancel;
        }

        private sealed class FormsWebViewClient : global::Android.Webkit.WebViewClient
        {
            private readonly WebViewRenderer renderer;
            private WebNavigationResult result = WebNavigationResult.Success;

            public FormsWebViewClient(WebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            [Obsolete("deprecated")]
            public override bool ShouldOverrideUrlLoading(AWebView view, string url) => renderer.SendNavigatingCanceled(url);

            internal override void PageStarted(AWebView view, string url)
            {
                result = WebNavigationResult.Success;
            }

            internal override void ReceivedError(AWebView view, string url, string description)
            {
                result = WebNavigationResult.Failure;
            }

            public override void OnPageFinished(AWebView view, string url)
            {
                if (renderer.Element == null || url == AssetBaseUrl)
                    return;
                // Only Navigated is raised here; Xamarin's client also writes the landed address
                // back into the element's Source and updates CanGoBack and CanGoForward, so in
                // this stub Source keeps the address the app set.
                renderer.Element.SendNavigated(new WebNavigatedEventArgs(renderer.eventState, new UrlWebViewSource { Url = url }, url, result));
                base.OnPageFinished(view, url);
            }
        }
    }

    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => Renderers.TryGetValue(bindable, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            Renderers.AddOrUpdate(bindable, value);
        }

        /// <summary>The renderer registered for the element's type (null when none is), attached to it.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // Xamarin's Platform falls back to a default renderer when none is registered; this
            // stub returns null instead, and the element is left without a renderer.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            SetRenderer(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }
    }
}
