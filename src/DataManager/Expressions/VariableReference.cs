using System;
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// Points at a live Variable and, while one is held, at a snapshot of it. Disposing releases
    /// only the snapshot, never the referenced Variable.
    /// </summary>
    internal class VariableReference : Atomic, IDisposable
    {
        private Variable _theVariable;
        private Variable _snapshotCopyOfTheVariable;
        /// <summary>
        /// The count of dependent items already seen, which is where the next incremental snapshot
        /// starts. After 100 items, the next incremental copy starts at 100.
        /// </summary>
        private Int64 _index_to_start_incremental_copy;
        private bool _disposed = false;
        /// <summary>
        /// In incremental mode, we need to know if there wasn't any data last time; in this case, we'll have to go and do the whole calculation at least one time since
        /// there could be something dynamically added, like an array of averages.
        /// </summary>
        private bool _there_was_no_data_last_time = true;

        public VariableReference(Variable v)
        {
            _theVariable = v;
        }
        ~VariableReference()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                // The snapshot is disposed only on an explicit Dispose, not from the finalizer.
                // Errors raised while disposing it are swallowed, so Dispose never throws.
                if (disposing == true)
                {
                    try
                    {
                        if (_snapshotCopyOfTheVariable != null)
                        {
                            _snapshotCopyOfTheVariable.Dispose();
                        }
                        _snapshotCopyOfTheVariable = null;
                    }
                    catch { }
                }
            }
            _disposed = true;
        }

        public override Object GetValue()
        {
            throw new System.NotImplementedException("Tried get the value of a VariableReference");
        }

        public override Type GetDataType()
        {
            return _theVariable.GetType();
        }

        public override BVDataItem ToBVDataItem()
        {
            throw new NotImplementedException("Tried to cast an array of variables into a VarArrayHandle.");
        }

        public override bool DependsOn(Data d)
        {
            if(_theVariable == null)
            {
                return false;
            }
            return _theVariable.DependsOn(d);
        }
        public override List<Data> GetListOfDataDependencies()
        {
            if (_theVariable != null)
            { 
                return _theVariable.GetListOfDataDependencies();
            }
            else if (_snapshotCopyOfTheVariable != null)
            {
                return _snapshotCopyOfTheVariable.GetListOfDataDependencies();
            }
            return new List<Data>();
        }
        public override List<Variable> GetListOfVariableDependencies()
        {
            // Always returns exactly one entry, the referenced Variable, even when a snapshot is
            // held.
            return new List<Variable>() { _theVariable };
        }

        public override void GetShallowDataCopies(bool copy_incrementally)
        {
            if (copy_incrementally)
            {
                // This overwrites the field without disposing the previous snapshot, so release it
                // before taking the next one.
                _snapshotCopyOfTheVariable = (_theVariable.GetSnapshot(_index_to_start_incremental_copy) as Variable);
            }
            else
            {
                _snapshotCopyOfTheVariable = (_theVariable.GetSnapshot() as Variable);
            }

            // can't ever use the length of the snapshotted array to update the incremental index.
            if (!_theVariable.IsMultidimensional)
            { 
                // The count is read from the live variable. Multidimensional variables never move
                // it, so their incremental copies always start from the same index.
                _index_to_start_incremental_copy = _theVariable.DependentData.NumDataItems;
            }
        }
        public override void ReleaseShallowDataCopies()
        {
            if (_snapshotCopyOfTheVariable != null)
            {
                _snapshotCopyOfTheVariable.Dispose();
            }
            _snapshotCopyOfTheVariable = null;
        }

        public override Variable ToVariable()
        {
            // Evaluation prefers the snapshot when one is held, so it sees a fixed copy while the
            // live data keeps growing.
            return (_snapshotCopyOfTheVariable != null) ? _snapshotCopyOfTheVariable : _theVariable;
        }

        public override bool CanCalculateIncrementally
        {
            // check if this item has any data;
            // if it doesn't, or it didn't have any data previously,
            // the calculation can't be incremental; once data has been seen, incremental mode is turned on.
            get
            {
                bool canIIncrement = true;
                // Reading this property changes state, so two reads in a row can disagree.
                bool do_i_have_data = (_theVariable.DependentData.NumDataItems != 0);

                // if this is the first time there is data, or there is no data, the calculation is NOT incremental;
                // incremental is turned on for the calculations after data has been created.
                if (_there_was_no_data_last_time || !do_i_have_data)
                {
                    canIIncrement = false;
                }

                // Reads made while the item count is 0, then 5, then 8 return false, false, true.
                // The first read that sees data returns false and switches later reads to true.
                if (do_i_have_data)
                {
                    _there_was_no_data_last_time = false;
                }

                return canIIncrement;
            }
        }

    }
}
