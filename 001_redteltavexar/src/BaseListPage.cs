/*
 * Base class for pages that list articles. It binds a CollectionView or ListView to the shared
 * `viewModel.ArticleList` and loads it in pages of `_pageSize` through `LoadItemsCommand`. It also
 * sends a selected item to a track viewer, a shell route or a details page. The init method must
 * run before the page appears, because it wires the Appearing handler that does the first load.
 * Paging state lives in `_currentIndex` and `_lastVisibleItemIndex`; `_categoryId` is read from
 * the page or its parent on each appearing.
 */
using red.teltavex.ar.Models;
using red.teltavex.ar.Views;
using System;
using System.Linq;
using Xamarin.Forms;

namespace red.teltavex.ar
{
    public class BaseListPage : BasePage
    {
        /// <summary>
        /// Set only by InitCollectionPage, so it stays null on ListView pages, and the scroll check
        /// then treats the list as having no footer.
        /// </summary>
        protected CollectionView _collectionView;
        private int _pageSize = 3;
        /// <summary>
        /// Zero-based page number; the request's start position is this times `_pageSize`.
        /// </summary>
        private int _currentIndex = 0;
        private string _categoryId = string.Empty;
        /// <summary>
        /// Highest item index seen so far; it ensures that reaching the end requests the next page
        /// only once.
        /// </summary>
        private int _lastVisibleItemIndex = 0;
        public void InitCollectionPage(CollectionView collectionView, RefreshView refreshView)
        {
            _collectionView = collectionView;
            collectionView.ItemsSource = viewModel.ArticleList;
            collectionView.Scrolled += CollectionView_Scrolled;
            refreshView.Refreshing += RefreshView_Refreshing;
            this.Appearing += BaseListPage_Appearing;
        }
        /// <summary>
        /// The ListView twin of InitCollectionPage: the same list, paging and loading on appearing;
        /// the header's text overlays its heading image.
        /// </summary>
        public void InitListPage(ListView listView, View listHeader)
        {
            listView.ItemsSource = viewModel.ArticleList;
            listView.ItemAppearing += ListView_ItemAppearing;
            AbsoluteLayout.SetLayoutFlags(listHeader, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(listHeader, new Rectangle(0, 0, 1, 1));
            this.Appearing += BaseListPage_Appearing;
        }
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // ListView has no Scrolled event, so the index of each item that appears is passed on
            // as the last visible index.
            CollectionView_Scrolled(sender, new ItemsViewScrolledEventArgs { LastVisibleItemIndex = e.ItemIndex });
        }
        private void LoadData()
        {
            // For example, page 2 with a page size of 3 starts at position 6.
            int startPosition = _currentIndex * _pageSize;
            viewModel.LoadItemsCommand.Execute(new LoadItemsCommandParameter { 
                PageName = pageName,
                StartPosition = startPosition,
                PageSize = _pageSize,
                CategoryId = _categoryId
            });
            
        }
        private void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Scrolling back up reports smaller indexes, which are ignored.
            if (e.LastVisibleItemIndex <= _lastVisibleItemIndex)
                return;
            _lastVisibleItemIndex = e.LastVisibleItemIndex;
            // Loads the next page only once the footer (at the list count), or with no footer the
            // last item (zero-based), is visible; earlier scroll events just record progress.
            if (_lastVisibleItemIndex + (_collectionView?.Footer == null ? 1 : 0) < viewModel.ArticleList.Count)
                return;
            _currentIndex++;
            LoadData();
        }
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            // Resetting both counters lets the end of the list trigger loads again after
            // refreshing, which always reloads page 0.
            _lastVisibleItemIndex = 0;
            _currentIndex = 0;
            LoadData();
        }
        private void BaseListPage_Appearing(object sender, EventArgs e)
        {
            // If both ids are null, the previous category is kept; a parent with a null id sets
            // the category to null.
            if (AutomationId != null)
                _categoryId = AutomationId;
            else if(this.Parent != null)
                _categoryId = this.Parent.AutomationId;
            // Loads only when the list exists and is still empty, so returning to a filled page
            // does not reload it.
            if (viewModel.ArticleList == null || viewModel.ArticleList.Count > 0)
                return;
            _currentIndex = 0;
            LoadData();
        }

        protected async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is empty after it is cleared at the end of this method, which fires
            // the event again; this null check then returns.
            var currentItem = e.CurrentSelection.FirstOrDefault() as ArticleItemInfo;
            if (currentItem == null)
                return;
            var recordId = currentItem.id;
            var categoryId = currentItem.subcategory;
            // Here the detail is fetched first, and a mode marker in its share URL selects the
            // track viewer; otherwise details open without sharing.
            if (pageName == "FeatureListPage")
            {
                await viewModel.ExecuteLoadDetailCommand(recordId);
                string ShareUrl = viewModel.ArticleDetail.shareurl;
                if (ShareUrl.Contains("mode=trackpoint"))
                {
                    commonApp.Show(EnumPageType.TrackPoint, ShareUrl);
                }
                else if (ShareUrl.Contains("mode=trackimage"))
                {
                    commonApp.Show(EnumPageType.TrackImage, ShareUrl);
                }
                else if (ShareUrl.Contains("mode=trackplane"))
                {
                    commonApp.Show(EnumPageType.TrackPlane, ShareUrl);
                }
                else if (ShareUrl.Contains("mode=trackobject"))
                {
                    commonApp.Show(EnumPageType.TrackObject, ShareUrl);
                }
                else
                {
                    await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=false");
                }
            }
            else if(pageName == "SettingPage")
            {
                // In SettingPage, subcategory values beginning with "@" act as commands instead of
                // records.
                if (categoryId == "@update")
                {
                    await MainShell.Instance.OpenMarket();
                }
                else if (categoryId == "@help")
                {
                    await Shell.Current.GoToAsync("helpPage");
                }
                else if (categoryId == "@about")
                {
                    await Shell.Current.GoToAsync("indexPage");
                }
                else
                {
                    await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=false");
                }
            }
            else
            {
                await ShellPushAsync($"detailsPage?recordId={recordId}&enableShare=true");
            }
            // Clearing the selection lets the same item be chosen again.
            _collectionView.SelectedItem = null;
        }

        /// <summary>
        /// The ListView twin of OnCollectionViewSelectionChanged: the item opens modally, with share.
        /// </summary>
        protected async void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var currentItem = e.SelectedItem as ArticleItemInfo;
            if (currentItem == null)
                return;
            // The modal push is throttled by the one-second guard in BasePage; the selection is
            // then cleared so the item can be tapped again.
            await NavigationPushModalAsync(new DetailsPage { RecordId = currentItem.id, EnableShare = "true" });
            ((ListView)sender).SelectedItem = null;
        }
    }
}
