/*
 * Hands out items from a source list in shuffled rounds. Every item is drawn once per round before
 * any item repeats, and a new shuffle starts when the round runs out.
 */
using System.Collections.Generic;
using Mapgen;
using Random = System.Random;

namespace Alsatix.Monocles.Gen2
{
    public class Bag<T>
    {
        private readonly List<T> _shuffledList;
        private readonly List<T> _sourceList;

        public Bag(List<T> initList)
        {
            // Only the reference is kept, so changes to the caller's list show up at the next
            // refill.
            _sourceList = initList;
            _shuffledList = new List<T>();
        }

        public T Grab(Random rand)
        {
            // With an empty source list the bag is still empty after refilling, and the index
            // below then throws.
            if (_shuffledList.Count == 0)
            {
                FillBag(rand);
            }

            var ret = _shuffledList[0];
            _shuffledList.RemoveAt(0);

            return ret;
        }

        /// <summary>
        /// Discards whatever is left of the current round and starts a fresh shuffle.
        /// </summary>
        public void Reset(Random rand)
        {
            FillBag(rand);
        }

        private void FillBag(Random rand)
        {
            _shuffledList.Clear();
            _shuffledList.AddRange(_sourceList);
            _shuffledList.Shuffle(rand);
        }
    }
}
