/*
 * Rolls a chosen loot table many times and reports how often each result and each loot type came
 * up. ListTables loads mods and fills the dropdown from the loot-table catalog. OnStartLootTest
 * parses the iteration count, stops any running test and starts PerformTest. That coroutine rolls
 * IterationsPerFrame times per frame and tallies the rolls through IncrementResults. It rewrites
 * ResultsLabel after every frame and once more at the end.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alsatix.Monocles;

public class LootTester : MonoBehaviour
{
	/// <summary>
	/// Tally key for rolls that return null; those rolls are counted under LootType.Unknown.
	/// </summary>
	private const string NODROP = "nodrop";

	public Dropdown TableList;
	public InputField IterationsInput;

	public Text ResultsLabel;

	public int IterationsPerFrame;

	private Coroutine _startedTest;
	
	// Use this for initialization
	void Start () {
		ListTables();
	}

	public void OnStartLootTest() {
		if (_startedTest != null)
		{
			StopCoroutine(_startedTest);
		}
		ModLoader.LoadAllMods();
		var name = TableList.options[TableList.value].text;
		int iterations;
		// The previous test has already been stopped here, so a non-numeric count leaves no test
		// running.
		if (!int.TryParse(IterationsInput.text, out iterations)) {
			ResultsLabel.text = "Iterations must be a whole number";
			return;
		}
		_startedTest = StartCoroutine(PerformTest(name, iterations));
	}

	IEnumerator PerformTest(string name, int iterations) {
		var count = 0;

		var table = Catalog<LootTable>.GetEntryByName(name);

		var results = new Dictionary<string, int>();
		var types = new Dictionary<LootType, int>();

		var start = DateTime.Now;
		while (count < iterations) {
			// Batching keeps frames short, and the inner check trims the last batch: 10 iterations
			// at 4 per frame roll 4, then 4, then 2.
			for (var i = 0; i < IterationsPerFrame; i++) {
				if (count >= iterations) {
					break;
				}

				var result = table.Roll();
				if (result == null) {
					IncrementResults(results, types, NODROP, LootType.Unknown);
				} else {
					// A non-null result is a Loot catalog name, looked up only to get its type for
					// the per-type tally.
					var loot = Catalog<Loot>.GetEntryByName(result);
					IncrementResults(results, types, result, loot.LootType);
				}
				count++;
			}
			UpdateResultsField (results, types, count, false, start);
			yield return null;
		}

		UpdateResultsField (results, types, iterations, true, start);
	}

	void UpdateResultsField(Dictionary<string, int> dict, Dictionary<LootType, int> types, int iterations, bool finished, DateTime startTime) {
		var now = DateTime.Now;
		var spent = now - startTime;

		List<KeyValuePair<string, int>> entries = dict.ToList ();
		StringBuilder sb = new StringBuilder ();

		var nodropCount = 0;
		// The third column is the share of all rolls and the fourth the share of rolls that
		// dropped something. For example, 100 rolls with 20 no-drops give itemCount 80, so an item
		// seen 8 times shows 0.0800 and 0.1000.
		var itemCount = iterations;

		if (dict.ContainsKey (NODROP)) {
			nodropCount = dict [NODROP];
			itemCount -= nodropCount;
		}
		 
		// Sorts entries by count, largest first.
		entries.Sort (delegate (KeyValuePair<string, int> a, KeyValuePair<string, int> b) {
			return b.Value.CompareTo (a.Value);
		});

		sb.AppendLine ("Test complete? " + finished);
		sb.AppendLine ("Iteration Count: " + iterations);
		sb.AppendLine ("Time spent: " + spent);
		sb.AppendLine ();

		sb.AppendLine ("Combined stats:\n");
		foreach (var kvp in types) {
			sb.AppendFormat ("{0,-60}:\t{1,-10}\t{2:0.0000}\t\t{3:0.0000}\n", kvp.Key, kvp.Value, (float)kvp.Value / iterations, (float)kvp.Value / itemCount);
		}

		sb.AppendLine ();
		foreach (var kvp in entries) {
			var itemCalc = (float)kvp.Value / itemCount;

			// The no-drop row's item share is forced to 0 because it is not an item.
			if (kvp.Key == NODROP)
				itemCalc = 0;
			
			sb.AppendFormat ("{0,-60}:\t{1,-10}\t{2:0.0000}\t\t{3:0.0000}\n", kvp.Key, kvp.Value, (float)kvp.Value / iterations, itemCalc);
		}

		ResultsLabel.text = sb.ToString ();
	}

	void IncrementResults(Dictionary<string, int> dict, Dictionary<LootType, int> types, string key, LootType type) {
		if (types.ContainsKey (type)) {
			types [type]++;
		} else {
			types [type] = 1;
		}

		if (dict.ContainsKey (key)) {
			dict[key]++;
		} else {
			dict [key] = 1;
		}
	}

	public void ListTables() {
		TableList.ClearOptions ();

		ModLoader.LoadAllMods ();

		var tables = Catalog<LootTable>.GetAllEntries();

		foreach (var t in tables) {
			TableList.options.Add (new Dropdown.OptionData (t.Name));
		}
	}
}
