using Keysight.BenchVue.DataManager.Expressions.Functions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Keysight.BenchVue.DataManager.Expressions
{
	/// <summary>
	/// These represent three-deep constructs: data set, variable, data
	/// 
	/// I can write the expression this way:  x=y+z
	/// Or in all capitals, this way:         set1.x=set1.y+set1.z
	/// 
	/// An expression can have up to 3 unspecified variables 
	/// </summary>
	internal class ExpressionEvaluator
	{
		string					_expression;
		Dataset					_ds;

		static string			_operators							= @"\+\-\*\/\(\)\[\]\:\,\'";
		string[]				_tokenized_expression;
		static string[]			_functions							= null;
		static string[]         _constants							= null;
		ExpressionTreeItem		_operationTree;

		static volatile Regex	_expression_regex					= new Regex(@"\s+");

		public bool DependsOn(Data d)
		{
			if (_operationTree == null)
			{
				try { MakeOperationTree(); }
				catch (InvalidExpressionException) { return false; } // an expression that doesn't parse depends on nothing
			}

			return _operationTree.DependsOn(d);
		}

		/// <summary>
		/// Runs once per AppDomain, before the first use of the class.
		/// </summary>
		static ExpressionEvaluator()
		{
			MakeFunctionsAndConstantsList();
		}

		internal ExpressionEvaluator(Dataset ds, string expression)
		{
			_expression = expression;
			_ds = ds;
		}

		internal List<Variable> GetListOfVariableDependencies()
        {
			if (_operationTree == null)
			{
				try { MakeOperationTree(); }
				catch (InvalidExpressionException) { return new List<Variable>(); }
			}
			return _operationTree.GetListOfVariableDependencies();
		}

		/// <summary>
		/// The types of the assembly that holds Function. On a host that lacks some referenced
		/// assemblies (no WPF), GetTypes fails as a whole, and the types that did load are used.
		/// </summary>
		private static Type[] LoadableTypes()
		{
			try { return Assembly.GetAssembly(typeof(Function)).GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
		}

		/// <summary>
		/// Function names called from expression, must match EXACTLY to class names in Expressions.Functions
		/// Because of this, do not add extraneous non-Function classes to Expressions.Functions namespace
		/// </summary>
		private static void MakeFunctionsAndConstantsList()
		{
			if (_functions == null)
			{
				List<String> fcns = new List<string>();
				// Every class deriving from Function in this assembly is callable by its type
				// name. Lookups use plain string equality, so names are case-sensitive.
				foreach (var type in (from type in LoadableTypes() where type.IsSubclassOf(typeof(Function)) select type))
				{
					if(type.IsClass)
						fcns.Add(type.Name);
				}
				_functions = fcns.ToArray<string>();
			}

			if (_constants == null)
			{
				List<String> c = new List<string>();
				// Constants are found the same way, from Constant subclasses in the assembly that
				// holds Function.
				foreach (var type in (from type in LoadableTypes() where type.IsSubclassOf(typeof(Constant)) select type))
				{
					if (type.IsClass)
						c.Add(type.Name);
				}
				_constants = c.ToArray<string>();
			}
		}

		/// <summary>
		/// Called by Variable when someone tries to rename it.  Renaming it to 'mean' would be bad.
		/// </summary>
		public static bool IsAReservedWord(string word)
		{
			MakeFunctionsAndConstantsList();
			// Matching is exact and case-sensitive, so "Mean" is not reserved when only "mean" is.
			if (_functions.Contains(word))
				return true;
			if (_constants.Contains(word))
				return true;
			return false;
		}

		private static ExpressionTreeItem CreateFunctionOperation(string name, ExpressionTreeItem parameters)
		{
			// A single argument is wrapped so that every function receives a ParameterList.
			ParameterList par = null;
			if (parameters is ParameterList)
				par = (ParameterList)parameters;
			else
			{
				par = new ParameterList();
				par.Add(parameters);
			}

			// The functions in class Functions are built by calling their classname like this: "Functions."+name
			Operation op = (Operation)Activator.CreateInstance(Type.GetType(typeof(ExpressionTreeItem).Namespace + ".Functions." + name));

			op.Parameters = par;

			return op;
		}

		private static ExpressionTreeItem CreateConstantOperation(string name)
		{
			Constant temp = (Constant)Activator.CreateInstance(Type.GetType(typeof(ExpressionTreeItem).Namespace + ".Constants." + name));
			// The tree gets the constant's Value item, not the Constant object itself.
			return temp.Value;
		}

		/// <summary>
		/// Split the expression into tokens and check them for syntax errors.
		/// </summary>
		private void CheckValidExpression()
		{
			// Only the counts are compared here; pairing is resolved when the tree is built.
			if (_expression.Count(c => c == '(') != _expression.Count(c => c == ')'))
				throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.UNKNOWN_ERROR, "Unbalanced parentheses.");
			if (_expression.Count(c => c == '[') != _expression.Count(c => c == ']'))
				throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.UNKNOWN_ERROR, "Unbalanced brackets.");

			// The lookahead and lookbehind split before and after every operator character, so
			// each operator becomes its own token: "x+y*2" gives "x","+","y","*","2". Zero-width
			// splits can leave empty tokens, and later steps skip them.
			_tokenized_expression = Regex.Split(_expression, @"(?=[" + _operators + @"])|(?<=[" + _operators + @"])");

			//
			// If there is an exponent that ends at the point where an operator lies, we need to stitch together the 
			// exponent and operator.  So for example '1e' and '+5' become '1e+5'.
			//
			for (int i = 0; i < _tokenized_expression.Count(); i++)
			{
				var tk = _tokenized_expression[i];
				// A number in exponent form is cut at its sign by the split above. The part before
				// the e must parse as a double, so "2.5e","-","3" becomes "2.5e-3","","" while a
				// name like "time" is left alone. Merged tokens are blanked rather than removed so
				// the indexes stay valid during the loop.
				if (tk.EndsWith("e") || tk.EndsWith("E"))
				{
					if (tk.Count() > 1)
					{
						var sm = tk.Remove(tk.Count() - 1);
						double temp = 0;
						if (double.TryParse(sm, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out temp))
						{
							if (i < _tokenized_expression.Count() - 1)
							{
								var next_token = _tokenized_expression[i + 1];
								long temp_int = 0;
								if (long.TryParse(next_token, out temp_int))
								{
									_tokenized_expression[i] = tk + next_token;
									_tokenized_expression[i + 1] = "";
								}
								else
								{
									if (next_token == "-" || next_token == "+")
									{
										if (i < _tokenized_expression.Count() - 2)
										{
											var follow_token = _tokenized_expression[i + 2];
											long temp_int2 = 0;
											if (long.TryParse(follow_token, out temp_int2))
											{
												_tokenized_expression[i] = tk + next_token + follow_token;
												_tokenized_expression[i + 1] = "";
												_tokenized_expression[i + 2] = "";
											}
										}
									}
								}
							}
						}
					}
				}
			}

			bool restart;

			//
			// Handle the tokens between single-quotes.  Combine them all into single 
			// tokens.
			//
			do
			{
				// Each quoted run is merged into the token at the opening quote, then the scan
				// restarts from the top. Quoted text keeps its operator characters, so 'a-b'
				// becomes the single name token "a-b".
				restart = false;

				for (int i = 0; i < _tokenized_expression.Count(); i++)
				{
					if (_tokenized_expression[i] == "\'")
					{
						int index_of_closing_single_quote = -1;

						for (int j = i + 1; j < _tokenized_expression.Count(); j++)
						{
							if (_tokenized_expression[j] == "\'")
							{
								index_of_closing_single_quote = j;
								break;
							}
						}

						// A quote with no closing quote after it is rejected.
						if (index_of_closing_single_quote == -1)
							throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.UNKNOWN_ERROR, "Syntax error: Found a quote character but didn't find the matching close quote.");

						string s = String.Empty;

						for (int j = i + 1; j < index_of_closing_single_quote; j++)
							s += _tokenized_expression[j];

						_tokenized_expression[i] = s;
						for (int j = i + 1; j <= index_of_closing_single_quote; j++)
							_tokenized_expression[j] = String.Empty;

						restart = true;
						break;
					}
				}

			} while (restart);

			//
			// Remove whitespace tokens, combining them into the token lists.
			//
			lock (_expression_regex)
			{
				// Whitespace-only tokens become empty and all other tokens are trimmed, so " x "
				// matches a variable named "x". The regex is a shared static, so its use is
				// serialized across evaluators.
				for (int i = 0; i < _tokenized_expression.Count(); i++)
				{
					if (_expression_regex.Replace(_tokenized_expression[i], String.Empty).Length == 0)
					{
						_tokenized_expression[i] = String.Empty;
					}

					_tokenized_expression[i] = _tokenized_expression[i].Trim();
				}
			}

			//
			// Check for bad tokens
			//
			List<string> dataset_vars = _ds.GetVariableList(false);
			dataset_vars.AddRange(_ds.GetExpressionList(false));

			// Two operators in a row are rejected unless the second is '-' or '('. Parentheses and
			// brackets never count as the previous operator, so a*-b and a*(b) pass but a*+b does
			// not.
			var previous_was_operator = false;
			foreach (var tk in _tokenized_expression)
			{
				long temp_int;
				if (tk.Length == 0)
					continue;
				if (tk.Length == 1 && _operators.Contains(tk[0]))
				{
					if (previous_was_operator)
					{
						if (tk != "-" && tk != "(")
						{
							throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.UNKNOWN_ERROR, "Syntax error: two operators in a row.");
						}
					}
					if (tk != ")" && tk != "(" && tk != "[" && tk != "]")
						previous_was_operator = true;
					else
						previous_was_operator = false;
				}
				else
				{
					previous_was_operator = false;
					// Each token must be an integer, an invariant-culture number, a dataset
					// variable or expression name, a function or a constant. Anything else throws
					// with the token in the message.
					if (!long.TryParse(tk, out temp_int))
					{
						double temp;
						if (!double.TryParse(tk, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out temp))
						{
							if (!dataset_vars.Contains(tk))
							{
								if(!_functions.Contains(tk))
								{
									if (!_constants.Contains(tk))
										throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.UNKNOWN_ERROR, "'" + tk + "' is not recognized.");
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This is the time-consuming expression-tokenizing step.  We'll store the resulting tree
		/// in this object as a private memeber for faster repeated queries
		/// </summary>
		public Atomic Evaluate(bool data_was_just_appended)
		{
			// The tree is built on first use and kept; later calls only refresh the data it reads.
			if (_operationTree == null)
			{
				MakeOperationTree();
			}
			// Data copies are taken while holding the snapshot lock. Evaluation runs after the
			// lock is released, and the copies are released once the result exists. An expression
			// read here evaluates under that lock too, so it is waited for before the lock is held,
			// and the copies are taken again if it was due or started again around them.
			var dependencies = _operationTree.GetListOfVariableDependencies();
			for (;;)
			{
				foreach (Variable v in dependencies) v.WaitForEvaluationToFinish();
				lock (DataManager.SnapshotLock)
				{
					if (dependencies.Any(v => v.IsEvaluationPending)) continue;
					_operationTree.GetShallowDataCopies(data_was_just_appended);
					if (!dependencies.Any(v => v.IsEvaluationPending)) break;
					_operationTree.ReleaseShallowDataCopies();
				}
			}
			var ret = (Atomic)_operationTree.Evaluate();
			_operationTree.ReleaseShallowDataCopies();

			return ret;
		}

		/// <summary>
		/// We can only calculate a value incrementally if we contain
		/// no self references.  So, again, x=mean(x) would not be calculable
		/// incrementally, but y=mean(x) would.
		/// </summary>
		public bool CanCalculateIncrementally
		{
			get
			{
				if (_operationTree == null)
				{
					MakeOperationTree();
				}

				return _operationTree.CanCalculateIncrementally;
			}
		}

		/// <summary>
		/// Tokenizing step.  Take the expression, which is supposed to be broken down
		/// into variables with operators between them, and return that structure.
		/// </summary>
		private void MakeOperationTree()
		{
			//
			// Tokenize the expression and check it for syntax errors.
			//
			CheckValidExpression();

			var ret = new List<object>(_tokenized_expression.Count());
			foreach (var tk in _tokenized_expression)
			{
				ret.Add(tk);
			}
			// Tokens blanked during exponent stitching, quoting and trimming are dropped here.
			ret.RemoveAll(o => ((String)o).Length == 0);

			for (int i = 0; i < ret.Count; i++)
			{
				object o = ret[i];
				{
					long temp;
					// Integers are tried before doubles, so "3" becomes a LongValue and "3.0" a
					// DoubleValue.
					if (long.TryParse((string)o, out temp))
					{
						ret[i] = new LongValue(temp);
					}
					else
					{
						double temp2;

						if (double.TryParse((string)o, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out temp2))
						{
							ret[i] = new DoubleValue(temp2);
						}
						else
						{
							var ds_vars = _ds.GetVariableList(false);
							ds_vars.AddRange(_ds.GetExpressionList(false));
							// Dataset names are checked before constants, so a variable sharing a
							// constant's name resolves to the variable.
							if (ds_vars.Contains((string)o))
							{
								ret[i] = new VariableReference(_ds.GetVarFromName((string)o));
							}
							else
							{
								for (int j = 0; j < _constants.Count(); j++)
								{
									if(((string)o).Equals(_constants[j]))
									{
										ret[i] = CreateConstantOperation(_constants[j]);
										break;
									}
								} // Other invalid values caught in CheckValidExpression()
							}
						}
					}
				}
			}

			_operationTree = MakeOperationTree(ret);
		}

		/// <summary>
		/// Make the operation tree from the tokenized array and return its root item.
		/// </summary>
		private ExpressionTreeItem MakeOperationTree(List<object> tree)
		{
			#region param lists, grouping, functions, vectors

			// Binding order is set by the sequence of passes below: groups in (), index brackets,
			// function calls, unary minus, then * and /, + and -, the range colon, and commas last. Each
			// pass reduces its operands to single tree items before the next pass runs.
			for (int i = 0; i < tree.Count; i++)
			{
				object o = tree[i];

				if (o is ExpressionTreeItem)
				{
					continue;
				}
				else
				{
					//
					// Find an opening parenthesis
					//
					if ((string)o == @"(")
					{
						int idx_of_open_paren = i;

						//
						// Find the closing parenthesis that matches and make
						// a function-call operation containing all the stuff within it
						//
						int idx_of_close_paren;
						int num_nested_parentheses = 0;
						for (idx_of_close_paren = i + 1; idx_of_close_paren < tree.Count; idx_of_close_paren++)
						{
							object o2 = tree[idx_of_close_paren];
							if (o2 is ExpressionTreeItem)
							{
								continue;
							}
							else
							{
								if ((string)o2 == "(")
									num_nested_parentheses++;
								else if ((string)o2 == ")")
								{
									if (num_nested_parentheses == 0)
										break;
									else
										num_nested_parentheses--;
								}
							}
						}

						// The matching ')' is found by nesting depth and the content is built
						// recursively. So "(a,b)" becomes one ParameterList that a function call
						// can take as its argument.
						var sub_tree = new List<object>(tree.GetRange(idx_of_open_paren + 1, idx_of_close_paren - idx_of_open_paren - 1));
						var sub_tree_item = MakeOperationTree(sub_tree);
						tree[idx_of_open_paren] = sub_tree_item;
						tree.RemoveRange(idx_of_open_paren + 1, idx_of_close_paren - idx_of_open_paren);
					}
				}
			}

			for (int i = 0; i < tree.Count; i++)
			{
				object o = tree[i];

				if (o is ExpressionTreeItem)
				{
					continue;
				}
				else 
				{
					//
					// Find an opening bracket
					//
					if ((string)o == @"[")
					{
						int idx_of_open_paren = i;

						//
						// Find the closing bracket that matches and make
						// a function-call operation containing all the stuff within it
						//
						int idx_of_close_paren;
						int num_nested_parentheses = 0;
						for (idx_of_close_paren = i + 1; idx_of_close_paren < tree.Count; idx_of_close_paren++)
						{
							object o2 = tree[idx_of_close_paren];
							if (o2 is ExpressionTreeItem)
							{
								continue;
							}
							else
							{
								if ((string)o2 == "[")
									num_nested_parentheses++;
								else if ((string)o2 == "]")
								{
									if (num_nested_parentheses == 0)
										break;
									else
										num_nested_parentheses--;
								}
							}
						}

						var sub_tree = new List<object>(tree.GetRange(idx_of_open_paren + 1, idx_of_close_paren - idx_of_open_paren - 1));
						var sub_tree_item = MakeOperationTree(sub_tree);
						// The item just before '[' is the value being indexed, so a bracket must
						// follow an already built item.
						var indexOperation = new Index((ExpressionTreeItem)tree[idx_of_open_paren - 1], sub_tree_item);
						tree[idx_of_open_paren - 1] = indexOperation;
						tree.RemoveRange(idx_of_open_paren, idx_of_close_paren - idx_of_open_paren + 1);
						// Stepping back makes the next iteration look at the token that followed
						// ']'. So x[1][2] chains as Index(Index(x,1),2).
						i--;
					}
				}
			}
			#endregion param lists, grouping, functions, vectors

			#region math
			// Go through an item at a time and add * and /
			for (int i = 0; i < tree.Count; i++)
			{
				if (tree[i] is ExpressionTreeItem)
				{
					continue;
				}

				// A function name takes the single item right after it, normally the group built
				// from its parentheses. For example, max(a,b) becomes max with a two-item
				// ParameterList.
				if (_functions.Contains((string)tree[i]))
				{
					ExpressionTreeItem o = CreateFunctionOperation(((String)tree[i]), (ExpressionTreeItem)tree[i + 1]);
					tree[i] = o;
					tree.RemoveRange(i + 1, 1);
				}
			}

			for (int j = 0; j < tree.Count; j++)
			{
				if (tree[j] is ExpressionTreeItem)
				{
					continue;
				}

				// A '-' at the start, or right after + - * /, a comma or a colon, is a sign and
				// becomes -1 times the next item. This runs after function calls and before *, so
				// -mean(x) works, and -a*b becomes (-1*a)*b.
				if ((String)tree[j] == "-")
				{
					if (j == 0)
					{
						tree[0] = new Multiply(new IntValue(-1), (ExpressionTreeItem)tree[1]);
						tree.RemoveRange(1, 1);
					}
					else
					{
						if (tree[j - 1] is String)
						{
							if ((String)tree[j - 1] == "+" || (String)tree[j - 1] == "-" || (String)tree[j - 1] == "*" || (String)tree[j - 1] == "/" || (String)tree[j-1] == "," || (String)tree[j-1] == ":")
							{
								tree[j] = new Multiply(new IntValue(-1), (ExpressionTreeItem)tree[j + 1]);
								tree.RemoveRange(j + 1, 1);
							}
						}
					}
				}
			}

			// * and / are folded together, then + and -, each pass left to right. So a/b*c
			// groups as (a/b)*c and a-b+c as (a-b)+c.
			for (int j = 0; j < tree.Count; j++)
			{
				if (tree[j] is ExpressionTreeItem)
				{
					continue;
				}

				if ((String)tree[j] == "*" || (String)tree[j] == "/")
				{
					ExpressionTreeItem o = ((String)tree[j] == "*") ? (ExpressionTreeItem)new Multiply((ExpressionTreeItem)tree[j - 1], (ExpressionTreeItem)tree[j + 1])
						: new Divide((ExpressionTreeItem)tree[j - 1], (ExpressionTreeItem)tree[j + 1]);
					tree[j - 1] = o;
					tree.RemoveRange(j, 2);
					// The folded item now sits at j-1. Stepping back keeps the scan on the element
					// that followed the right operand.
					j--;
				}
			}

			for (int j = 0; j < tree.Count; j++)
			{
				if (tree[j] is ExpressionTreeItem)
				{
					continue;
				}

				if ((String)tree[j] == "+" || (String)tree[j] == "-")
				{
					ExpressionTreeItem o = ((String)tree[j] == "+") ? (ExpressionTreeItem)new Add((ExpressionTreeItem)tree[j - 1], (ExpressionTreeItem)tree[j + 1])
						: new Subtract((ExpressionTreeItem)tree[j - 1], (ExpressionTreeItem)tree[j + 1]);
					tree[j - 1] = o;
					tree.RemoveRange(j, 2);
					j--;
				}
			}

			#endregion math

			#region index range
			// index range
			for (int j = 0; j < tree.Count; j++)
			{
				if (tree[j] is ExpressionTreeItem)
				{
					continue;
				}

				// The colon binds looser than arithmetic, so a+1:b-1 is a range from a+1 to b-1.
				if ((String)tree[j] == ":")
				{
					ExpressionTreeItem o = new IndexRange((ExpressionTreeItem)tree[j - 1], (ExpressionTreeItem)tree[j + 1]);
					tree[j - 1] = o;
					tree.RemoveRange(j, 2);
					j--;
				}
			}
			#endregion index range

			#region commas

			// commas
			var plist = new ParameterList();
			// Each comma contributes the item before it, and the item after the last comma is
			// added after the loop. Example: a,b,c arrives as [a, ",", b, ",", c] and gives a
			// three-item ParameterList.
			for (int j = 0; j < tree.Count; j++)
			{
				// add a new element to the parameters list for every
				// element before it that doesn't contain commas
				if (tree[j] is ExpressionTreeItem)
				{
					continue;
				}

				if ((String)tree[j] == ",")
				{
					plist.Add((ExpressionTreeItem)tree[j - 1]); // this is the "a" in {a,b}
				}
			}

			if (plist.NumParameters > 0)
			{
				plist.Add((ExpressionTreeItem)tree[tree.Count() - 1]); // this is the "b" in {a,b}
				tree[0] = plist;
				tree.RemoveRange(1, tree.Count - 1); // get rid of the b
			}

			#endregion commas
			// After all passes the list holds a single item, the root of this (sub)expression.
			return (ExpressionTreeItem)tree[0];
		}

		public List<Data> GetListOfDataDependencies()
		{
			if (_operationTree == null)
			{
				MakeOperationTree();
			}
			
			return _operationTree.GetListOfDataDependencies();
		}
	}
}
