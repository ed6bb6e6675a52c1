/*
 * Defines the leaf node of an expression tree: a value that already is its result, so Evaluate
 * returns the node itself and it reports no Data or Variable dependencies. Concrete subclasses
 * supply the value's type, its boxed form and its BVDataItem form. The base class converts between
 * Atomic and BVDataItem and offers CreateFromData factories. The conversion and most factories
 * share one rule: a single element becomes a scalar wrapper such as DoubleValue or IntValue, while
 * any other length is put in a BVDataBundle inside a Data, a Variable and a VariableReference.
 * Metadata kept on the node is guarded by a lock on its list and is copied onto Variables built
 * from it.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;

using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    abstract class Atomic : ExpressionTreeItem
    {
        /// <summary>
        /// Returns the CLR type of the held value; for example, DoubleValue returns System.Double.
        /// </summary>
        public abstract Type GetDataType();

        /// <summary>
        /// Builds the BVDataItem form of the value; the implicit conversion to BVDataItem and
        /// ToVariable both depend on it.
        /// </summary>
        public abstract BVDataItem ToBVDataItem();

        /// <summary>
        /// Returns the held value boxed as an object.
        /// </summary>
        public abstract object GetValue();

        /// <summary>
        /// When it is filled only through AddMetadata, the list holds at most one entry per runtime
        /// Metadata class. The list is also the lock object for both metadata methods.
        /// </summary>
        protected List<Metadata> _metadata = new List<Metadata>();

        /// <summary>
        /// Always true for Atomic; a subclass can override it.
        /// </summary>
        public override bool CanCalculateIncrementally
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces any existing metadata of the same runtime class with m, so adding two objects
        /// of one Metadata class in turn leaves only the second.
        /// </summary>
        public void AddMetadata(Metadata m)
        {
            lock (_metadata)
            {
                try
                {
                    // Get rid of metadata of this type if it's already there.
                    Metadata r = (from o in _metadata where (o.GetType() == m.GetType()) select o).First();
                    if (r != null)
                        _metadata.Remove(r);
                }
                catch { }

                // Runs after the try in either case, so m is appended whether or not an older
                // entry was removed.
                _metadata.Add(m);
            }
        }

        /// <summary>
        /// Collects only the propagating metadata into one BVDataBundle and passes it to the
        /// variable in a single AddMetadata call; if nothing qualifies, an empty bundle is still
        /// passed.
        /// </summary>
        public void AddMetadataToVar(Variable v)
        {
            lock (_metadata)
            {
                // Only add metadata that is marked as PropagateThroughExpressions.
                BVDataBundle metaBundle = new BVDataBundle();
                foreach (Metadata m in _metadata)
                    if (m.PropagateThroughExpressions)
                        metaBundle.Add(m);
                v.AddMetadata(metaBundle, false);
            }
        }

        /// <summary>
        /// An atomic node is already fully evaluated, so it returns the same instance.
        /// </summary>
        public override ExpressionTreeItem Evaluate()
        {
            return this;
        }

        /// <summary>
        /// Lets any Atomic be used where a BVDataItem is expected, by delegating to ToBVDataItem.
        /// </summary>
        static public implicit operator BVDataItem(Atomic d)
        {
            return d.ToBVDataItem();
        }

        /// <summary>
        /// Items that report IsArray become a variable-backed VariableReference. Other items are
        /// matched by concrete class, and their element 0 is wrapped as a scalar. A null d throws
        /// NullReferenceException at the IsArray check, and an unmatched class throws
        /// InvalidExpressionException with InvalidCast.
        /// </summary>
        static public implicit operator Atomic(BVDataItem d)
        {
            Atomic ret = null;
            // IsArray is tested before the class checks, so an array-class item is reduced to its
            // first element only when IsArray is false.
            if (d.IsArray)
            {
                // this is an array.  create a variable for it to properly handle its storage.
                BVDataBundle bundle = new BVDataBundle();
                bundle.Add(d);

                // The bundle is wrapped in a Data, then a Variable, and the node returned is a
                // VariableReference to that Variable.
                ret = new VariableReference(new Variable(new Data(0, null, null, bundle)));
            }
            else if (d is BVDoubleArray)
                ret = new DoubleValue(d.GetItemAsDouble(0));
            else if (d is BVIntArray)
                ret = new IntValue(d.GetItemAsInt(0));
            else if (d is BVLongArray)
                ret = new LongValue(d.GetItemAsLong(0));
            else if (d is BVComplexArray)
                ret = new ComplexValue(d.GetItemAsComplex(0));
            else if (d is BVMinMaxAverageArray)
                ret = new MinMaxAvgValue(d.GetItemAsMinMaxAvgDataPoint(0));
            else
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.InvalidCast, "Tried to cast an invalid type into an Atomic object.");

            return ret;
        }

        /// <summary>
        /// Builds a fresh Variable from ToBVDataItem and copies onto it the metadata marked
        /// PropagateThroughExpressions; subclasses may override this.
        /// </summary>
        public virtual Variable ToVariable()
        {
            Variable v = new Variable(ToBVDataItem());
            // Runs after construction so the new variable carries the same propagating metadata as
            // this node.
            AddMetadataToVar(v);
            
            return v;
        }

        public override void GetShallowDataCopies(bool append)
        {
            // Prevent writes to memory.
        }

        public override void ReleaseShallowDataCopies()
        {
            // There's no memory allocated for this type.
        }

        /// <summary>
        /// This base implementation refers to no Data, so it reports no dependency for any d.
        /// </summary>
        public override bool DependsOn(Data d)
        {
            return false;
        }

        /// <summary>
        /// Returns a new empty list on each call, so a caller may add to it without affecting this
        /// node.
        /// </summary>
        public override List<Data> GetListOfDataDependencies()
        {
            return new List<Data>();
        }

        /// <summary>
        /// A new empty list on each call, as for the Data dependencies.
        /// </summary>
        public override List<Variable> GetListOfVariableDependencies()
        {
            return new List<Variable>();
        }

        /// <summary>
        /// Scalar overloads wrap the value directly, with no Data or Variable created.
        /// </summary>
        static public Atomic CreateFromData(double data)
        {
            return new DoubleValue(data);
        }

        /// <summary>
        /// A one-element array becomes a DoubleValue holding data[0]. Any other length, zero
        /// included, goes through CreateDataItem into a bundle, Data, Variable and
        /// VariableReference. For {1.5} the result is DoubleValue(1.5); for {1.5, 2.5} it is a
        /// VariableReference.
        /// </summary>
        static public Atomic CreateFromData(double[] data)
        {
            if (data.Length == 1)
            {
                return new DoubleValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    // If CreateDataItem or the bundle steps throw, d is still null and nothing is
                    // disposed. Once d exists, a failure while building the Variable or
                    // VariableReference disposes d before the exception is rethrown with its stack
                    // intact.
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same split as the double[] overload, for a spoolable array, testing LongLength instead
        /// of Length.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<double> data)
        {
            if (data.LongLength == 1)
            {
                return new DoubleValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Float input is widened to double, so a single element yields a DoubleValue.
        /// </summary>
        static public Atomic CreateFromData(float[] data)
        {
            if (data.Length == 1)
            {
                return new DoubleValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Spoolable float counterpart; a single element is likewise widened into a DoubleValue.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<float> data)
        {
            if (data.LongLength == 1)
            {
                return new DoubleValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// A scalar int becomes an IntValue.
        /// </summary>
        static public Atomic CreateFromData(int data)
        {
            return new IntValue(data);
        }

        /// <summary>
        /// One element gives an IntValue; any other length gives a VariableReference, built and
        /// cleaned up as in the double[] overload.
        /// </summary>
        static public Atomic CreateFromData(int[] data)
        {
            if (data.Length == 1)
            {
                return new IntValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Spoolable int counterpart, testing LongLength.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<int> data)
        {
            if (data.LongLength == 1)
            {
                return new IntValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// A scalar long becomes a LongValue.
        /// </summary>
        static public Atomic CreateFromData(long data)
        {
            return new LongValue(data);
        }

        /// <summary>
        /// One element gives a LongValue; any other length gives a VariableReference.
        /// </summary>
        static public Atomic CreateFromData(long[] data)
        {
            if (data.Length == 1)
            {
                return new LongValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Spoolable long counterpart, testing LongLength.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<long> data)
        {
            if (data.LongLength == 1)
            {
                return new LongValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// A scalar Complex becomes a ComplexValue.
        /// </summary>
        static public Atomic CreateFromData(System.Numerics.Complex data)
        {
            return new ComplexValue(data);
        }

        /// <summary>
        /// One element gives a ComplexValue; any other length gives a VariableReference.
        /// </summary>
        static public Atomic CreateFromData(System.Numerics.Complex[] data)
        {
            if (data.Length == 1)
            {
                return new ComplexValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Spoolable Complex counterpart, testing LongLength.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<System.Numerics.Complex> data)
        {
            if (data.LongLength == 1)
            {
                return new ComplexValue(data[0]);
            }
            else
            {
                Data d = null;
                try
                {
                    BVDataItem array = BVDataItem.CreateDataItem(data);
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(array);
                    d = new Data(0, null, null, bundle);
                    return new VariableReference(new Variable(d));
                }
                catch
                {
                    if (d != null)
                        d.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Passes through the implicit BVDataItem-to-Atomic conversion, so the node type depends on
        /// what IsArray reports for the one-point array: false gives a MinMaxAvgValue, true gives a
        /// VariableReference.
        /// </summary>
        static public Atomic CreateFromData(MinMaxAvgDataPoint data)
        {
            return (BVDataItem)(new BVMinMaxAverageArray(data));
        }

        /// <summary>
        /// A single point reuses that conversion path; other lengths are stored like the other
        /// array overloads, and only d is disposed on failure.
        /// </summary>
        static public Atomic CreateFromData(MinMaxAvgDataPoint[] data)
        {
            if (data.Length == 1)
                return (BVDataItem)(new BVMinMaxAverageArray(data[0]));

            BVDataItem array = null;
            BVDataBundle bundle = null;
            Data d = null;
            try
            {
                array = BVDataItem.CreateDataItem(data);
                bundle = new BVDataBundle();
                bundle.Add(array);
                d = new Data(0, null, null, bundle);
                return new VariableReference(new Variable(d));
            }
            catch
            {
                if (d != null)
                    d.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Spoolable counterpart of the MinMaxAvgDataPoint[] overload, testing LongLength.
        /// </summary>
        static public Atomic CreateFromData(ISpoolableDataArray<MinMaxAvgDataPoint> data)
        {
            if (data.LongLength == 1)
            {
                return (BVDataItem)(new BVMinMaxAverageArray(data[0]));
            }

            BVDataItem array = null;
            BVDataBundle bundle = null;
            Data d = null;
            try
            {
                array = BVDataItem.CreateDataItem(data);
                bundle = new BVDataBundle();
                bundle.Add(array);
                d = new Data(0, null, null, bundle);
                return new VariableReference(new Variable(d));
            }
            catch
            {
                if (d != null)
                    d.Dispose();
                throw;
            }
        }
        
    }
}
