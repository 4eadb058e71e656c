/*
 * Finds shortest paths between graph nodes by Dijkstra's method, with every edge costing 1.
 * Initialize wraps each Node once in a DijkstraNode. Solve resets costs and the unvisited list
 * first, so one solver can answer many queries in turn, which MapGraph.GetPaths relies on.
 */
using System;
using System.Collections.Generic;

namespace Mapgen.Common
{
    /// <summary>
    /// Per-query state for one node: the best known cost from the source and the node it was
    /// reached from.
    /// </summary>
    public class DijkstraNode
    {
        public Node BaseNode;
        public DijkstraNode From;
        public int Cost;

    }

    public class DijkstraSolver
    {
        private readonly List<DijkstraNode> _nodes = new List<DijkstraNode>();
        private readonly List<DijkstraNode> _unvisited = new List<DijkstraNode>();
        private readonly List<DijkstraNode> _visited = new List<DijkstraNode>();

        public void Initialize(List<Node> nodes)
        {
            foreach (Node n in nodes)
            {
                DijkstraNode dNode = new DijkstraNode();
                dNode.BaseNode = n;
                dNode.Cost = int.MaxValue;
                _nodes.Add(dNode);
            }
        }

        public void Reset()
        {
            _unvisited.Clear();
            _unvisited.AddRange(_nodes);

            foreach (DijkstraNode n in _nodes)
            {
                n.Cost = int.MaxValue;
            }

            _visited.Clear();
        }

        /// <summary>
        /// Returns the nodes from source to destination inclusive, or null when the destination
        /// cannot be reached. For a chain A-B-C, costs become A 0, B 1 and C 2, and the From links
        /// are followed back from C and reversed to give A, B, C. A path from a node to itself is a
        /// one-node list.
        /// </summary>
        public List<Node> Solve(Node srcNode, Node destNode)
        {
            Reset();

            DijkstraNode dSrc = NodeForBaseNode(srcNode);
            dSrc.Cost = 0;
            dSrc.From = null;

            DijkstraNode current = dSrc;
            DijkstraNode dDest = NodeForBaseNode(destNode);


            while (current != dDest)
            {
                if (current == dDest)
                    break;

                if (current == null)
                {
                    return null;
                }

                // Visited neighbours are no longer in _unvisited, so NodeForBaseNode returns null
                // for them and they are skipped; a neighbour is updated only when this route is
                // strictly cheaper.
                foreach (Node n in current.BaseNode.Connections)
                {
                    DijkstraNode dN = NodeForBaseNode(n);

                    if (dN == null || dN.Cost <= current.Cost + 1)
                        continue;

                    dN.From = current;
                    dN.Cost = current.Cost + 1;
                }

                _unvisited.Remove(current);
                current = GetNextNode();
            }

            List<Node> ret = new List<Node>();

            while (current != null)
            {
                ret.Add(current.BaseNode);
                current = current.From;
            }

            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// Picks the cheapest unvisited node by sorting the whole list at each step.
        /// </summary>
        private DijkstraNode GetNextNode()
        {
            if (_unvisited.Count == 0)
                return null;

            _unvisited.Sort(delegate(DijkstraNode a, DijkstraNode b)
            {
                return a.Cost.CompareTo(b.Cost);
            });

            // a node no visited node reaches: nothing left to expand
            if (_unvisited[0].Cost == int.MaxValue)
                return null;

            return _unvisited[0];
        }

        /// <summary>
        /// Searches only the unvisited list, which is what makes visited nodes drop out of the
        /// search.
        /// </summary>
        private DijkstraNode NodeForBaseNode(Node n)
        {
            foreach (DijkstraNode dN in _unvisited)
            {
                if (dN.BaseNode == n)
                    return dN;
            }
            
            return null;
        }
    }
}
