/*
 * Reload destroys the previous container, reloads mods and instantiates TestPrefab. It then
 * creates one playing DataDrivenParticleEffect as a child of that container for each ParticleData
 * catalog entry.
 */
using UnityEngine;
using Alsatix.Monocles;

public class ParticleSystemTester : MonoBehaviour
{
	const int PER_LINE = 5;

	GameObject instance;

	public GameObject TestPrefab;

	// Use this for initialization
	void Start () {
		Reload ();
	}

	public void Reload() {
		if (instance != null)
			Destroy (instance);

		ModLoader.LoadAllMods ();

		instance = Instantiate(TestPrefab);

		var systems = Catalog<ParticleData>.GetAllEntries ();

		var start = new Vector3 (-6, 3, 0);

		for (var i = 0; i < systems.Count; i ++) {
			var p = systems [i];
			var go = new GameObject (p.Name);

			var ps = go.AddComponent<DataDrivenParticleEffect> ();
            ps.Data = p;
            ps.Play();

			// Entries are laid out five per row, 5 units apart, starting at (-6, 3). Entry 7 gets
			// x 2 and y 1, so its local position is (4, -2, 0).
			var x = i % PER_LINE;
			var y = i / PER_LINE;

			var position = start + new Vector3 (x * 5, y * -5, 0);

			go.transform.parent = instance.transform;
			go.transform.localPosition = position;
		}
	}
}
