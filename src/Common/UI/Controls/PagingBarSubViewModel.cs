/*
 * PageNode pairs a page index with an optional tooltip text. PagingBarSelectionUpdatedMessage is a
 * TMessage that carries a selected node together with a tag naming the paging bar it came from.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class PageNode
    {
        private int _index;
        private string _toolTipText;

        public PageNode(int index)
        {
            this.Index = index;
        }

        public PageNode(int index,string strTooltip)
        {
            this.Index = index;
            this.IndexTooltip = strTooltip;
        }

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
            }
        }

        public string IndexTooltip
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
            }
        }
    }

    public class PagingBarSelectionUpdatedMessage : TMessage
    {
        /// <summary>
        /// Public fields set once by the constructor. The tag tells a receiver which paging bar
        /// changed.
        /// </summary>
        public PageNode PageNode;
        public string PagingBarTag;

        public PagingBarSelectionUpdatedMessage(PageNode node, string pagingBarTag)
        {
            this.PageNode = node;
            this.PagingBarTag = pagingBarTag;
        }
    }
}
