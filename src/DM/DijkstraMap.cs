/*
 * Builds a distance field over a Map grid so that callers can step toward or away from a target
 * cell. Every tile gets a DijkstraPoint. Empty, Wall and HalfHighWall tiles get weight -1 and are
 * never reached. The constructor must run SetWalls (create points), then SetNeighbors (link them),
 * then ClearArray. UpdateWeights floods outward from a target through a reused array queue and
 * sets ChangedFlag. GetLowestNeighbor and GetHighestNeighbor then pick the next step from the
 * resulting weights plus the map's prop values.
 */
using Mapgen;
using Mapgen.Common;

namespace Alsatix.Monocles
{
    /// <summary>
    /// One grid cell. weight is the flood distance: -1 when blocked, MAX_WEIGHT when not reached.
    /// offset is a per-cell penalty. Neighbors holds up to 8 in-bounds adjacent cells, of which the
    /// first NeighborCount are filled.
    /// </summary>
    public class DijkstraPoint
    {
        public int NeighborCount;
        public DijkstraPoint[] Neighbors;
        public float offset;
        public float weight;
        public int x;
        public int y;

        public DijkstraPoint()
        {
            x = 0;
            y = 0;
            weight = DijkstraMap.MAX_WEIGHT;
            offset = 0;
            Neighbors = new DijkstraPoint[8];
            NeighborCount = 0;
        }

        /// <summary>
        /// Blocked cells store weight -1. The neighbor lookups compare Weight with -1, so they only
        /// treat a cell as blocked while its offset is 0.
        /// </summary>
        public float Weight
        {
            get { return weight + offset; }
        }

        public override string ToString()
        {
            return string.Format("[DMPoint {0}x{1} - {2}", x, y, weight);
        }
    }

    public class DijkstraMap
    {
        public const int MAX_WEIGHT = 50;
        /// <summary>
        /// Enqueue neither wraps nor checks bounds. The indices are reset at the start of each
        /// flood, so one flood can hold at most 40000 enqueues.
        /// </summary>
        private readonly DijkstraPoint[] _frontierQueue = new DijkstraPoint[40000];
        private readonly Map _map;
        public bool ChangedFlag;
        private int _dequeueIndex;
        private int _enqueueIndex;

        /// <summary>
        /// Row-major: cell (x, y) lives at x + y * Width.
        /// </summary>
        private readonly DijkstraPoint[] _weights;

        public DijkstraMap(Map m)
        {
            _map = m;
            _weights = new DijkstraPoint[m.Width * m.Height];
            SetWalls();
            SetNeighbors();
            ClearArray();
        }

        public int Layer
        {
            get { return _map.Layer; }
        }

        public int GetWidth()
        {
            return _map.Width;
        }

        public int GetHeight()
        {
            return _map.Height;
        }

