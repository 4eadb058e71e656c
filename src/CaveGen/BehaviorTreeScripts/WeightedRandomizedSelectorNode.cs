using System;
using System.Collections.Generic;
using Powers;
using TinyJSON;

namespace Alsatix.Monocles {
	/// <summary>
	/// Class that allows a node to be selected and run out of a group of nodes, based on chance.
	/// ie. node a has a 20% chance to run, while node b has an 80% chance to run. The net result
	/// of this is that we will see node a run on 20% of the ticks, and node b will run on the other
	/// 80% of the ticks.
	/// </summary>
	public class WeightedRandomizedSelectorNode : CompositeNode {
		[Exclude] private int _maxChance;

		/// <summary>
		/// The chances that each child will run. The length of this list is expected to match that
		/// of the children.
		/// </summary>
		public List<int> Chances;

		[Exclude] private int _selection = -1;

		public WeightedRandomizedSelectorNode() {
			Chances = new List<int>();
		}

		public override Node Clone() {
			var clone = new WeightedRandomizedSelectorNode();
			clone.Chances.AddRange(Chances);
			foreach (var child in Children) {
				clone.Children.Add(child.Clone());
			}
			return clone;
		}

		public override void Reset() {
			base.Reset();
			_selection = -1;
		}

		public override ReturnState Tick(Context c) {
			if (_finished) return _finalState;

			// The child is chosen once per run, and later ticks keep ticking the same child until
			// it finishes. Reset clears the choice.
			if (_currentState == ReturnState.Unvisited) {
				DetermineMaxChance();

				// Draws in [0, total) and walks the weights, subtracting each one. With Chances
				// {20, 80}, a draw of 35 skips child 0, leaves 15 and selects child 1.
				var selected = UnityEngine.Random.Range(0, _maxChance);

				for (var i = 0; i < Chances.Count; i++) {
					if (selected < Chances[i]) {
						_selection = i;
						break;
					} else {
						selected -= Chances[i];
					}
				}

				// If nothing was picked, the first child is used. This happens when all weights
				// are zero, because Range(0, 0) returns 0 and no weight exceeds it.
				if (_selection == -1) {
					UnityEngine.Debug.LogWarning("WeightedRandomizedSelectorNode did not successfully select a node!");
					_selection = 0;
				}
			}

			var child = Children[_selection];
			var state = child.Tick(c);

			if (state != ReturnState.Running) {
				return SetFinalState(state);
			}

			return SetCurrentState(ReturnState.Running);
		}

		private void DetermineMaxChance() {
			_maxChance = 0;
			for (var i = 0; i < Chances.Count; i++) {
				_maxChance += Chances[i];
			}
		}
	}
}
