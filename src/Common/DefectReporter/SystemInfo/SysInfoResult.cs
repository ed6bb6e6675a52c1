namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Core;

    /// <summary>
    /// Defines a node used for gathering system information.
    /// </summary>
    public class SysInfoResult : Disposable
    {
        private readonly String _name;

        /// <summary>
        /// Clears and drops both lists. The result must not be used after disposal.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _nodes.Clear();
            _nodes = null;

            _childResults.Clear();
            _childResults = null;

            base.DisposeManagedResources();
        }
        private List<String> _nodes = new List<String>();
        private List<SysInfoResult> _childResults = new List<SysInfoResult>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SysInfoResult"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public SysInfoResult(String name)
        {
            _name = name;
        }

        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void AddNode(String node)
        {
            this._nodes.Add(node);
        }

        /// <summary>
        /// Adds the children.
        /// </summary>
        /// <param name="children">The children.</param>
        public void AddChildren(IEnumerable<SysInfoResult> children)
        {
            // Appends after any existing children. Filter only ever works on ChildResults[0].
            this.ChildResults.AddRange(children);
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>The nodes.</value>
        public List<String> Nodes
        {
            get
            {
                return this._nodes;
            }
        }

        /// <summary>
        /// Private members are accessible per type, so Filter can call this on a child instance.
        /// </summary>
        private void Clear()
        {
            this._nodes.Clear();
        }

        private void AddRange(IEnumerable<String> nodes)
        {
            this._nodes.AddRange(nodes);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Gets the child results.
        /// </summary>
        /// <value>The child results.</value>
        public List<SysInfoResult> ChildResults
        {
            get
            {
                return this._childResults;
            }
        }

        /// <summary>
        /// Filters the specified filter strings.
        /// </summary>
        /// <param name="filterStrings">The filter strings.</param>
        /// <returns></returns>
        public SysInfoResult Filter(String[] filterStrings)
        {
            // Requires at least one child result, and only ChildResults[0] is filtered. A node is
            // kept when it contains a filter followed by " = ". Filter "Name" keeps "Name = PC1"
            // and also "UserName = x", and a node matching two filters is kept twice.
            List<String> newNodes =
                (from node in this.ChildResults[0].Nodes
                 from filter in filterStrings
                 where node.Contains(filter + " = ")
                 select node).ToList();
            this.ChildResults[0].Clear();
            this.ChildResults[0].AddRange(newNodes);
            // Returns this same object, not a copy, so calls can be chained.
            return this;
        }
    }
}