        private void SetWalls()
        {
            for (var x = 0; x < _map.Width; ++x)
            {
                for (var y = 0; y < _map.Height; ++y)
                {
                    var index = x + y * _map.Width;
                    _weights[index] = new DijkstraPoint();
                    _weights[index].x = x;
                    _weights[index].y = y;

                    // Only the topmost tile decides whether the cell is blocked.
                    var tile = _map.GetTopmostTile(x, y);
                    switch (tile)
                    {
                        case TileType.Empty:
                        case TileType.Wall:
                        case TileType.HalfHighWall:
                            _weights[index].weight = -1;
                            break;
                        default:
                            // Walkable cells next to a wall get offset 1. This raises their
                            // Weight, so GetLowestNeighbor ranks them below open cells at the same
                            // distance.
                            if (_map.IsWallAdjacent(x, y, false))
                            {
                                _weights[index].offset = 1;
                            }

                            _weights[index].weight = MAX_WEIGHT;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-bounds positions are skipped, so corner cells get 3 neighbors, edge cells 5 and
        /// interior cells 8. Blocked cells are still linked, and the flood filters them out by
        /// weight.
        /// </summary>
        private void SetNeighbors()
        {
            for (var x = 0; x < _map.Width; ++x)
            {
                for (var y = 0; y < _map.Height; ++y)
                {
                    var me = GetSpot(x, y);
                    for (var xx = x - 1; xx <= x + 1; ++xx)
                    {
                        for (var yy = y - 1; yy <= y + 1; ++yy)
                        {
                            if (x == xx && y == yy)
                            {
                                continue;
                            }

                            var maybe = GetSpot(xx, yy);
                            if (maybe != null)
                            {
                                me.Neighbors[me.NeighborCount] = maybe;
                                me.NeighborCount++;
                            }
                        }
                    }
                }
            }
        }

        private void SetWeight(int x, int y, int val)
        {
            _weights[x + y * _map.Width].weight = val;
        }

        /// <summary>
        /// Returns -1 for blocked cells. Otherwise it returns weight + offset + the map's prop
        /// value at the cell.
        /// </summary>
        public float GetWeight(int x, int y)
        {
            var point = _weights[x + y * _map.Width];
            if (point.weight == -1)
            {
                return -1;
            }

            var diff = _map.GetPropValue(x, y);

            return point.Weight + diff;
        }

        public void SetOffset(int x, int y, float amount)
        {
            _weights[x + y * _map.Width].offset = amount;
        }

        /// <summary>
        /// Returns null when no in-bounds, unblocked neighbor exists. It does not compare against
        /// the cell's own weight. On ties the first neighbor in scan order (x outer, y inner) wins,
        /// because IsLowerThan is strict.
        /// </summary>
        public DijkstraPoint GetLowestNeighbor(int x, int y)
        {
            DijkstraPoint low = null;
            for (var xx = x - 1; xx <= x + 1; ++xx)
            {
                for (var yy = y - 1; yy <= y + 1; ++yy)
                {
                    if (xx == x && yy == y)
                    {
                        continue;
                    }

                    var maybe = GetSpot(xx, yy);
                    if (IsLowerThan(maybe, low))
                    {
                        low = maybe;
                    }
                }
            }

            if (low == null || low.Weight == -1)
            {
                return null;
            }

            return low;
        }

        /// <summary>
        /// Picks the neighbor with the largest Weight plus prop value. It returns null when the
        /// cell's own Weight, without prop value, is at least that neighbor's Weight, so it never
        /// steps to a cell that is no higher.
        /// </summary>
        public DijkstraPoint GetHighestNeighbor(int x, int y)
        {
            var me = GetSpot(x, y);
            DijkstraPoint high = null;
            for (var xx = x - 1; xx <= x + 1; ++xx)
            {
                for (var yy = y - 1; yy <= y + 1; ++yy)
                {
                    if (xx == x && yy == y)
                    {
                        continue;
                    }

                    var maybe = GetSpot(xx, yy);
                    if (IsHigherThan(maybe, high))
                    {
                        high = maybe;
                    }
                }
            }

            if (high == null || high.Weight == -1 || me.Weight >= high.Weight)
            {
                return null;
            }

            return high;
        }

        /// <summary>
        /// A null or blocked a is never lower, and any valid a beats a null or blocked b. This lets
        /// the first valid neighbor seed the search. Prop values are included in the comparison.
        /// </summary>
        private bool IsLowerThan(DijkstraPoint a, DijkstraPoint b)
        {
            if (a == null || a.Weight == -1)
            {
                return false;
            }

            if (b == null || b.Weight == -1)
            {
                return true;
            }

            var aVal = _map.GetPropValue(a.x, a.y);
            var bVal = _map.GetPropValue(b.x, b.y);
            return a.Weight + aVal < b.Weight + bVal;
        }

        private bool IsHigherThan(DijkstraPoint a, DijkstraPoint b)
        {
            if (a == null || a.Weight == -1)
            {
                return false;
            }

            if (b == null || b.Weight == -1)
            {
                return true;
            }

            var aVal = _map.GetPropValue(a.x, a.y);
            var bVal = _map.GetPropValue(b.x, b.y);
            return a.Weight + aVal > b.Weight + bVal;
        }

        private DijkstraPoint GetSpot(int x, int y)
        {
            if (x < 0 || y < 0 || x >= _map.Width || y >= _map.Height)
            {
                return null;
            }

            return _weights[x + y * _map.Width];
        }

        /// <summary>
        /// Resets only walkable cells to MAX_WEIGHT. Blocked cells stay at -1, and offsets are left
        /// as they are.
        /// </summary>
        private void ClearArray()
        {
            var arrLen = _map.Width * _map.Height;
            for (var idx = 0; idx < arrLen; ++idx)
            {
                var point = _weights[idx];
                if (point.weight != -1)
                {
                    point.weight = MAX_WEIGHT;
                }
            }
        }

        /// <summary>
        /// Skipped when the start is out of bounds or blocked, or when its weight is already 0,
        /// which happens when the last flood started there. Repeated calls for the same target
        /// therefore do not recompute, and ChangedFlag is only set, never cleared, here.
        /// </summary>
        public void UpdateWeights(int x, int y)
        {
            var startPoint = GetSpot(x, y);
            if (startPoint == null || startPoint.weight == -1 || startPoint.weight == 0)
            {
                return;
            }

            DoFrontierUpdate(x, y);
            ChangedFlag = true;
        }

        /// <summary>
        /// A first-in-first-out flood from the start cell. A neighbor is taken only while its
        /// weight is exactly MAX_WEIGHT, so the first visit fixes its value and later paths never
        /// improve it. Cells that reach MAX_WEIGHT are not expanded, which bounds the flood.
        /// </summary>
        private void DoFrontierUpdate(int x, int y)
        {
            ClearArray();
            ClearQueue();
            var startPoint = GetSpot(x, y);
            startPoint.weight = 0;
            Enqueue(startPoint);
            var currentIdx = 0;
            while (QueueHasItems())
            {
                var current = Dequeue();
                if (current.weight >= MAX_WEIGHT)
                {
                    currentIdx++;
                }
                else
                {
                    for (var idx = 0; idx < current.NeighborCount; ++idx)
                    {
                        var neighbor = current.Neighbors[idx];
                        if (neighbor.weight == -1 || neighbor.weight != MAX_WEIGHT)
                        {
                            continue;
                        }

                        var isDiagonal = current.x - neighbor.x != 0 && current.y - neighbor.y != 0;
                        // A diagonal step adds 1 and an orthogonal step adds 1.5. Example from
                        // start (5,5) at 0: (6,5) gets 1.5 and (6,6) gets 1, and then (7,7),
                        // reached from (6,6), gets 2.
                        var newWeight = isDiagonal ? current.weight + 1f : current.weight + 1.5f;
                        neighbor.weight = newWeight;
                        Enqueue(neighbor);
                    }
                }
            }
        }

        private void ClearQueue()
        {
            _dequeueIndex = 0;
            _enqueueIndex = 0;
        }

        private void Enqueue(DijkstraPoint toEnqueue)
        {
            _frontierQueue[_enqueueIndex] = toEnqueue;
            _enqueueIndex++;
        }

        private DijkstraPoint Dequeue()
        {
            var res = _frontierQueue[_dequeueIndex];
            _dequeueIndex++;
            return res;
        }

        private bool QueueHasItems()
        {
            return _enqueueIndex != _dequeueIndex;
        }
    }
}
