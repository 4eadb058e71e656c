/*
 * Builds a graph over map cells and finds paths through it. Node keeps a list of linked nodes and
 * a string-keyed data bag, and Graph and MapGraph each hand their node list to a DijkstraSolver.
 * MapGraph.AddMap turns every cell of a map into a node tagged with "map" and "cell" and links
 * nodes along the cells' connections. GetPaths then solves the shortest path between each pair of
 * nodes.
 */
using System;
using System.Collections.Generic;
using Mapgen.CellularAutomata;

namespace Mapgen.Common
{
    [Serializable]
    public class Node
    {
        public List<Node> Connections;

        private readonly Dictionary<string, object> _data;

        public Node()
        {
            Connections = new List<Node>();
            _data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Ignores a node that is already linked, so links stay unique even when added from both
        /// ends.
        /// </summary>
        public void AddConnection(Node n)
        {
            if (!Connections.Contains(n))
            {
                Connections.Add(n);
            }
        }

        public void AddData(string key, object data)
        {
            _data[key] =  data;
        }

        /// <summary>
        /// Returns default(T) for a missing key; a stored value of another type makes the cast
        /// throw.
        /// </summary>
        public T GetData<T>(string key)
        {
            if (_data.ContainsKey(key))
                return (T)_data[key];
            else
                return default(T);
        }
    }

    [Serializable]
    public class Graph
    {
        public List<Node> _nodes;

        public Graph()
        {
            _nodes = new List<Node>();
        }

        public void AddNode(Node toAdd)
        {
            _nodes.Add(toAdd);
        }

        /// <summary>
        /// Returns the first node whose data under the key equals the given value, or null when
        /// none does.
        /// </summary>
        private Node GetNodeWithData<T>(string key, T toFind)
        {
            foreach (Node n in _nodes)
            {
                T data = n.GetData<T>(key);

                if (data.Equals(toFind))
                    return n;
            }

            return null;
        }

        public DijkstraSolver GetSolver()
        {
            DijkstraSolver d = new DijkstraSolver();
            d.Initialize(_nodes);

            return d;
        }
    }

    [Serializable]
    public class MapGraph
    {
        public List<Node> Nodes;
        public List<Map> Maps;

        public MapGraph()
        {
            Maps = new List<Map>();
            Nodes = new List<Node>();
        }

        /// <summary>
        /// With restrictTo null every node is used; otherwise only nodes whose "map" data is that
        /// same map object, and neighbours outside it are unknown to the solver, so paths stay
        /// within the map. Each node leaves checkedSide before its inner loop, so every unordered
        /// pair is solved once: 4 nodes give 3 + 2 + 1 = 6 solves. Unreachable pairs return null
        /// and are left out.
        /// </summary>
        public List<List<Node>> GetPaths(Map restrictTo)
        {
            List<Node> graphNodes = new List<Node>();

            if (restrictTo == null)
            {
                graphNodes.AddRange(Nodes);
            }
            else
            {
                foreach (Node n in Nodes)
                {
                    if (n.GetData<Map>("map") == restrictTo)
                    {
                        graphNodes.Add(n);
                    }
                }
            }

            List<List<Node>> cellsOnPaths = new List<List<Node>>();

            List<Node> checkedSide = new List<Node>(graphNodes);
            DijkstraSolver dks = new DijkstraSolver();
            dks.Initialize(graphNodes);

            foreach (Node n in graphNodes)
            {
                checkedSide.Remove(n);
                foreach (Node n2 in checkedSide)
                {
                    List<Node> shortestPath = dks.Solve(n, n2);
                    
                    if (shortestPath != null)
                        cellsOnPaths.Add(shortestPath);
                }
            }

            return cellsOnPaths;
        }

        /// <summary>
        /// All new nodes join Nodes before any links are made, so NodeForCell can find every cell
        /// of this map while linking. A connection is seen from both of its cells and links both
        /// nodes each time, so AddConnection's duplicate check keeps each link once. Adding a map
        /// that is already present does nothing.
        /// </summary>
        public void AddMap(Map toAdd)
        {
            if (Maps.Contains(toAdd))
                return;

            Maps.Add(toAdd);

            List<Node> newNodes = new List<Node>();

            foreach (Cell cell in toAdd.Cells)
            {
                Node n = new Node();
                n.AddData("map", toAdd);
                n.AddData("cell", cell);
                newNodes.Add(n);
            }

            Nodes.AddRange(newNodes);

            foreach (Node n in newNodes)
            {
                Cell mapCell = n.GetData<Cell>("cell");
                List<Connection> connections = mapCell.Connections;

                foreach (Connection c in connections)
                {
                    Cell other = c.GetOtherCell(mapCell);

                    Node otherNode = NodeForCell(other);
                    n.AddConnection(otherNode);
                    otherNode.AddConnection(n);
                }
            }
        }

        /// <summary>
        /// Linear search comparing the "cell" data by reference; null when no node holds the cell.
        /// </summary>
        public Node NodeForCell(Cell cell)
        {
            foreach (Node n in Nodes)
            {
                Cell c = n.GetData<Cell>("cell");

                if (c == cell)
                    return n;
            }

            return null;
        }
    }
}    
