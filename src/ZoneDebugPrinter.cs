/*
 * Writes a Graphviz DOT graph of a zone's cells to map_graph.gv in the working directory. Each
 * floor adds one box node per cell, named cell<floor>_<id>, with the floor counted from
 * LEVEL_0_NUMBER, and one edge per connection. Consecutive floors are joined by a stairs edge from
 * one floor's EndCell to the next floor's StartCell. A separate node shows the seed.
 */
using System.IO;
using System.Text;
using UnityEngine;
using Mapgen.Common;

namespace Alsatix.Monocles
{
    public class ZoneDebugPrinter
    {
        public static void WriteDebugOutput(Zone z, long seed)
        {
            var builder = new StringBuilder();
            builder.Append("graph map {\n");
            builder.Append("\tgraph [rotate=1, center=1, splines=true]\n");
            builder.Append("\tnode [fillcolor=\"#294b76\", fontcolor=\"white\", style=filled, shape=box]\n");
            builder.Append("\tedge [color=\"#666666\"]\n");
            builder.AppendFormat("\tseed [label=\"seed: {0}\", fillcolor=\"#4444CC\"]\n", seed);
            foreach (var item in z.Floors)
            {
                builder.Append("\n");
                WriteMap(builder, item);
            }
            WriteConnections(builder, z);
            builder.Append("\n");
            builder.Append("}");

            File.WriteAllText("map_graph.gv", builder.ToString());
        }

        /// <summary>
        /// Pairs each floor with the next one in list order, so n floors give n - 1 stairs edges. A
        /// floor at layer LEVEL_0_NUMBER + 1 with EndCell 4 produces the node name cell1_4.
        /// </summary>
        private static void WriteConnections(StringBuilder buf, Zone z)
        {
            var count = z.Floors.Count;
            for (var i = 0; i < count; i++)
            {
                var currentFloor = z.Floors[i].Layer - LayerConstants.LEVEL_0_NUMBER;
                if (i < count - 1)
                {
                    var nextFloor = z.Floors[i + 1].Layer - LayerConstants.LEVEL_0_NUMBER;

                    buf.AppendFormat("\tcell{0}_{1} -- cell{2}_{3} [label=\"stairs\", color=\"#6300b0\"]\n", currentFloor,
                        z.Floors[i].EndCell.Id, nextFloor, z.Floors[i + 1].StartCell.Id);
                }
            }
        }
        /// <summary>
        /// A map without a starting position adds no nodes; a stairs edge that names its cells
        /// still makes Graphviz create them, unstyled. The cell holding the start is green;
        /// otherwise the cell holding the end is red.
        /// </summary>
        private static void WriteMap(StringBuilder buf, Map m)
        {
            if (m.StartingPosition == null) return;
            var floor = m.Layer - LayerConstants.LEVEL_0_NUMBER;

            buf.AppendFormat("\n");
            foreach (var cell in m.Cells)
            {
                var node = string.Format("\tcell{0}_{1} [label=\"cell{0}_{1}\"", floor, cell.Id);

                if (cell.Bounds.ContainsPoint(m.StartingPosition))
                {
                    node += ", fillcolor=\"#44CC44\"";
                }
                else if (cell.Bounds.ContainsPoint(m.EndingPosition))
                {
                    node += ", fillcolor=\"#CC4444\"";
                }

                node += "]\n";

                buf.Append(node);
            }
            buf.AppendFormat("\n");
            foreach (var cell in m.Cells)
            {
                foreach (var connection in cell.Connections)
                {
                    // Only the cell on side A writes the edge, so a connection also listed under
                    // cell B is not drawn twice.
                    if (connection.A == cell)
                    {
                        var edge = string.Format("\tcell{0}_{1} -- cell{0}_{2}", floor, connection.A.Id, connection.B.Id);

                        edge += "\n";

                        buf.Append(edge);
                    }
                }
            }
        }
    }
}
