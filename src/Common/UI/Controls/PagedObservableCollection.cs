/*
 * An ObservableCollection that shows one page of a private full list, originalCollection. The base
 * collection holds only the current page and is rebuilt from the full list when the page index or
 * page size changes. Inserts and removals made through the collection API update both the page and
 * the full list. With AutoScrollOnAdd, on by default, each insert shows the last PageSize items.
 * Two methods place the page window by an end or start index, offset by the Index of the first
 * item when that item is a PageNode.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class PagedObservableCollection<T>: ObservableCollection<T>
    {
        /// <summary>
        /// Zero-based page number; page n covers full-list positions n*PageSize up to
        /// (n+1)*PageSize-1.
        /// </summary>
        private int _currentPageIndex;
        private int _itemCountPerPage;

        private List<T> originalCollection;

        private object _syncRoot = new object();

        public PagedObservableCollection(IEnumerable<T> collecton)
        {
            _currentPageIndex = 0;
            _itemCountPerPage = 1;
            AutoScrollOnAdd = true;
            // The source is copied into a new list, so later changes to it do not reach this
            // collection.
            originalCollection = new List<T>(collecton);
            RecalculateThePageItems();
        }

        public PagedObservableCollection(int itemsPerPage)
        {
            _currentPageIndex = 0;
            _itemCountPerPage = itemsPerPage;
            AutoScrollOnAdd = true;
            originalCollection = new List<T>();
        }

        public PagedObservableCollection()
        {
            _currentPageIndex = 0;
            _itemCountPerPage = 1;
            AutoScrollOnAdd = true;
            originalCollection = new List<T>();
        }

        public bool AutoScrollOnAdd { get; set; }

        public int CurrentPage
        {
            get
            {
                return _currentPageIndex;
            }
            set
            {
                // Negative values are ignored. There is no upper bound: a page past the end shows
                // no items. PropertyChanged is raised even when the value is unchanged.
                if(value >= 0)
                {
                    _currentPageIndex = value;
                    RecalculateThePageItems();
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentPage"));
                }
            }
        }

        /// <summary>
        /// Clear alone empties only the visible page; this clears the full list too, which also
        /// empties TotalItems and TotalPages.
        /// </summary>
        public void ClearCollectionItems()
        {
            lock(this)
            {
                Clear();
                originalCollection.Clear();
            }
        }

        public int PageSize
        {
            get
            {
                return _itemCountPerPage;
            }
            set
            {
                // Negative sizes are ignored; any other size rebuilds the current page at once.
                if (value >= 0)
                {
                    _itemCountPerPage = value;
                    RecalculateThePageItems();
                    OnPropertyChanged(new PropertyChangedEventArgs("PageSize"));
                }
            }
        }

        public int TotalItems
        {
            get
            {
                // Counts the full list, not the visible page returned by Count.
                lock (_syncRoot)
                {
                    return originalCollection.Count;
                }
            }

        }

        public int TotalPages
        {
            get
            {
                lock (_syncRoot)
                {
                    // Division rounds up, so a partial last page is counted: 25
                    // items at 10 per page give 3.
                    return (originalCollection.Count + _itemCountPerPage - 1) / _itemCountPerPage;
                }
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock(_syncRoot)
            {
                int startIndex = _currentPageIndex * _itemCountPerPage;
                int lastIndex = startIndex + _itemCountPerPage;
                if (lastIndex > this.Count) lastIndex = this.Count - 1;
                if (lastIndex < 0) lastIndex = 0;

                // Worked example for Add on page 0 with size 10 and 3 visible items: index is 3,
                // lastIndex is clamped to 2, the page is left alone, and the item is appended to
                // the full list below.
                if (index >= startIndex && index < lastIndex)
                {
                    base.InsertItem(index - startIndex, item);

                    // If there are more than configured count in the collection then we
                    // need to remove the last one.
                    if (Count > _itemCountPerPage)
                    {
                        base.RemoveItem(lastIndex);
                    }
                }
                
                // Re-calculate the total & page items
                // add it to the original collection
                if (index >= Count)
                {
                    originalCollection.Add(item);
                }
                else
                {
                    originalCollection.Insert(index, item);
                }

                if (AutoScrollOnAdd)
                {
                    // Rebuilds the page from the last PageSize items: with 25 items and size 10,
                    // startIndex is 15, so items 15 to 24 are shown. _currentPageIndex is not
                    // updated here.
                    Clear();
                    startIndex = originalCollection.Count - _itemCountPerPage;
                    if (startIndex < 0)
                        startIndex = 0;

                    for (int i = startIndex; i < startIndex + _itemCountPerPage; i++)
                    {
                        if (originalCollection.Count > i)
                        {
                            base.InsertItem(i - startIndex, originalCollection[i]);
                        }
                    }
                }
            }
        }

        protected override void RemoveItem(int index)
        {
            lock(_syncRoot)
            {
                int startIndex = _currentPageIndex * _itemCountPerPage;
                int lastIndex = startIndex + _itemCountPerPage;

                // index is relative to the visible page; startIndex + index is its position in
                // originalCollection, where the item is always removed.
                if (index >= 0 && index < Count)
                {
                    // Remove this item from the paged collection
                    base.RemoveItem(index);

                    // Show a new item from the original collection 
                    if (Count <= _itemCountPerPage && lastIndex < originalCollection.Count)
                    {
                        // lastIndex is the first full-list position after this page, so the next
                        // item moves into the gap. On page 1 with size 10, removing an item pulls
                        // in item 20, which becomes position 19 once RemoveAt runs.
                        base.InsertItem(Count, originalCollection[lastIndex]);
                    }
                }

                // Remove this item from the original collection
                originalCollection.RemoveAt(startIndex + index);
            }
        }

        private void RecalculateThePageItems()
        {
            lock(_syncRoot)
            {

                // Positions past the end of the full list are skipped, so the last page can be
                // short: 25 items at size 10 on page 2 show items 20 to 24.
                Clear();
                int startIndex = _currentPageIndex * _itemCountPerPage;
                for (int i = startIndex; i < startIndex + _itemCountPerPage; i++)
                {
                    if (originalCollection.Count > i)
                    {
                        // base.InsertItem bypasses the InsertItem override, so rebuilding the page
                        // does not add items to the full list a second time.
                        base.InsertItem(i - startIndex, originalCollection[i]);
                    }
                }
            }
        }
        public bool RecalculateThePageWithEndIndex(int endIndex)
        {
            lock (_syncRoot)
            {
                bool isPageSet = false;

                // shift turns PageNode Index numbering into list positions. If the first item's
                // Index is 5, shift is 4.
                int shift = GetFirstOriginalItem().Index - 1;

                if(endIndex > (TotalItems + shift)) //if beyond end, dont do anything and return false
                {
                    return isPageSet;
                }

                Clear();
                // With shift 4, 20 items and size 10, an endIndex of 24 is accepted and shows list
                // positions 10 to 19; a larger endIndex returns false and leaves the page as it
                // was. CurrentPage is not changed.
                int startIndex = endIndex - _itemCountPerPage; 
                startIndex -= shift; //shifted to account for Non Seq Commands
                if (startIndex < 0)
                    startIndex = 0;
                for (int i = startIndex; i < startIndex + _itemCountPerPage; i++)
                {
                    if (originalCollection.Count > i)
                    {
                        base.InsertItem(i - startIndex, originalCollection[i]);
                    }
                }

                isPageSet = true;
                return isPageSet;
            }
        }

        public bool RecalculateThePageWithStartIndex(int startIndex)
        {
            lock (_syncRoot)
            {
                bool isPageSet = false;
                int shift = GetFirstOriginalItem().Index - 1;
                // With shift 4, startIndex 4 is the lowest value accepted and shows positions 0 to
                // 9; startIndex 5 shows positions 1 to 10. A smaller value returns false and
                // leaves the page unchanged.
                if (startIndex < shift) //if beyond start, dont do anything and return false
                {
                    return isPageSet;
                }
                Clear();
                startIndex -= shift; //shifted to account for Non Seq Commands
                for (int i = startIndex; i < startIndex+_itemCountPerPage; i++)
                {
                    if (originalCollection.Count > i)
                    {
                        base.InsertItem(i - startIndex, originalCollection[i]);
                    }
                }
                isPageSet = true;
                return isPageSet;
            }
        } 
        /// <summary>
        /// Looks only at the first item of the full list and returns null when that item is not a
        /// PageNode.
        /// </summary>
        private PageNode GetFirstOriginalItem()
        {
            if (originalCollection[0] is PageNode)
            {
                return (originalCollection[0] as PageNode);
            }
            else
            {
                return null;
            }
        }
    }
}
