/*
 * Abstract holder whose subclasses expose a fixed value as an Atomic node.
 */
using System.Numerics;

using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    abstract class Constant
    {
        public abstract Atomic Value { get; }
    }
}
