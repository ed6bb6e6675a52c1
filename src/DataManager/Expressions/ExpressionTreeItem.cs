using Keysight.BenchVue.DataManagerShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Keysight.BenchVue.DataManager.Expressions
{
	internal abstract class ExpressionTreeItem
	{
		/// <summary>
		/// This is a collection of the ExpressionTreeItems used for expressions for this server.  The problem
		/// with it is that when expressions are dynamic and constantly changing, it starts to grow and grow and
		/// become a memory leak.  We need to prune out old items.
		/// </summary>
		static volatile List<WeakReference>	_all_expression_tree_items	= new List<WeakReference>();

		//
		// What inputs and answers were given the LAST time this was queried,
		// and a copy of the data that was inputted.  If we get the exact same
		// inputs again, we can skip the calculations and return this same
		// cached result
		//
		protected class LastTimeAnswers : Dictionary<String, object>
		{
		}
		/// <summary>
		/// Answers are cached per recursion depth and per dimension index. GetCachedData points
		/// _last_time_answers at the slot for the current pair.
		/// </summary>
		volatile object _cached_answers_lock = new Object();
		List<LastTimeAnswers[]> _multidimensional_last_time_answers = new List<LastTimeAnswers[]>();
		protected LastTimeAnswers _last_time_answers; // technically not const after GetCachedData()

		//
		// Must be called over and over to see what the expression changes to
		//
		public abstract ExpressionTreeItem Evaluate();

		public abstract bool DependsOn(Data d);
		public abstract List<Data> GetListOfDataDependencies();
		public abstract List<Variable> GetListOfVariableDependencies();

		//
		// These delegates are how we write functions.  They accept either
		// 1 parameter (like abs(x)) or 2 (like max(x,y)) and return a
		// collection of answers.
		//
		protected delegate Atomic ArithmeticDelegate(BVDataItem[] p, long depth = 0, long index = 0);
		protected delegate Atomic FunctionDelegate(IBVDataItemReadOnly[] dep, IBVDataItemReadOnly[] indep, long depth = 0, long index = 0);
		/// <summary>
		/// Arithmetic delegates see only dependent data; function delegates also get each
		/// argument's independent data.
		/// </summary>
		protected static Atomic ExecuteArithmetic(ArithmeticDelegate fctn, params Atomic[] p)
		{
			return ExecuteExpression(fctn, null, p);
		}
		protected static Atomic ExecuteFunction(FunctionDelegate fctn, Atomic[] p)
		{
			return ExecuteExpression(null, fctn, p);
		}

		static ExpressionTreeItem()
		{
			// Started once per AppDomain; every second it drops weak references whose targets were
			// collected. As a background thread it does not keep the process alive, and exceptions
			// are swallowed so the loop never stops.
			Thread t = new Thread(() =>
			{
				CacheClearThread();
			});
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>
		/// Executes the expression's "read" method and returns result
		/// If any of the parameters are variables, we need to create the answer as a variable,
		/// allowing the type to be anything:  boolean, string etc.
		/// </summary>
		private static Atomic ExecuteExpression(ArithmeticDelegate afctn, FunctionDelegate ffctn, Atomic[] p, long depth = 0, long index = 0)
		{
			// make sure the variables are calculated already - might need to wait for a background calc thread.
			// if one of the parameters is a variable, the result needs to be an expression too.  we'll make that variable
			// out of some combination of the ones passed in here as parameters.
			VariableReference example_of_var = null;
			// Each variable argument is waited on until its own evaluation finishes. Every
			// variable argument must be combinable with the first one, or the call throws.
			foreach (Atomic a in p)
			{
				if (a is VariableReference)
				{
					((VariableReference)a).ToVariable().WaitForEvaluationToFinish();
					if(example_of_var == null)
						example_of_var = (VariableReference)a;
					else
					{
						if(!Variable.VariablesCanBeCombined(a.ToVariable(), example_of_var.ToVariable()))
							throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.ACCESSED_LOCKED_DATA, "Tried to combine two incompatible variables '" + a.ToVariable().Name + "' and '" + example_of_var.ToVariable().Name);
					}
				}
			}

			Atomic Value;
			if (example_of_var != null)
			{
				//
				// Example_of_var is my default variable that holds units and other properties
				// and dependencies.  In some cases we need to override things, so I'll make a copy of it
				// where I change just those things which need deviations from the defaults.
				//
				Variable answer = new Variable(example_of_var.ToVariable());
				// For multidimensional data the operation runs once per dimension. Each variable
				// argument is replaced by its i-th dimension, and other arguments pass unchanged.
				// The count comes from the first variable, so every variable argument needs at
				// least that many dimensions.
				if (answer.IsMultidimensional)
				{
					Variable[] indep_vars = new Variable[answer.MultidimensionalDependentData.Length];
					for (long i = 0; i < answer.MultidimensionalDependentData.Length; i++)
					{
						Atomic[] fake_p = new Atomic[p.Length];
						for (long j = 0; j < p.Length; j++)
						{
							if (p[j] is VariableReference)
							{
								fake_p[j] = new VariableReference(p[j].ToVariable().MultidimensionalDependentData[i]);
							}
							else
							{
								fake_p[j] = p[j];
							}
						}
						indep_vars[i] = ExecuteExpression(afctn, ffctn, fake_p, depth+1, i).ToVariable();
					}
					answer.MultidimensionalDependentData = indep_vars;
					Value = new VariableReference(answer);
				}
				else
				{
					// Arguments that are not variables go in as dependent values with no
					// independent data.
					BVDataItem[] dep = new BVDataItem[p.Count()];
					BVDataItem[] indep = new BVDataItem[p.Count()];
					for (long i = 0; i < p.Count(); i++)
					{
						if (p[i] is VariableReference)
						{
							if (p[i].ToVariable().DependentData != null)
								dep[i] = p[i].ToVariable().DependentData.GetJustTheData();
							else
								dep[i] = null;
							if (p[i].ToVariable().IndependentData != null)
								indep[i] = p[i].ToVariable().IndependentData.GetJustTheData();
							else
								indep[i] = null;
						}
						else
						{
							dep[i] = (BVDataItem)p[i];
							indep[i] = null;
						}
					}
					Atomic temp;
					if(afctn == null)
						temp = ffctn(dep, indep, depth, index);
					else
						temp = afctn(dep, depth, index);

					Atomic result = temp;

					// A null result is still returned as a variable reference, built from two new
					// Data objects.
					if (result == null)
					{
						Value = new VariableReference(new Variable(new Data(0, null, null), new Data(0, null, null)));
					}
					else if (result is VariableReference)
					{
						// The result's dependent data replaces the copied one. The copied
						// independent data is dropped if its item count no longer matches (e.g. 1
						// result item against a 100-point axis). The result's own independent data
						// wins when present.
						answer.DependentData = ((VariableReference)result).ToVariable().DependentData;
						if (answer.IndependentData != null)
							if (answer.DependentData.NumDataItems != answer.IndependentData.NumDataItems)
								answer.IndependentData = null;
						if (((VariableReference)result).ToVariable().IndependentData != null)
							answer.IndependentData = ((VariableReference)result).ToVariable().IndependentData;
						result.AddMetadataToVar(answer);
						Value = new VariableReference(answer);
					}
					else
					{
						// If our incoming data matches the independent variable, the returned data probably doesn't match the ordinate values.
						// We only need to promote one data item to ListData to match it up(ex.  x=2^(Freq) should have the same number
						// of data items and same x values as Freq itself, since this is a mathematical transformation of that data
						// and nothing else.
						Data indep_dat = answer.IndependentData;
						// A single value against a one-point independent axis is wrapped in a
						// one-item bundle so it keeps that axis. In every other case the plain
						// value is returned.
						if (indep_dat != null && indep_dat.NumDataItems == 1)
						{
							var temp_list = new BVDataBundle();
							temp_list.Add((BVDataItem)result);
							answer.DependentData = new Data(0, null, null, temp_list);
							result.AddMetadataToVar(answer);
							Value = new VariableReference(answer);
						}
						else
						{
							Value = result;
						}
					}
				}
			}
			else // we didn't pass a variable in - the answer is a constant
			{
				BVDataItem[] vals = new BVDataItem[p.Count()];
				for (int i = 0; i < p.Count(); i++)
					vals[i] = (BVDataItem)p[i];
				Atomic temp;
				if(afctn == null)
					temp = ffctn(vals, null);
				else
					temp = afctn(vals);
				Value = temp;
			}

			return Value;
		}

		/// <summary>
		/// Slots are emptied but the arrays stay, so the sizes per depth and index survive.
		/// </summary>
		protected void DumpCachedData()
		{
			lock (_cached_answers_lock)
			{
				foreach (var a in _multidimensional_last_time_answers)
					foreach (var b in a)
						b.Clear();
			}
		}

		/// <summary>
		/// Since functions can return multi-dimensional answers, we can't just store one
		/// set of cached data
		/// </summary>
		protected void GetCachedData(long depth, long index)
		{
			lock (_cached_answers_lock)
			{
				// if not calculated before, intialize some arrays
				while (_multidimensional_last_time_answers.Count <= depth)
					_multidimensional_last_time_answers.Add(new LastTimeAnswers[0]);
				// Example: depth 2, index 3 on an empty cache adds three empty arrays, then grows
				// the depth-2 array to four fresh slots.
				LastTimeAnswers[] local_cache_ptr = _multidimensional_last_time_answers.GetRange((int)depth, 1).First();
				if (local_cache_ptr.Count() <= index)
				{
					long old_size = local_cache_ptr.Count();
					Array.Resize(ref local_cache_ptr, (int)index + 1);
					for (long i = old_size; i < index + 1; i++)
						local_cache_ptr[i] = new LastTimeAnswers();
					// Array.Resize produced a new array, so it replaces the old one at the same
					// depth.
					_multidimensional_last_time_answers.RemoveRange((int)depth, 1);
					_multidimensional_last_time_answers.Insert((int)depth, local_cache_ptr);
				}

				_last_time_answers = local_cache_ptr[index];
			}
		}

		internal static void DeleteCachedExpressionDataFor(Data d)
		{
			// Dead references are pruned first; a target collected after that reads as null and is
			// skipped.
			lock (_all_expression_tree_items)
			{
				ClearOutDeadCachedReferences();

				// Clear all out for anything maybe tied to this data object.
				foreach (WeakReference wr in _all_expression_tree_items)
				{
					ExpressionTreeItem t = (ExpressionTreeItem)wr.Target;
					if (t != null)
					{
						if (t.DependsOn(d))
						{
							t.DumpCachedData();
						}
					}
				}
			}
		}

		private static void ClearOutDeadCachedReferences()
		{
			lock (_all_expression_tree_items)
			{
				_all_expression_tree_items.RemoveAll(o => !o.IsAlive);
			}
		}

		private static void CacheClearThread()
		{
			while (true)
			{
				try
				{
					System.Threading.Thread.Sleep(1000);
					ClearOutDeadCachedReferences();
				}
				catch { }
			}
		}

		public abstract bool CanCalculateIncrementally { get; }
		/// <summary>
		/// These shallow copies free up the DataManager Data lock so it can accept new reads while
		/// we work our way through this expression tree
		/// </summary>
		public abstract void GetShallowDataCopies(bool copy_incrementally);
		public abstract void ReleaseShallowDataCopies();
	}
}
