/*
 * Defines the automaton rules and their settings. A Rule turns each board entry into a new value
 * from the number of walls around it. A Ruleset runs its rules in list order on fresh boards, and
 * CellularAutomataParameters bundles the ruleset with the seed density, board size and cell size
 * the generator reads.
 */
using UnityEngine;
using System;
using Mapgen.Common;
using System.Collections.Generic;

namespace Mapgen.CellularAutomata
{
    [Serializable]
    public class Rule
    {
        public int Range;
        public int R1;
        public BoardEntry R1Type;
        public int R2;
        public BoardEntry R2Type;

        
        /// <summary>
        /// Reads only src and writes only dst, so every entry is decided from the previous
        /// generation and not from values already updated in this pass.
        /// </summary>
        public void Apply(Board src, Board dst)
        {
            for (int x = 0; x < src.Width; ++x)
            {
                for (int y = 0; y < src.Height; ++y)
                {
                    dst.SetEntry(x, y, GetValue(src, x, y));
                }
            }
        }

        /// <summary>
        /// With Range 1, R1 2 (Floor) and R2 4 (Wall), a tile with 1 wall around it becomes Floor,
        /// one with 5 becomes Wall, and one with 2 to 4 keeps its value. The R1 test comes first,
        /// so it wins when both could hold.
        /// </summary>
        private BoardEntry GetValue(Board src, int x, int y)
        {
            BoardEntry e = src.GetEntry(x, y);
            int count = src.GetCountInRange(x, y, BoardEntry.Wall, Range);

            if (count < R1)
                return R1Type;
            else if (count > R2)
                return R2Type;

            return e;
        }
    }

    [Serializable]
    public class Ruleset
    {
        public List<Rule> Rules = new List<Rule>();

        /// <summary>
        /// Each rule gets a new board built from the previous result; with no rules the input board
        /// itself is returned.
        /// </summary>
        public Board Apply(Board source)
        {
            foreach (Rule r in Rules)
            {
                Board dest = new Board(source.Width, source.Height);
                r.Apply(source, dest);
                source = dest;
            }

            return source;
        }

        /// <summary>
        /// Adds the same Rule instance iterations times, so the rule runs that many passes and a
        /// later edit to the object affects every pass.
        /// </summary>
        public void AddRule(Rule toAdd, int iterations)
        {
            for (int i = 0; i < iterations; ++i)
            {
                Rules.Add(toAdd);
            }
        }

        private void PrintState(Board b)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int y = 0; y < b.Height; ++y)
            {
                for (int x = 0; x < b.Width; ++x)
                {
                    char c = ' ';

                    switch (b.GetEntry(x, y))
                    {
                        case BoardEntry.Floor:
                            c = '.';
                            break;
                        case BoardEntry.Wall:
                            c = '#';
                            break;
                    }

                    sb.Append(c);
                }

                sb.Append("\n");
            }

            System.Console.WriteLine(sb.ToString());
        }
    }

    [Serializable]
    public class CellularAutomataParameters : MapParameters
    {
        public float SeedAmount;
        public int AreaWidth;
        public int AreaHeight;
        /// <summary>
        /// Cell size in tiles, used by GenerateCells as the divisor when the map is cut into cells.
        /// </summary>
        public int CellWidth;
        public int CellHeight;
        public Ruleset Rules;

        public CellularAutomataParameters() {}
    }

    

}
