using System.Collections.Generic;

namespace Alsatix.Monocles
{
	/// <summary>
	/// Threat each actor has built up against an enemy
	/// </summary>
	public class AggroTable
	{
		private readonly Dictionary<Actor, int> _aggro = new Dictionary<Actor, int>();

		public void IncrementAggro(Actor a, int amount)
		{
			if (a == null)
			{
				return;
			}
			int current;
			_aggro.TryGetValue(a, out current);
			_aggro[a] = current + amount;
		}

		// Drops actors that are gone, dead or on another floor
		public void UpdateTable(int layer)
		{
			var stale = new List<Actor>();
			foreach (var a in _aggro.Keys)
			{
				if (a == null || a.IsDead || a.gameObject.layer != layer)
				{
					stale.Add(a);
				}
			}
			foreach (var a in stale)
			{
				_aggro.Remove(a);
			}
		}

		public Actor GetTopThreat()
		{
			Actor top = null;
			int topAggro = int.MinValue;
			foreach (var entry in _aggro)
			{
				if (entry.Value > topAggro)
				{
					top = entry.Key;
					topAggro = entry.Value;
				}
			}
			return top;
		}
	}
}
