/*
 * Keeps a variable whose data is computed from a formula over other data in its owning dataset,
 * and stores only the formula string and metadata in HDF5. A change of formula or new source data
 * marks the result dirty and starts a background thread that runs Evaluate. Each data getter first
 * waits for that thread in WaitForEvaluationToFinish, then calls Evaluate itself under
 * _lock_object, so a reader still gets a result if the thread was killed or failed. _dirty, _eval
 * and _evaluation_thread are shared between callers and the thread, so KillEvaluationThread runs
 * before any field the evaluation reads is changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Keysight.BenchVue.Common;
using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManager.HDF5Interface;
using Keysight.BenchVue.DataManagerShared;

#pragma warning disable 1591

namespace Keysight.BenchVue.DataManager
{

#pragma warning restore 1591

    /// <summary>
    /// Class Expression. 
    /// </summary>
    /// <seealso cref="Keysight.BenchVue.DataManager.Variable" />
   [HDF5Identifier("__BV__Expression")]
    internal class Expression : Variable
    {
        /// <summary>
        /// Formula text; it is parsed lazily into _eval.
        /// </summary>
        private string _expression;
        /// <summary>
        /// Stays true until an Evaluate stores results without error. It starts true, so the first
        /// read evaluates.
        /// </summary>
        private volatile bool _dirty = true;
        /// <summary>
        /// Forces the next user of _eval to build a new ExpressionEvaluator from _expression.
        /// </summary>
        private volatile bool _need_to_parse_expression = true;
        /// <summary>
        /// Parsed evaluator kept between evaluations; the copy constructors share this same
        /// instance with their source.
        /// </summary>
        ExpressionEvaluator _eval;
        /// <summary>
        /// Makes Evaluate calls run one at a time, whether they come from the background thread or
        /// from readers.
        /// </summary>
        private volatile object _evaluation_thread_lock = new object();
        /// <summary>
        /// Guards starting, stopping and joining of _evaluation_thread, so no thread is swapped in
        /// while another caller joins the old one.
        /// </summary>
        private volatile object _evaluation_thread_kill_lock = new object();
        /// <summary>
        /// Message of the last InvalidExpressionException; each evaluation clears it first.
        /// </summary>
        private string _error_message = null;
        /// <summary>
        /// When true and the evaluator reports CanCalculateIncrementally, Evaluate appends new
        /// results instead of replacing them.
        /// </summary>
        private volatile bool _last_data_change_was_just_append = false;
        /// <summary>
        /// Set by StartEvaluationThread and cleared by Evaluate's finally and by
        /// KillEvaluationThread; IsEvaluationPending reads it.
        /// </summary>
        private volatile Thread _evaluation_thread = null;
        // Mono ends the whole process when the priority of a thread that has just ended is set (.NET throws a
        // ThreadStateException, which the callers catch); the priority only hurries the thread, so Mono leaves it.
        // An abort that Mono delivers between an allocation and its constructor leaves an object whose finalizer
        // ends the process, so under Mono a running evaluation is interrupted at its next wait instead.
        private static readonly bool AbortAndPriorityAreSafe = Type.GetType("Mono.Runtime") == null;
        public string Equation
        {
            get
            {
                return _expression;
            }
            set
            {
              lock (_lock_object)
              {
                // The thread is stopped before the fields are reset, so an evaluation of the old
                // formula cannot store its results afterwards. Holding _lock_object also keeps
                // readers out between their wait and their Evaluate.
                KillEvaluationThread();
                _expression = value;
                _last_data_change_was_just_append = false;
                _dirty = true;
                _need_to_parse_expression = true;
                _eval = null;
                HasNewUnsavedData = true; // changing the equation marks it as changed
              }
            }
        }

        /// <summary>
        /// Stops the background evaluation and waits for it to end; any exception from priority,
        /// abort, interrupt or join is swallowed so callers always continue.
        /// </summary>
        private void KillEvaluationThread()
        {
            lock (_evaluation_thread_kill_lock)
            {
                if (_evaluation_thread != null)
                {
                    if (_evaluation_thread?.IsAlive == true)
                    {
                        try
                        {
                            if (AbortAndPriorityAreSafe)
                                _evaluation_thread.Priority = ThreadPriority.Normal;
                            if (AbortAndPriorityAreSafe) _evaluation_thread.Abort(); else _evaluation_thread.Interrupt();
                            // An abort makes Evaluate's ThreadAbortException handler null the data
                            // and keep _dirty set; the raised priority lets that handler run
                            // sooner, before the Join below.
                            if (_evaluation_thread != null && AbortAndPriorityAreSafe)
                            {
                                _evaluation_thread.Priority = ThreadPriority.Highest;
                            }
                            if (_evaluation_thread != null)
                            {
                                // Join has no timeout, so on return no evaluation is still writing
                                // the fields.
                                _evaluation_thread.Join();
                            }
                        }
                        catch (Exception) { }
                    }
                    // The reference is cleared even for a thread that had already ended, so
                    // afterwards IsEvaluationPending depends only on _dirty.
                    _evaluation_thread = null;
                }
            }
        }

        /// <summary>
        /// Evaluates in the background; readers wait for it in WaitForEvaluationToFinish, and an
        /// invalid formula is left for them to evaluate again and report.
        /// </summary>
        private void StartEvaluationThread()
        {
            lock (_evaluation_thread_kill_lock)
            {
                // The thread swallows every exception, including InvalidExpressionException.
                // _dirty stays true, so a reader's own Evaluate parses again and rethrows the
                // error to it.
                var t = new Thread(() => { try { Evaluate(); } catch (Exception) { } });
                // A background thread does not keep the process alive if an evaluation is still
                // pending at exit.
                t.IsBackground = true;
                // The field is set before Start, so Evaluate's finally, which nulls it, always
                // runs after this assignment.
                _evaluation_thread = t;
                t.Start();
            }
        }

        /// <summary>
        /// Blocks until the background evaluation ends. The master process waits up to 29000 ms per
        /// Join and then throws DataManagerException; other processes wait without limit.
        /// </summary>
        public override void WaitForEvaluationToFinish()
        {
            // Under SnapshotLock nothing waits for an evaluation, which may itself need that lock: an evaluation
            // copying this one checks IsEvaluationPending around its copies instead.
            if (Monitor.IsEntered(DataManager.SnapshotLock)) return;
            lock (_evaluation_thread_kill_lock)
            {
                if (_evaluation_thread != null)
                {
                    try
                    {
                        if (AbortAndPriorityAreSafe)
                            _evaluation_thread.Priority = ThreadPriority.Normal;
                        if (DataManager.IsMaster)
                        {
                            if (!_evaluation_thread.Join(29000))
                            {
                                throw new DataManagerShared.DataManagerException(DataManagerException.ErrorNumberEnum.Maximum_Search_Iterations_For_Music_Signal_Exceeded, "Expression evalution took too long to finish.");
                            }
                        }
                        else
                        {
                            _evaluation_thread.Join();
                        }
                    }
                    catch (NullReferenceException) { }
                    catch (ThreadStateException) { }
                }
            }
            // A killed thread or an invalid formula leaves _dirty true. This synchronous call then
            // computes the result, or rethrows InvalidExpressionException to the reader.
            if (_dirty) { Evaluate(); } // evaluate anyway if the data is still dirty
        }

        /// <summary>
        /// With start_evaluation false, the first evaluation waits until a reader or a data
        /// notification asks for it.
        /// </summary>
        public Expression(string name, string expression, int owner, Dataset owning_dataset, bool start_evaluation = true)
              : base(name, owner, owning_dataset)
        {
            _expression = expression;
            IsVisibleInDatasetContents = false;
            if (start_evaluation)
            {
                StartEvaluationThread();
            }
        }

        /// <summary>
        /// No thread is started and _evaluation_thread stays null. If _dirty was copied as true,
        /// the copy evaluates on its first read using the shared _eval.
        /// </summary>
        public Expression(Expression theOther) : base(theOther)
        {
            _expression = theOther._expression;
            _need_to_parse_expression = theOther._need_to_parse_expression;
            _eval = theOther._eval;
            _error_message = theOther._error_message;
            _dirty = theOther._dirty;
            IsVisibleInDatasetContents = false;
        }

        /// <summary>
        /// Same as the copy constructor above, but the base copies data from index_to_start_copy
        /// on.
        /// </summary>
        public Expression(Expression theOther, long index_to_start_copy) : base(theOther, index_to_start_copy)
        {
            _expression = theOther._expression;
            _need_to_parse_expression = theOther._need_to_parse_expression;
            _eval = theOther._eval;
            _error_message = theOther._error_message;
            _dirty = theOther._dirty;
            IsVisibleInDatasetContents = false;
        }

        /// <summary>
        /// Waits for pending source data and evaluation first, so the snapshot holds finished
        /// results rather than a dirty state.
        /// </summary>
        internal override DataManagerItem GetSnapshot()
        {
            WaitForDataToUpdateIfNecessary();
            WaitForEvaluationToFinish();
            Expression ret = new Expression(this);
            ret.LoadSnapshotDataFrom(this);
            ret._last_data_change_was_just_append = _last_data_change_was_just_append;
            return ret;
        }

        /// <summary>
        /// Plain copy with no waiting; the GetSnapshot overloads do the waiting before they reach
        /// it.
        /// </summary>
        internal override Variable CreateSnapshotInstance()
        {
            return new Expression(this);
        }

        internal override DataManagerItem GetSnapshot(long index_to_start_incremental_copy)
        {
            WaitForDataToUpdateIfNecessary();
            WaitForEvaluationToFinish();
            // The cast needs the base to return an Expression instance.
            Expression ret = (Expression)base.GetSnapshot(index_to_start_incremental_copy);
            ret._expression = this._expression;
            ret._last_data_change_was_just_append = this._last_data_change_was_just_append;
            return ret;
        }

        public override Data IndependentData
        {
            // The wait happens before _lock_object is taken. Evaluate under the lock then covers a
            // result that is still dirty, for example after NotifyNewDataArrived restarted the
            // thread in between.
            get
            {
                WaitForEvaluationToFinish();
                lock (_lock_object)
                {
                    Evaluate();
                    return base.IndependentData;
                }
            }
            // The setter only stores the value under the lock; it neither marks the result dirty
            // nor starts an evaluation.
            set
            {
                lock (_lock_object)
                {
                    base.IndependentData = value;
                }
            }
        }

        public override Data DependentData
        {
            get
            {
                WaitForEvaluationToFinish();
                lock (_lock_object)
                {
                    Evaluate();
                    return base.DependentData;
                }
            }
            set
            {
                lock (_lock_object)
                {
                    base.DependentData = value;
                }
            }
        }

        public override Variable[] MultidimensionalDependentData
        {
            get
            {
                WaitForEvaluationToFinish();
                lock (_lock_object)
                {
                    Evaluate();
                    return base.MultidimensionalDependentData;
                }
            }
            set
            {
                lock (_lock_object)
                {
                    base.MultidimensionalDependentData = value;
                }
            }
        }

        public override bool IsMultidimensional
        {
            // Whether the result is multidimensional is known only after evaluating, so this
            // getter waits and evaluates like the data getters.
            get
            {
                WaitForEvaluationToFinish();
                lock (_lock_object)
                {
                    Evaluate();
                    return base.IsMultidimensional;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The thread is stopped before the base disposes, so no evaluation writes into the
            // variable while it is being disposed.
            KillEvaluationThread();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Callers holding SnapshotLock check this instead of waiting: true while the result is
        /// stale or a thread is still referenced.
        /// </summary>
        internal override bool IsEvaluationPending { get { return _dirty || _evaluation_thread != null; } }

        /// <summary>
        /// Computes and stores the result only if _dirty. On an invalid formula it clears the data,
        /// leaves _dirty set, drops the evaluator and rethrows. On abort it clears partial data and
        /// stays dirty.
        /// </summary>
        private void Evaluate()
        {
            if (Monitor.IsEntered(DataManager.SnapshotLock)) return; // see WaitForEvaluationToFinish
            lock (_evaluation_thread_lock)
            {
                try
                {
                    if (_dirty == false) // if already evaluated, bail early
                    {
                        _evaluation_thread = null;
                        return;
                    }

                    // this is ok here because we are really the only user of this class. less overhead to do at
                    // evaluation time.
                    if ((_need_to_parse_expression == true) || (_eval == null))
                    {
                        // Both flags are checked because the Equation setter and the error path
                        // each null _eval as well as setting the flag.
                        _eval = new ExpressionEvaluator(_owning_dataset, _expression);
                        _need_to_parse_expression = false;
                    }
                    _error_message = null;
                    try
                    {
                        if ((_last_data_change_was_just_append == true) && (_eval.CanCalculateIncrementally == true))
                        {
                            // Incremental evaluation: only the values for newly appended source
                            // data are computed and then merged in.
                            Variable v = _eval.Evaluate(true).ToVariable();
                            AppendIncrementalResults(v);
                        }
                        else
                        {
                            Variable v = _eval.Evaluate(false).ToVariable();
                            // The fields are written directly instead of through the setters,
                            // which take _lock_object. A reader holding _lock_object while it
                            // waits on _evaluation_thread_lock would otherwise deadlock with the
                            // background thread.
                            _independent_data = v.IndependentData;
                            _dependent_data = v.DependentData;
                            AddMetadata(v.GetMetadata(), true); // add = true, since expression contains metadata also (units)
                            _multidimensional_dependent_data = v.MultidimensionalDependentData;
                        }

                        _error_message = null;
                        _dirty = false; // needed so list elements that reference this expression are also evaluated
                    }
                    catch (InvalidExpressionException e)
                    {
                        _error_message = e.Message;
                        _independent_data = null;
                        _dependent_data = null;
                        _multidimensional_dependent_data = null;
                        _dirty = true;
                        _evaluation_thread = null;

                        /* when this exception is caught, there's a chance that Rename() was called and invaldiate the 
                         * expression evaluation tree, so we need to restore these two lines of code below.
                         */
                        _need_to_parse_expression = true;
                        _eval = null;

                        // A reader calling Evaluate gets the exception; on the background thread
                        // the lambda swallows it.
                        throw;
                    }
                }
                catch (ThreadAbortException)
                {
                    // Partial results of an aborted run are dropped and _dirty stays true, so the
                    // next reader evaluates again from scratch.
                    _independent_data = null;
                    _dependent_data = null;
                    _multidimensional_dependent_data = null;
                    _dirty = true;
                    return;
                }
                finally
                {
                    // Runs on every path, including a synchronous reader's call, so
                    // IsEvaluationPending then falls back to _dirty.
                    _evaluation_thread = null;
                }
            }
        }

        /// <summary>
        /// Merges the tail computed by an incremental evaluation into the stored data. Each part
        /// that is still null takes the new data as a whole; otherwise the new values are appended.
        /// </summary>
        private void AppendIncrementalResults(Variable newdata)
        {
            AddMetadata(newdata.GetMetadata(), true);

            //dependent_data
            if (_dependent_data == null)
            {
                _dependent_data = newdata.DependentData;
            }
            else if (newdata.DependentData != null)
            {
                BVDataBundle bundle_to_append = new BVDataBundle();
                bundle_to_append.Add(newdata.DependentData.GetJustTheData(false));
                _dependent_data.AppendData(bundle_to_append);
            }

            //dependent (multidimensional)
            if (_multidimensional_dependent_data == null)
            {
                _multidimensional_dependent_data = newdata.MultidimensionalDependentData;
            }
            else if (newdata.MultidimensionalDependentData != null)
            {
                // Indexed by the stored array's length; each element must be an Expression, and
                // newdata needs at least as many elements.
                for (int i = 0; i < _multidimensional_dependent_data.Length; ++i)
                {
                    ((Expression)_multidimensional_dependent_data[i]).AppendIncrementalResults(newdata.MultidimensionalDependentData[i]);
                }
            }

            //independent_data
            if (_independent_data == null)
            {
                _independent_data = newdata.IndependentData;
            }
            else if ((_independent_data.NumDataItems < _dependent_data.NumDataItems) && (newdata.IndependentData != null))
            {
                BVDataBundle bundle_to_append = new BVDataBundle();
                bundle_to_append.Add(newdata.IndependentData.GetJustTheData(false));
                _independent_data.AppendData(bundle_to_append);
            }
        }

        public override BVMultidimensionalDataReadOnly GetData(bool data_only, bool force_copy = false)
        {
            // Same wait-then-evaluate order as the data getters, so the returned copy reflects the
            // current formula and source data.
            WaitForEvaluationToFinish();
            lock (_lock_object)
            {
                Evaluate();
                return base.GetData(data_only, force_copy);
            }
        }

        /// <summary>
        /// Answers from the parsed formula alone; no evaluation runs.
        /// </summary>
        public override bool DependsOn(Data d)
        {
            lock (_lock_object)
            {
                if (_need_to_parse_expression == true)
                {
                    _eval = new ExpressionEvaluator(_owning_dataset, _expression);
                    _need_to_parse_expression = false;
                }
                return _eval.DependsOn(d);
            }
        }

        public override bool DependsOn(Variable v)
        {
            // Compares by handle, so two different objects with the same handle count as the same
            // variable.
            if (GetHandle() == v.GetHandle())
            {
                return false; // a variable doesn't depend on itself
            }
            // Linear search over the variables the parsed formula refers to; the formula is parsed
            // first if needed.
            List<Variable> lov = GetListOfVariableDependencies();
            foreach (Variable v1 in lov)
            {
                if (v.GetHandle() == v1.GetHandle())
                {
                    return true;
                }
            }
            return false;
        }

        private List<Variable> GetListOfVariableDependencies()
        {
            lock (_lock_object)
            {
                if (_need_to_parse_expression == true)
                {
                    _eval = new ExpressionEvaluator(_owning_dataset, _expression);
                    _need_to_parse_expression = false;
                }
                return _eval.GetListOfVariableDependencies();
            }
        }

        /// <summary>
        /// Parses the formula if needed and returns the data the evaluator refers to.
        /// </summary>
        internal override List<Data> GetListOfDataDependencies()
        {
            lock (_lock_object)
            {
                if (_need_to_parse_expression == true)
                {
                    _eval = new ExpressionEvaluator(_owning_dataset, _expression);
                    _need_to_parse_expression = false;
                }
                return _eval.GetListOfDataDependencies();
            }
        }

        /// <summary>
        /// Restarts evaluation after source data changes. On a full change the old results are
        /// dropped through the setters, which re-enter the _lock_object already held here. On an
        /// append-only change they are kept.
        /// </summary>
        public override void NotifyNewDataArrived(bool data_was_appended_only)
        {
            lock (_lock_object)
            {
                KillEvaluationThread();
                _error_message = null;
                if (!data_was_appended_only)
                {
                    IndependentData = null;
                    DependentData = null;
                    MultidimensionalDependentData = null;
                }
                _dirty = true;
                StartEvaluationThread();
            }
        }

        /// <summary>
        /// Stops the thread without restarting it; the result stays stale until
        /// NotifyNewDataArrived or a reader's Evaluate.
        /// </summary>
        public override void KillBackgroundEvaluationBecauseNewDataWillArriveSoon()
        {
            KillEvaluationThread();
            _dirty = true; // an expression reading this one waits for its new result
        }

        /// <summary>
        /// Loads from an HDF5 group that holds a dataset of the same name with one string, plus
        /// visibility and metadata attributes. The HDF5 handles are closed in a finally before the
        /// text is decoded.
        /// </summary>
        public Expression(HDF5DotNet.H5GroupId group, Dataset ds, string name, int owning_process) : base(name, owning_process, ds)
        {
            HDF5DotNet.H5DataSetId dsid = null;
            HDF5DotNet.H5DataSpaceId spaceid = null;
            HDF5DotNet.H5DataTypeId typeid = null;
            Array hostArray = null;

            string the_expression;

            try
            {
                dsid = HDF5DotNet.H5D.open(group, name);
                spaceid = HDF5DotNet.H5D.getSpace(dsid);
                // Size -1 requests a variable-length string, so the read yields one pointer to the
                // formula text.
                typeid = HDF5DotNet.H5T.create(HDF5DotNet.H5T.CreateClass.STRING, -1);
                hostArray = Array.CreateInstance(typeof(System.IntPtr), 1);


                HDF5DotNet.H5Array<System.IntPtr> local_array = new HDF5DotNet.H5Array<System.IntPtr>((IntPtr[])hostArray);
                HDF5DotNet.H5D.read<IntPtr>(dsid, typeid, local_array);

                // A missing visibility attribute reads as 0, which leaves the expression hidden.
                IsVisibleInDatasetContents = HDF5AttributeHelper.GetLongAttribute(group, VisibilityAttributeName, 0) != 0;
            }
            finally
            {
                if (typeid != null)
                {
                    HDF5DotNet.H5T.close(typeid);
                }

                if (spaceid != null)
                {
                    HDF5DotNet.H5S.close(spaceid);
                }

                if (dsid != null)
                {
                    HDF5DotNet.H5D.close(dsid);
                }
            }

            if (hostArray == null)
                return;

            // Reads the pointer as a zero-terminated ANSI string.
            the_expression = System.Runtime.InteropServices.Marshal.PtrToStringAnsi((IntPtr)hostArray.GetValue(0));

            lock (_lock_object)
            {
                _name = name;
                _owning_dataset = ds;
                _owning_process = owning_process;
                _expression = the_expression;

                // Evaluate does not take _lock_object, so the new thread can proceed while this
                // lock is still held for the metadata load.
                StartEvaluationThread();

                BVDataBundle metobj = DataManagerShared.Metadata.ReadAllMetadataItemsFromHDF5(group);
                this.AddMetadata(metobj, false);
            }
            // A freshly loaded item matches its file, so it starts with no unsaved changes.
            HasNewUnsavedData = false;
            HasBeenSavedOnce = true;
        }

        /// <summary>
        /// Writes a group named after the variable, with a dataset of the same name holding the
        /// formula, the visibility flag and the metadata.
        /// </summary>
        public override void SaveToHDF5(HDF5DotNet.H5LocId target, bool appending = false)
        {
            HDF5DotNet.H5GroupId group = null;
            HDF5DotNet.H5DataSpaceId spaceid = null;
            HDF5DotNet.H5DataTypeId typeid = null;
            HDF5DotNet.H5DataSetId dsid = null;

            try
            {

                try
                {
                    if (appending)
                    {
                        group = HDF5DotNet.H5G.open(target, this.Name);
                    }
                    else
                    {
                        group = HDF5DotNet.H5G.create(target, this.Name);
                    }
                }
                catch
                {
                    // If the chosen open or create throws, the other call is tried and appending
                    // is flipped, so later steps match whether the group is new. Example:
                    // appending is true, but the group is absent, so open throws; create then runs
                    // and appending becomes false, so the dataset and identifying attribute are
                    // created.
                    if (appending == true)
                    {
                        group = HDF5DotNet.H5G.create(target, this.Name);
                        appending = false;
                    }
                    else
                    {
                        group = HDF5DotNet.H5G.open(target, this.Name);
                        appending = true;
                    }
                }

                lock (_lock_object)
                {
                    typeid = HDF5DotNet.H5T.create(HDF5DotNet.H5T.CreateClass.STRING, -1);

                    if (appending == false)
                    {
                        spaceid = HDF5DotNet.H5S.create_simple(1, new long[] { 1 });
                        dsid = HDF5DotNet.H5D.create(group, this.Name, typeid, spaceid);
                    }
                    else
                    {
                        dsid = HDF5DotNet.H5D.open(group, this.Name);
                    }
                    // StringToHGlobalAnsi allocates unmanaged memory, which is released right
                    // after the write.
                    IntPtr[] str_ptr = new IntPtr[] { System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Equation) };
                    HDF5DotNet.H5D.write<IntPtr>(dsid, typeid, new HDF5DotNet.H5Array<System.IntPtr>(str_ptr));
                    if (str_ptr[0] != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(str_ptr[0]);
                        str_ptr[0] = IntPtr.Zero;
                    }
                    // Stored as 1 or 0; GetVisibilityFlagFromHDF5 treats any value above 0 as
                    // visible.
                    HDF5AttributeHelper.AddLongAttribute(group, VisibilityAttributeName, this.IsVisibleInDatasetContents ? 1 : 0, appending);
                    foreach (KeyValuePair<string, BVBundleItem> pair in this.GetMetadata())
                    {
                        try
                        {
                            ((Metadata)pair.Value).SaveToHDF5Group(group, appending);
                        }
                        catch
                        {
                            // When appending, a metadata item that fails to save is skipped; for a
                            // new group the failure propagates.
                            if (appending == false)
                                throw;
                        }
                    }

                    // The identifying attribute is written only when the group is created.
                    if (appending == false)
                    {
                        HDF5InterfaceHelper.AddIdentifyingAttribute<Expression>(group);
                    }
                }
            }
            finally
            {
                if (group != null)
                {
                    HDF5DotNet.H5G.close(group);
                }

                if (dsid != null)
                {
                    HDF5DotNet.H5D.close(dsid);
                }

                if (typeid != null)
                {
                    HDF5DotNet.H5T.close(typeid);
                }

                if (spaceid != null)
                {
                    HDF5DotNet.H5S.close(spaceid);
                }
            }
            // Reached only if every write succeeded; an exception leaves the unsaved flag set.
            this.HasNewUnsavedData = false;
            this.HasBeenSavedOnce = true;
        }

        /// <summary>
        /// Lets a loader read visibility from a group without building an Expression; a missing
        /// attribute gives false.
        /// </summary>
        internal static bool GetVisibilityFlagFromHDF5(HDF5DotNet.H5GroupId group)
        {
            long temp = HDF5AttributeHelper.GetLongAttribute(group, VisibilityAttributeName, 0);
            return (temp > 0);
        }

        public ExpressionInfo GetExpressionInfo()
        {
            // Base variable information, plus the formula text.
            ExpressionInfo info = new ExpressionInfo(base.GetVariableInfo());
            info.Equation = this.Equation;
            return info;
        }
    }
}
