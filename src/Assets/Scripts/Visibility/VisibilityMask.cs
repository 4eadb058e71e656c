/*
 * Builds a line-of-sight polygon around the followed player and renders it with this camera into a
 * quarter-resolution texture that VisibilityImageEffect reads. The mesh is a fan of NumTris
 * triangles around a shared center. Each LateUpdate, while the effect exists and is enabled, one
 * ray per slice is cast against the visibility layer, and the outer vertices are eased toward
 * where the rays stop.
 */
using UnityEngine;
using Alsatix.Monocles;

namespace Alsatix.Monocles
{
	[RequireComponent(typeof(Camera))]
	public class VisibilityMask : MonoBehaviour
	{
		public MeshFilter Filter;
		public Player Follow;
		public VisibilityImageEffect ImgEffect;
		public float LerpAmount = 1.0f;
		public int NumTris = 360;
		public MeshRenderer Renderer;
		public RenderTexture RenderTex;
		public float Radius = 20.0f;
		public GameObject VisMeshObj;

		void Start()
		{
			// Quarter of the screen size with a 32-bit depth buffer; for example, 1920x1080 gives
			// 480x270. OnDestroy releases it.
			RenderTex = new RenderTexture(Screen.width / 4, Screen.height / 4, 32);
			GetComponent<Camera>().targetTexture = RenderTex;

			// The effect may not exist yet. LateUpdate keeps looking for it and hands over the
			// texture once it appears.
			ImgEffect = FindObjectOfType(typeof(VisibilityImageEffect)) as VisibilityImageEffect;
			if (ImgEffect != null)
			{
				ImgEffect.VisibilityTexture = RenderTex;
			}

			CreateMesh();
			Renderer.sortingLayerName = "Fog";
		}

		void OnDestroy()
		{
			Destroy(RenderTex);
		}

		void CreateMesh()
		{
			if (Filter.mesh == null)
			{
				Filter.mesh = new Mesh();
			}
			Mesh mesh = Filter.mesh;
			mesh.MarkDynamic();
			// Each triangle has three unshared vertices. Index 3i is the center, 3i+1 the edge at
			// the next angle and 3i+2 the edge at this angle, which UpdateMesh relies on.
			Vector3[] verts = new Vector3[NumTris * 3];
			Vector2[] uvs = new Vector2[NumTris * 3];
			int[] tris = new int[NumTris * 3];

			int count = 0;
			for (int ii = 0; ii < NumTris; ii++)
			{
				// For example, NumTris 360 gives slices of one degree each.
				float a1 = Mathf.PI * 2.0f * ((float)ii / NumTris);
				float a2 = Mathf.PI * 2.0f * ((float)(ii + 1) / NumTris);

				verts[count] = Vector3.zero;
				verts [count+1] = new Vector3 (Radius * Mathf.Cos (a2), Radius * Mathf.Sin (a2), 0.0f);
				verts [count+2] = new Vector3 (Radius * Mathf.Cos (a1), Radius * Mathf.Sin (a1), 0.0f);

				tris [count] = count;
				tris [count + 1] = count + 1;
				tris [count + 2] = count + 2;

				count += 3;
			}

			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = tris;
		}

		void LateUpdate()
		{
			if (Follow == null)
			{
				return;
			}

			if (ImgEffect == null)
			{
				ImgEffect = FindObjectOfType(typeof(VisibilityImageEffect)) as VisibilityImageEffect;
				if (ImgEffect != null)
				{
					ImgEffect.VisibilityTexture = RenderTex;
				}
			}

			if (ImgEffect == null || !ImgEffect.Enabled)
			{
				return;
			}
			VisMeshObj.transform.position = Follow.transform.position;
			UpdateMesh();
		}

		void UpdateMesh()
		{
			Mesh mesh = Filter.mesh;
			Vector3[] verts = mesh.vertices;

			// Selects the single layer ten above the followed player's layer.
			int visMask = 1 << (Follow.gameObject.layer + 10);

			Vector3 center = Follow.transform.position;
			// z is flattened so the rays stay in the XY plane.
			center.z = 0.0f;
			Vector3[] rays = new Vector3[NumTris];
			float angRatio = 2 * Mathf.PI / NumTris;
			for (int ii = 0; ii < NumTris; ii++)
			{
				float ang = ii * angRatio;
				Vector3 dir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang));
				RaycastHit hit;
				if (Physics.Raycast(center, dir, out hit, Radius, visMask))
				{
					// Ray ends are stored relative to the center, matching the mesh, which
					// VisMeshObj places at the player.
					rays[ii] = hit.point - center;
				}
				else
				{
					rays[ii] = dir * Radius;
				}
			}

			for (int ii = 0; ii < NumTris; ii++)
			{
				// Here we lerp each location between its current position and where we want it to be.
				// This smooths out the motion of the overall polygon. However, this has the side-effect
				// of the points not really ever reaching their target position...
				int first = ii * 3 + 2;
				// A LerpAmount of 1 snaps each vertex to its ray end, and 0.5 covers half the gap
				// each frame. The last slice wraps to ray 0 to close the fan.
				verts[first] = Vector3.Lerp(verts[first], rays[ii], LerpAmount);
				first--;

				Vector3 second;
				if (ii == NumTris - 1)
				{
					second = rays[0];
				}
				else
				{
					second = rays[ii + 1];
				}
				verts[first] = Vector3.Lerp(verts[first], second, LerpAmount);
			}
			mesh.vertices = verts;
		}
	}
}
