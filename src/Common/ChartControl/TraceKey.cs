/*
 * Identifies a trace by category and channel. The nested comparer treats two keys as equal when
 * both fields match, so separate instances with the same pair find each other in a dictionary
 * built with it; otherwise reference equality applies.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    [Serializable]
    public class TraceKey
    {
        public Category Category;
        public ChannelID Channel;

        public TraceKey(Category category, ChannelID channel)
        {
            Category = category;
            Channel = channel;
        }

        [Serializable]
        public class EqualityComparer : IEqualityComparer<TraceKey>
        {
            public bool Equals(TraceKey x, TraceKey y)
            {
                return (x.Category == y.Category && x.Channel == y.Channel);
            }

            public int GetHashCode(TraceKey obj)
            {
                return obj.Category.GetHashCode() ^ obj.Channel.GetHashCode();
            }
        }
    }
}
