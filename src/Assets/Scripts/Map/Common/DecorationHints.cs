/*
 * A per-tile integer grid of decoration hints stored row by row, where -1 marks a tile with no
 * hint.
 */
namespace Mapgen.Common
{
    public class DecorationHints
    {
        public int[] Hints;

        private readonly int _width;
        private readonly int _height;

        public DecorationHints(int w, int h)
        {
            _width = w;
            _height = h;
            Hints = new int[_width * _height];

            for (int i = 0; i < Hints.Length; ++i)
                Hints[i] = -1;
        }

        /// <summary>
        /// Off-grid positions report no hint, whereas GetHint and SetHint index the array with no
        /// range check.
        /// </summary>
        public bool HasHint(int x, int y)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height)
                return false;

            return Hints[x + (y * _width)] != -1;
        }

        public int GetHint(int x, int y)
        {
            return Hints[x + (y * _width)];
        }

        public void SetHint(int x, int y, int hint)
        {
            Hints[x + (y * _width)] = hint;
        }

    }
}
