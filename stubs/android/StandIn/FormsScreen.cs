// Part of the stand-in device: the Xamarin.Forms side of its screen. It shows the application's
// pages (shell, pushed, modal), makes them platform-enabled and appear, gives their WebViews
// renderers from the registrar, holds alerts, prints pages as text and runs the typed commands on
// them (tab, tap, select, scroll, refresh, back).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    public sealed class FormsScreen : INavigation
    {
        private static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly PropertyInfo NavigationProxyOf = typeof(NavigableElement).GetProperty("NavigationProxy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly PropertyInfo AppNavigationProxy = typeof(Application).GetProperty("NavigationProxy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        private readonly List<Page> modals = new List<Page>();
        private readonly ConditionalWeakTable<Xamarin.Forms.WebView, IVisualElementRenderer> renderers = new ConditionalWeakTable<Xamarin.Forms.WebView, IVisualElementRenderer>();
        private readonly ConditionalWeakTable<object, View> itemViews = new ConditionalWeakTable<object, View>();
        private FormsAppCompatActivity activity;
        private Application application;
        private Page displayed;
        private Page shownRoot;

        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public Application Application => application;

        internal void Load(FormsAppCompatActivity activity, Application application)
        {
            this.activity = activity;
            this.application = application;
            modals.Clear();
            ((NavigationProxy)AppNavigationProxy.GetValue(application)).Inner = this;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alerts.Add(args));
        }

        /// <summary>Brings the page on screen up to date; true when it changed.</summary>
        internal bool UpdateDisplayed()
        {
            if (application?.MainPage == null)
                return false;
            var root = modals.LastOrDefault() ?? application.MainPage;
            if (root != shownRoot)
            {
                shownRoot = root;
                Enable(root);
                if (root is Shell)
                    root.SendAppearing();
            }
            var page = Resolve(root);
            foreach (var webView in Walk(page).OfType<Xamarin.Forms.WebView>())
                if (!renderers.TryGetValue(webView, out _))
                {
                    var renderer = Registrar.Registered.GetHandler<IVisualElementRenderer>(typeof(Xamarin.Forms.WebView), activity);
                    renderer.SetElement(webView);
                    renderers.Add(webView, renderer);
                }
            // The page and its views are laid out on the screen, which renderers see as property changes.
            foreach (var view in Walk(page).OfType<VisualElement>())
                IsPlatformEnabled.SetValue(view, true);
            page.Layout(new Rectangle(0, 0, Device.ScreenWidth / 3.0, Device.ScreenHeight / 3.0));
            if (page == displayed)
                return false;
            var previous = displayed;
            displayed = page;
            Enable(page);
            if (!(root is Shell))
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            return true;
        }

        private static void Enable(Page page) => IsPlatformEnabled.SetValue(page, true);

        private Page Resolve(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case Shell shell:
                        var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                        if (content != null)
                            ((IShellContentController)content).GetOrCreateContent();
                        page = shell.CurrentItem?.CurrentItem?.Stack.LastOrDefault(p => p != null) ?? shell.CurrentPage;
                        if (page == null)
                            return shell;
                        break;
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        break;
                    case MultiPage<Page> tabs when tabs.CurrentPage != null:
                        page = tabs.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        internal bool BackButtonPressed()
        {
            var modal = modals.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    PopModalAsync(false);
                return true;
            }
            return application.MainPage.SendBackButtonPressed();
        }

        // Commands.

        internal void Execute(string verb, string argument)
        {
            switch (verb)
            {
                case "tab": SelectTab(argument); break;
                case "tap": Tap(argument); break;
                case "select": Select(int.Parse(argument)); break;
                case "scroll": Scroll(); break;
                case "refresh": Refresh(); break;
                default: Device.Current.Show("unknown command: " + verb); break;
            }
        }

        private void SelectTab(string title)
        {
            if (!(shownRoot is Shell shell))
            {
                Device.Current.Show("no tabs here");
                return;
            }
            var section = shell.CurrentItem.Items.FirstOrDefault(s => s.Title == title);
            var content = shell.CurrentItem.CurrentItem.Items.FirstOrDefault(c => c.Title == title);
            BaseShellItem target = (BaseShellItem)section ?? content;
            if (target == null)
                Device.Current.Show("no tab " + title);
            else if (!target.IsEnabled)
                Device.Current.Show("tab " + title + " is disabled");
            else if (section != null)
                shell.CurrentItem.CurrentItem = section;
            else
                shell.CurrentItem.CurrentItem.CurrentItem = content;
        }

        private void Tap(string text)
        {
            var alert = Alerts.FirstOrDefault(a => a.Accept == text || a.Cancel == text);
            if (alert != null)
            {
                Alerts.Remove(alert);
                alert.SetResult(alert.Accept == text);
                return;
            }
            foreach (var found in Walk(displayed, true))
            {
                var element = found;
                GestureElement span = (element as Label)?.FormattedText?.Spans.FirstOrDefault(s => s.Text == text && s.GestureRecognizers.Count > 0);
                bool hit = span != null || (element is Label label && Text(label) == text) || (element is Image image && Source(image) == text);
                if (!hit)
                    continue;
                var recognizers = span?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                for (Element view = element; recognizers == null || recognizers.Count == 0; view = view.Parent)
                {
                    if (view == null || view is Page)
                    {
                        Device.Current.Show("nothing to tap on " + text);
                        return;
                    }
                    recognizers = (view as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (recognizers?.Count > 0)
                        element = view;
                }
                foreach (var recognizer in recognizers)
                    recognizer.SendTapped((View)element);
                return;
            }
            Device.Current.Show("nothing to tap: " + text);
        }

        private IList Items(object list) => ((list as ItemsView)?.ItemsSource ?? (list as ListView)?.ItemsSource) as IList ?? new List<object>();

        private object List() => Walk(displayed).FirstOrDefault(e => e is ItemsView || e is ListView);

        private void Select(int index)
        {
            var list = List();
            var items = Items(list);
            if (index < 0 || index >= items.Count)
                Device.Current.Show("no item " + index);
            else if (list is SelectableItemsView collection)
                collection.SelectedItem = items[index];
            else if (list is ListView listView)
                listView.NotifyRowTapped(index, listView.TemplatedItems[index]);
        }

        /// <summary>To the end of the list: a CollectionView reports its footer's index (the item
        /// count) when it has one; a ListView shows its items' cells one after another.</summary>
        private void Scroll()
        {
            var list = List();
            int count = Items(list).Count;
            if (list is ItemsView itemsView)
            {
                int last = (itemsView as StructuredItemsView)?.Footer != null ? count : count - 1;
                // One event with fixed values stands for a whole scroll, where a real
                // CollectionView raises Scrolled repeatedly while it moves; for example, 10 items
                // with a footer give last 10 and first 7.
                itemsView.SendScrolled(new ItemsViewScrolledEventArgs { VerticalDelta = 100, LastVisibleItemIndex = last, FirstVisibleItemIndex = Math.Max(0, count - 3) });
            }
            else if (list is ListView listView)
                for (int i = 0; i < count; i++)
                    listView.SendCellAppearing(listView.TemplatedItems[i]);
        }

        private void Refresh()
        {
            var refreshView = Walk(displayed).OfType<RefreshView>().FirstOrDefault();
            if (refreshView == null)
                Device.Current.Show("nothing to refresh");
            else
                refreshView.IsRefreshing = true;
        }

        // The screen.

        private IEnumerable<Element> Walk(Element element, bool withTitleView = false)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
                yield break;
            if (withTitleView && element is Page page)
                foreach (var e in Walk(Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page)))
                    yield return e;
            var header = (element as StructuredItemsView)?.Header ?? (element as ListView)?.Header;
            foreach (var e in Walk(header as Element))
                yield return e;
            yield return element;
            IEnumerable<Element> children = element switch
            {
                ContentPage contentPage => new[] { contentPage.Content },
                Layout<View> layout => layout.Children,
                ContentView contentView => new[] { contentView.Content },
                ScrollView scrollView => new[] { scrollView.Content },
                StructuredItemsView items => new[] { items.Footer as Element },
                ListView listView => new[] { listView.Footer as Element },
                _ => Enumerable.Empty<Element>()
            };
            foreach (var child in children)
                foreach (var e in Walk(child))
                    yield return e;
        }

        private View ItemView(ItemsView list, object item)
        {
            if (!itemViews.TryGetValue(item, out var view))
            {
                view = (View)list.ItemTemplate.CreateContent();
                view.BindingContext = item;
                itemViews.Add(item, view);
            }
            return view;
        }

        private static string Text(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        private static string Source(Image image) => image.Source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => null
        };

        private string Line(IEnumerable<Element> elements)
        {
            var parts = new List<string>();
            foreach (var element in elements)
            {
                if (element is Label label && !string.IsNullOrEmpty(Text(label)))
                    parts.Add(Text(label));
                else if (element is Image image && Source(image) != null)
                    parts.Add("image " + Source(image));
            }
            return string.Join(" | ", parts);
        }

        internal void Describe(StringBuilder text)
        {
            if (displayed == null)
            {
                text.AppendLine("(no page)");
                return;
            }
            text.AppendLine("page: " + displayed.GetType().Name + (modals.Count > 0 ? " (modal)" : ""));
            if (shownRoot is Shell shell && Shell.GetTabBarIsVisible(displayed))
            {
                text.AppendLine("tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(s => Tab(s, shell.CurrentItem.CurrentItem))));
                var section = shell.CurrentItem.CurrentItem;
                if (section.Items.Count > 1)
                    text.AppendLine("sub-tabs: " + string.Join(" | ", section.Items.Select(c => Tab(c, section.CurrentItem))));
            }
            string title = Line(Walk(Shell.GetTitleView(displayed) ?? NavigationPage.GetTitleView(displayed)));
            if (title != "")
                text.AppendLine("title view: " + title);
            foreach (var element in Walk(displayed))
            {
                if (element is Label label && label.Parent is Layout parent && parent.Children.Count > 0 && element == parent.Children[0] && !(parent is Grid))
                {
                    string line = Line(parent.Children.Where(c => ((VisualElement)c).IsVisible && (c is Label || c is Image)));
                    if (line != "" && parent.Children.All(c => c is Label || c is Image || c is BoxView))
                    {
                        text.AppendLine(line);
                        continue;
                    }
                }
                if (element.Parent is Layout layout && layout.Children.All(c => c is Label || c is Image || c is BoxView) && !(layout is Grid) && layout.Children.Count > 0 && (layout.Children[0] is Label))
                    continue;
                switch (element)
                {
                    case Label l when !string.IsNullOrEmpty(Text(l)):
                        text.AppendLine(Text(l));
                        break;
                    case Image i when Source(i) != null:
                        text.AppendLine("image " + Source(i));
                        break;
                    case Xamarin.Forms.WebView webView when renderers.TryGetValue(webView, out var renderer):
                        text.AppendLine("webview: " + ((WebViewRenderer)renderer).Control.Describe());
                        break;
                    case ItemsView items:
                        var list = Items(items);
                        text.AppendLine("list (" + list.Count + " items):");
                        for (int n = 0; n < list.Count; n++)
                            text.AppendLine("  [" + n + "] " + Line(Walk(ItemView(items, list[n]))));
                        break;
                    case ListView listView:
                        int count = Items(listView).Count;
                        text.AppendLine("list (" + count + " items):");
                        for (int n = 0; n < count; n++)
                            text.AppendLine("  [" + n + "] " + Line(Walk(((ViewCell)listView.TemplatedItems[n]).View)));
                        break;
                }
            }
            foreach (var alert in Alerts)
                text.AppendLine("alert: " + alert.Title + " " + alert.Message + string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => " [" + b + "]")));
        }

        private static string Tab(BaseShellItem item, BaseShellItem current) =>
            item.Title + (item == current ? " (current)" : "") + (item.IsEnabled ? "" : " (disabled)");

        // INavigation: the modal stack the platform keeps.

        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The page is only added to the modal list and animated is ignored, so nothing is drawn or
        /// made to appear until UpdateDisplayed next runs; the Xamarin.Forms Android platform
        /// presents the modal page at once and animates it in when animated is true.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            modals.Add(page);
            ((NavigationProxy)NavigationProxyOf.GetValue(page)).Inner = this;
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals.LastOrDefault();
            if (page != null)
                modals.Remove(page);
            return Task.FromResult(page);
        }

        /// <summary>
        /// Every non-modal navigation call throws NotSupportedException here, while the
        /// Xamarin.Forms Android platform throws InvalidOperationException for these calls and
        /// tells the caller to use a NavigationPage.
        /// </summary>
        public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
        public Task<Page> PopAsync() => throw new NotSupportedException();
        public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
        public Task PopToRootAsync() => throw new NotSupportedException();
        public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
        public Task PushAsync(Page page) => throw new NotSupportedException();
        public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
        public void RemovePage(Page page) => throw new NotSupportedException();
    }
}
