/*
 * Builds rendered and collision layers for a generated Map and keeps them current while the game
 * runs. InitializeFromMap turns the map's floor, walls, roof and collision layers into
 * TilemapLayers. Each of these is drawn by a child TilemapLayerObject, created the first time it
 * is requested. Update then advances animated tiles in every listed layer and passes the changed
 * tile indices to that layer's object.
 */
using System;
using System.Collections.Generic;
using Mapgen.Common;
using UnityEngine;

namespace Vizier
{
	/// <summary>
	/// A component that contains the "tiles" that make up rooms.
	/// </summary>
	public class Tilemap : MonoBehaviour
	{
		public List<TilemapLayer> Layers;
		public Map Map;
		public System.Random Rand;
		public Tileset Tileset;
		private List<TilemapLayerObject> _layerObjects;

		public void InitializeFromMap(Map map, System.Random rand)
		{
			Map = map;
			Rand = rand;
			Layers = new List<TilemapLayer>();
			_layerObjects = new List<TilemapLayerObject>();

			var floorLayer = new TilemapLayer(this);
			floorLayer.CreateExplicitLayer(map.FindLayer("floor"));
			Layers.Add(floorLayer);

			// The shadow layer is passed to the ground build but not added to Layers, so Update
			// never animates or redraws it.
			TilemapLayer shadowLayer = new TilemapLayer(this);
			shadowLayer.CreateExplicitLayer(map.FindLayer("shadow"));

			// Each Build helper clears the layer's dirty flag after the mesh is made, so the next
			// Update only sends later changes.
			BuildGroundLayer(floorLayer, "Default", 0, gameObject.layer, shadowLayer);

			var wallsLayer = new TilemapLayer(this);
			wallsLayer.CreateWallLayer(map.FindLayer("walls"));
			Layers.Add(wallsLayer);

			BuildWallLayer(wallsLayer, "Players", gameObject.layer);

			var roofLayer = new TilemapLayer(this);
			roofLayer.IsRoof = true;
			roofLayer.CreateExplicitLayer(map.FindLayer("roof"));
			Layers.Add(roofLayer);

			BuildLayer(roofLayer, "Ceiling", 0, gameObject.layer);

			var collisionLayer = new TilemapLayer(this);
			collisionLayer.CreateExplicitLayer(map.FindLayer("collision"));
			Layers.Add(collisionLayer);

			BuildCollision(collisionLayer, CollisionType.Full);

			// The half-height collision layer is optional and is built only when the map has one.
			MapLayer halfLayer = map.FindLayer("collision-half");
			if (halfLayer != null)
			{
				TilemapLayer halfCollision = new TilemapLayer(this);
				halfCollision.CreateExplicitLayer(map.FindLayer("collision-half"));
				Layers.Add(halfCollision);
				BuildCollision(halfCollision, CollisionType.HalfHeight);
			}

		}

		private void Update()
		{
			CheckForUpdates(Time.deltaTime);
		}

		/// <summary>
		/// The dirty index buffer is handed to the layer object before the flag is cleared, since
		/// clearing resets the count that makes those entries valid.
		/// </summary>
		private void CheckForUpdates(float delta)
		{
			for (int i = 0; i < Layers.Count; i++)
			{
				TilemapLayer layer = Layers[i];
				layer.UpdateAnimatedTiles(delta);

				if(layer.IsDirty)
				{
					int count;
					int[] dirtyTiles = layer.GetDirtyTiles(out count);
					var handler = GetObjectForLayer(layer);
					handler.UpdateMeshTiles(dirtyTiles, count);
					layer.ClearDirtyFlag();
				}
			}
		}

		private void BuildWallLayer(TilemapLayer toBuild, string sortLayer, int unityLayer)
		{
			TilemapLayerObject layerObject = GetObjectForLayer(toBuild);
			layerObject.BuildWallLayer(sortLayer, unityLayer);
			toBuild.ClearDirtyFlag();
		}

		private void BuildGroundLayer(TilemapLayer toBuild, string sortLayer, int orderInLayer, int unityLayer, TilemapLayer shadowLayer)
		{
			TilemapLayerObject layerObject = GetObjectForLayer(toBuild);
			layerObject.BuildGroundLayer(sortLayer, orderInLayer, unityLayer, shadowLayer);
			toBuild.ClearDirtyFlag();
		}

		private void BuildLayer(TilemapLayer toBuild, string sortLayer, int orderInLayer, int unityLayer)
		{
			TilemapLayerObject layerObject = GetObjectForLayer(toBuild);
			layerObject.Build(sortLayer, orderInLayer, unityLayer);
			toBuild.ClearDirtyFlag();
		}

		/// <summary>
		/// Unlike the other build helpers, this one leaves the dirty flag as it is.
		/// </summary>
		private void BuildCollision(TilemapLayer toBuild, CollisionType type)
		{
			TilemapLayerObject layerObject = GetObjectForLayer(toBuild);
			layerObject.CreateCollisionMesh(type);
		}

		/// <summary>
		/// Layer objects are matched by reference with a linear search. A layer that has no object
		/// yet gets a new child object here.
		/// </summary>
		private TilemapLayerObject GetObjectForLayer(TilemapLayer toBuild)
		{
			for (int i = 0; i < _layerObjects.Count; i++)
			{
				TilemapLayerObject current = _layerObjects[i];
				if (current.Layer == toBuild)
					return current;
			}

			return CreateObjectForLayer(toBuild);
		}

		private TilemapLayerObject CreateObjectForLayer(TilemapLayer layer)
		{
			// The child GameObject is named after the layer and parented to this transform.
			GameObject obj = new GameObject(layer.Name);
			TilemapLayerObject toBuild = obj.AddComponent<TilemapLayerObject>();
			obj.transform.parent = transform;
			toBuild.Layer = layer;
			_layerObjects.Add(toBuild);
			return toBuild;
		}
	}
}
