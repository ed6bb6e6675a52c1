/*
 * Turns SysInfoResult trees into display form, either as WPF TreeViewItems or as an indented text
 * listing. Both methods walk the same three levels: the result's name, each of its nodes, and
 * under every node the nodes of all child results.
 */
namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Controls;

    /// <summary>
    /// Maps archived system information nodes to controls.
    /// </summary>
    internal static class SysInfoResultMapper
    {
        /// <summary>
        /// Adds the tree view node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="result">The result.</param>
        public static void AddTreeViewNode(TreeViewItem parentNode, SysInfoResult result)
        {
            var childTreeViewNode = new TreeViewItem { Header = result.Name };
            foreach (string node in result.Nodes)
            {
                var grandchildTreeViewNode = new TreeViewItem { Header = node };
                childTreeViewNode.Items.Add(grandchildTreeViewNode);
                // Child result nodes are attached under every one of this result's nodes, not only
                // one. With 2 nodes and one child holding 3 nodes, the tree gets 2 items that each
                // hold the same 3 entries.
                foreach (SysInfoResult childResult in result.ChildResults)
                {
                    foreach (string greatgrandchild in childResult.Nodes)
                    {
                        var greatgrandchildTreeViewNode = new TreeViewItem { Header = greatgrandchild };
                        grandchildTreeViewNode.Items.Add(greatgrandchildTreeViewNode);
                    }
                }
            }

            parentNode.Items.Add(childTreeViewNode);
        }

        /// <summary>
        /// Creates the string list.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        public static string CreateStringList(IEnumerable<SysInfoResult> results)
        {
            // Each result becomes its name line, then a "-" line per node with that result's child
            // nodes as "--" lines repeated under each node, then a blank line that separates
            // results.
            var resultsList = new StringBuilder();
            foreach (SysInfoResult result in results)
            {
                resultsList.AppendLine(result.Name);
                foreach (string node in result.Nodes)
                {
                    resultsList.AppendLine("-" + node);
                    foreach (SysInfoResult childResult in result.ChildResults)
                    {
                        foreach (string childNode in childResult.Nodes)
                        {
                            resultsList.AppendLine("--" + childNode);
                        }
                    }
                }

                resultsList.AppendLine();
            }

            return resultsList.ToString();
        }
    }
}
