using System;
using System.Collections.Generic;
using System.IO;
using Mapgen.Common;
using TinyJSON;
using UnityEngine;

namespace Mapgen.SectionedMap
{
	[Serializable]
	public class SectionedMapParameters : MapParameters
	{
		public int BackFacingWallTile;
		public int CellHeight;
		public int CellWidth;
		public int DefaultRoofTile;
		public int NumCols;
		public int NumRows;
		public List<string> SectionFolders;
		public int SectionHeight;
		public int SectionWidth;
	}

	public class SectionedMapGenerator
	{
		private SectionedMapParameters _params;
		private readonly System.Random _rand;
		private SectionRequirements[] _requirements;

		//the list of sections we'll have to work with
		private TMXMapData[] _selectedSections;
		private List<TMXMapData> AvailableSections;

		public SectionedMapGenerator(System.Random rand)
		{
			_rand = rand;
		}

		public Map Generate(SectionedMapParameters p)
		{
			_params = p;

			LoadAllSections();

			var success = GenerateLayout();
			if (!success)
			{
				return null;
			}
			SelectSections(_requirements);

			if (!AllSectionsValid())
			{
				return null;
			}

			var result = CreateMap();
			PlaceExits(result);
			ConnectCells(result);

			return result;
		}

		private bool AllSectionsValid()
		{
			foreach (var t in _selectedSections)
			{
				if(t == null)
				{
					return false;
				}
			}

			return true;
		}
		
		private void LoadAllSections()
		{
			AvailableSections = new List<TMXMapData>();
			foreach (var folder in _params.SectionFolders)
			{
				var path = Path.Combine(Alsatix.Monocles.ModLoader.GetPathRoot(), folder);
				if (!Directory.Exists(path))
				{
					Debug.LogError("Error generating map, '" + path + "' is not a valid folder");
					continue;
				}
				var filesInFolder = Directory.GetFiles(path, "*.json", SearchOption.AllDirectories);
				foreach (var file in filesInFolder)
				{
					var jsonString = File.ReadAllText(file);
					var data = JSON.Load(jsonString).Make<TMXMapData>();
					data.name = file;
					AvailableSections.Add(data);
				}
			}
		}

		// this function manages the higher level steps of creating the unique map layout
		private bool GenerateLayout()
		{
			//since this is a grid we just need to know how many rows and columns their are
			//then we can generate all the lookup data we need
			_requirements = new SectionRequirements[_params.NumRows * _params.NumCols];
			for (var col = 0; col < _params.NumCols; col++)
			{
				for (var row = 0; row < _params.NumRows; row++)
				{
					var s = new SectionRequirements();
					s.x = col;
					s.y = row;
					_requirements[col + row * _params.NumCols] = s;
				}
			}

			//now we need to generate the main path
			return GenerateMainPath();
		}

		// the general layout is much more easily generated if we work backwards from the goal
		// step 1: create a main path that's long enough
		// step 2: From the tiles that are left, remove some and create dead ends
		// step 3: fill in the rest of the tiles to make loops
		private bool GenerateMainPath()
		{
			var pathLength = (_params.NumRows * _params.NumCols) / 2 + _rand.Next(-2, 5);

			//choose a random spot for the start
			var start = _requirements[_rand.Next(0, _requirements.Length)];
			start.Start = true;

			//we'll need it in a list for comparisons and for checking things against it
			var mainPath = new List<SectionRequirements>();

			var success  = AttemptPathGeneration(mainPath, start, pathLength);

			//sometimes it fails to generate a complete path, try until it makes a full path; one that can't be made (e.g. longer than the grid) fails the layout
			var attempts = 0;
			while (!success)
			{
				if (++attempts > 1000)
				{
					return false;
				}
				mainPath.Clear();
				success = AttemptPathGeneration(mainPath, start, pathLength);
			}

			DecorateMainPath(mainPath);

			// Step 2: Take some of the remaining tiles and make dead ends that are frozen, that can't connect to anything else
			var remaining = Array.FindAll(_requirements, toCheck => !mainPath.Contains(toCheck));

			var remainingList = new List<SectionRequirements>(remaining); // copy remaining for later use
			PlaceDeadEnds(remainingList, mainPath);

			// Step 3: Take the rest of the tiles and make sure they all connect based on adjacency and attempt to make them reach back to the main path
			return ConnectRemainingTiles(remainingList);
		}

		private bool ConnectRemainingTiles(List<SectionRequirements> remaining)
		{
			var placed = new List<SectionRequirements>();

			var frozenTiles = new List<SectionRequirements>();
			foreach (var tile in _requirements)
			{
				if (tile.Frozen)
				{
					frozenTiles.Add(tile);
				}
			}

			// prefer to connect tiles that are directly adjacent to the main path at first
			var fromMainPath = remaining.FindAll(toCheck => !toCheck.Frozen && !toCheck.MainPath && AdjacentToMainPath(toCheck));

			var targetToConnect = fromMainPath.Count / 2;
			while (placed.Count < targetToConnect)
			{
				var toConnect = fromMainPath[_rand.Next(0, fromMainPath.Count)];
				if (placed.Contains(toConnect))
				{
					continue;
				}

				var nearby = FindNearbyOptions(toConnect);
				foreach (var option in nearby)
				{
					if (!option.MainPath)
					{
						continue;
					}

					toConnect.ConnectTo(option);
					toConnect.Visited = true;

					placed.Add(toConnect);
					remaining.Remove(toConnect);

					break;
				}
			}

			// now that we've manually connected a few of them it can find the rest
			while (remaining.Count > 0)
			{
				SectionRequirements toConnect = null;
				// prefer to connect tiles that are adjacent to connected tiles
				var nearPath = remaining.FindAll(toCheck => toCheck.IsAdjacentTo(placed));
				if (nearPath.Count > 0)
				{
					toConnect = nearPath[_rand.Next(0, nearPath.Count)];
				}
				else
				{
					// then tiles that are adjacent to the main path
					var nearEnd = remaining.FindAll(toCheck => AdjacentToMainPath(toCheck));
					if (nearEnd.Count == 0)
					{
						Debug.LogWarning("No placable tiles! Early exit of generator");
						return false;
					}
					toConnect = nearEnd[_rand.Next(0, nearEnd.Count)];

					// force it to connect to the main path
					var nearby = FindNearbyOptions(toConnect);
					foreach (var option in nearby)
					{
						if (!option.MainPath)
						{
							continue;
						}

						toConnect.ConnectTo(option);

						placed.Add(toConnect);
						remaining.Remove(toConnect);

						break;
					}

					continue;
				}
				
				// find a nearby tile to connect to
				var options = FindNearbyOptions(toConnect, frozenTiles);
				var alreadyConnected = options.FindAll(toCheck => placed.Contains(toCheck));

				// if it's not adjacent to a placed tile something has gone wrong
				if (alreadyConnected.Count == 0)
				{
					continue;
				}

				// pick a connection from the options
				var pick = alreadyConnected[_rand.Next(0, alreadyConnected.Count)];
				toConnect.ConnectTo(pick);

				// remove it from the list of options for more connections
				options.Remove(pick);

				// make a brand new connection
				var toMake = _rand.Next(1, 5);
				var current = toConnect.GetConnectionCount();
				while (current < toMake)
				{
					if (options.Count == 0)
					{
						break;
					}
					var option = options[_rand.Next(0, options.Count)];
					if (toConnect.IsConnected(option))
					{
						options.Remove(option);
						continue;
					}
					toConnect.ConnectTo(option);
					options.Remove(option);
					current++;
				}
				placed.Add(toConnect);
				remaining.Remove(toConnect);
			}
			return true;
		}

		private bool AdjacentToMainPath(SectionRequirements toCheck)
		{
			var nearby = FindNearbyOptions(toCheck);
			foreach (var option in nearby)
			{
				if (option.MainPath)
				{
					return true;
				}
			}

			return false;
		}

		private void PlaceDeadEnds(List<SectionRequirements> remaining, List<SectionRequirements> mainPath)
		{
			var pick = _rand.Next(2, 4);
			var placed = 0;

			var exclude = new List<SectionRequirements>(mainPath);
			while (placed < pick && remaining.Count > 0)
			{
				var toConnect = remaining[_rand.Next(0, remaining.Count)];
				if (toConnect.Visited)
				{
					placed++;
					continue;
				}

				var options = FindNearbyOptions(toConnect, exclude);

				// avoid messing things up later by connecting to non generated sections
				if (options.Count == 0)
				{
					placed++;
					continue;
				}

				var dest = options[_rand.Next(0, options.Count)];

				toConnect.ConnectTo(dest);
				toConnect.Frozen = true;
				remaining.Remove(toConnect);

				exclude.Add(toConnect); //prevent making another find connect back to this
				dest.Visited = true; // prevent making things link back into the dead end

				placed++;
			}
		}

		private void DecorateMainPath(List<SectionRequirements> path)
		{
			//make sure they're all connected to the right tiles
			for (var i = 0; i < path.Count - 1; i++)
			{
				path[i].ConnectTo(path[i + 1]);
			}

			//make sure they're all marked as good
			foreach (var x in path)
			{
				x.MainPath = true;
			}

			path[0].Frozen = true;
			path[path.Count - 1].Frozen = true;
			path[path.Count - 1].End = true;
		}

		//attempts to place a path randomly, does not backtrack because that'll be harder to code up
		private bool AttemptPathGeneration(List<SectionRequirements> path, SectionRequirements start, int length)
		{
			path.Add(start);
			var current = start;

			//anywhere it's not currently placed is probably good
			while (path.Count < length)
			{
				var nearby = FindNearbyOptions(current, path);
				if (nearby.Count == 0)
				{
					return false;
				}

				current = nearby[_rand.Next(0, nearby.Count)];
				path.Add(current);
			}

			return true;
		}

		private List<SectionRequirements> FindNearbyOptions(SectionRequirements from, List<SectionRequirements> toExclude = null)
		{
			var options = new List<SectionRequirements>();

			var next = GetRequirementsAt(from.x + 1, from.y);
			if (next != null)
			{
				if (toExclude == null || !toExclude.Contains(next))
				{
					options.Add(next);
				}
			}

			next = GetRequirementsAt(from.x - 1, from.y);
			if (next != null)
			{
				if (toExclude == null || !toExclude.Contains(next))
				{
					options.Add(next);
				}
			}

			next = GetRequirementsAt(from.x, from.y + 1);
			if (next != null)
			{
				if (toExclude == null || !toExclude.Contains(next))
				{
					options.Add(next);
				}
			}

			next = GetRequirementsAt(from.x, from.y - 1);
			if (next != null)
			{
				if (toExclude == null || !toExclude.Contains(next))
				{
					options.Add(next);
				}
			}

			return options;
		}

		private SectionRequirements GetRequirementsAt(int x, int y)
		{
			if (x < 0 || x >= _params.NumCols || y < 0 || y >= _params.NumRows)
			{
				return null;
			}
			return _requirements[x + y * _params.NumCols];
		}

		private void SelectSections(SectionRequirements[] requirements)
		{
			_selectedSections = new TMXMapData[_params.NumRows * _params.NumCols];
			for (var i = 0; i < requirements.Length; i++)
			{
				_selectedSections[i] = FindSection(requirements[i].ToString());
			}
		}

		private TMXMapData FindSection(string paths)
		{
			var needsNorth = paths.IndexOf('n') > -1;
			var needsSouth = paths.IndexOf('s') > -1;
			var needsEast = paths.IndexOf('e') > -1;
			var needsWest = paths.IndexOf('w') > -1;

			var possibilities = new List<TMXMapData>();
			foreach (var s in AvailableSections)
			{
				if (needsNorth != s.properties.ContainsKey("north"))
				{
					continue;
				}

				if (needsSouth != s.properties.ContainsKey("south"))
				{
					continue;
				}

				if (needsEast != s.properties.ContainsKey("east"))
				{
					continue;
				}

				if (needsWest != s.properties.ContainsKey("west"))
				{
					continue;
				}

				possibilities.Add(s);
			}

			// no possibilities, log it for debugging
			if (possibilities.Count == 0)
			{
				Debug.LogError("No map sections found for path layout: " + paths);
				return null;
			}

			var result = possibilities[_rand.Next(0, possibilities.Count)];
			Debug.Log("Returning " + result.name + " for path: " + paths);
			return result;
		}


		private Map CreateMap()
		{
			var map = new Map(_params.NumCols * _params.SectionWidth, _params.NumRows * _params.SectionHeight,
												MapType.Sectioned);

			const float minOffset = 0.00001f;
			map.AddLayer(CreateLayer("floor", map.Width, map.Height, 0));
			map.AddLayer(CreateLayer("shadow", map.Width, map.Height, -minOffset));
			map.AddLayer(CreateLayer("walls", map.Width, map.Height, 0));
			map.AddLayer(CreateLayer("roof", map.Width, map.Height + 1, -2 * minOffset));
			map.AddLayer(CreateLayer("collision", map.Width, map.Height, -3 * minOffset));

			for (var col = 0; col < _params.NumCols; col++)
			{
				for (var row = 0; row < _params.NumRows; row++)
				{
					var x = col * _params.SectionWidth;
					var y = row * _params.SectionHeight;
					var section = _selectedSections[col + row * _params.NumCols];
					CopySectionAtLocation(map, section, x, y);
				}
			}

			AddWallAroundEdge(map);

			map.Cells = GenerateCells(map);

			return map;
		}

		private void AddWallAroundEdge(Map map)
		{
			var floorLayer = map.FindLayer("floor");
			var wallLayer = map.FindLayer("walls");
			var roofLayer = map.FindLayer("roof");
			var collisionLayer = map.FindLayer("collision");

			for (var y = 0; y < map.Height; y ++)
			{
				for (var x = 0; x < map.Width; x ++)
				{
					if (x != 0 && x != map.Width - 1 && y != 0 && y != map.Height - 1)
					{
						continue;
					}

					floorLayer.SetTile(x, y, TileType.Floor);
					floorLayer.DecorationHints.SetHint(x, y, _params.BackFacingWallTile);
					collisionLayer.SetTile(x, y, TileType.Wall);
					collisionLayer.DecorationHints.SetHint(x, y, 255);
					wallLayer.SetTile(x, y, TileType.Wall);
					wallLayer.DecorationHints.SetHint(x, y, _params.BackFacingWallTile);
					roofLayer.SetTile(x, y, TileType.Floor);
					roofLayer.DecorationHints.SetHint(x, y, _params.DefaultRoofTile);
					roofLayer.SetTile(x, y + 1, TileType.Floor);
					roofLayer.DecorationHints.SetHint(x, y + 1, _params.DefaultRoofTile);
				}
			}
		}

		private void CopySectionAtLocation(Map map, TMXMapData section, int bx, int by)
		{
			for (var x = 0; x < section.width; x++)
			{
				for (var y = 0; y < section.height; y++)
				{
					var mx = x + bx;
					var my = y + by;

					WriteToLayer(map, "floor", mx, my, section, x, y);
					WriteToLayer(map, "shadow", mx, my, section, x, y);
					WriteToLayer(map, "roof", mx, my, section, x, y);

					WriteToLayer(map, "collision", mx, my, section, x, y, true);
					WriteToWallLayer(map, "floor", mx, my, section, x, y);
				}
			}
		}

		private void WriteToLayer(Map map, string layerName, int mx, int my, TMXMapData section, int sx, int sy, bool isCollisionLayer = false) //copies just the tile index
		{
			var t = section.FindLayer(layerName).GetTile(sx, sy);
			var realIndex = t - 1;

			var layer = map.FindLayer(layerName);

			if (isCollisionLayer)
			{
				var type = TileType.Empty;
				switch (realIndex)
				{
					case 254: // half high wall
						type = TileType.HalfHighWall;
						break;
					case 255: // full high wall
						type = TileType.Wall;
						break;
				}
				
				layer.SetTile(mx, my, type);
			}
			else
			{
				
				layer.SetTile(mx, my, realIndex == -1 ? TileType.Empty : TileType.Floor);
			}
			layer.DecorationHints.SetHint(mx, my, realIndex);
			
			//if we need to spawn a prop we'll add that now
			var key = realIndex.ToString();
			var tileProperties = section.tilesets[0].tileproperties;
			if (tileProperties != null && tileProperties.ContainsKey(key))
			{
				var prop = tileProperties[key];
				if (!String.IsNullOrEmpty(prop.spawn))
				{
					var spawn = new PropSpawn();
					spawn.PropName = prop.spawn;
					spawn.Location = new Vector3(mx, my, 0);
					map.SpawnList.Add(spawn);
				}
			}
			//NOTE: we are NOT carrying over tile properties to the decoration hints at this time
		}

		private void WriteToWallLayer(Map map, string sourceLayer, int mx, int my, TMXMapData section, int sx, int sy)
		{
			var t = section.FindLayer(sourceLayer).GetTile(sx, sy);
			var realIndex = t - 1;
			CustomTileProperties tp = null; 
			if(section.tilesets[0].tileproperties != null && section.tilesets[0].tileproperties.ContainsKey(realIndex.ToString()))
			{
				tp = section.tilesets[0].tileproperties[realIndex.ToString()];
			}

			var layer = map.FindLayer("walls");
			if (tp != null && tp.type == "wall")
			{
				layer.SetTile(mx, my, TileType.Wall);
				layer.DecorationHints.SetHint(mx, my, realIndex);
				return;
			}

			layer.SetTile(mx, my, TileType.Empty);
			layer.DecorationHints.SetHint(mx, my, -1);
		}

		private MapLayer CreateLayer(string name, int width, int height, float offset)
		{
			var layer = new MapLayer(width, height);
			layer.Offset = offset;
			layer.Name = name;
			layer.DecorationHints = new DecorationHints(layer.Width, layer.Height);
			return layer;
		}

		private void PlaceExits(Map map)
		{
			foreach (var r in _requirements)
			{
				if (r.Start)
				{
					map.StartingPosition = ExitLocationForSection(r.x, r.y);
				}
				if (r.End)
				{
					map.EndingPosition = ExitLocationForSection(r.x, r.y);
				}
			}
			foreach (var c in map.Cells)
			{
				if (c.Bounds.ContainsPoint(map.StartingPosition))
				{
					map.StartCell = c;
				}
				if (c.Bounds.ContainsPoint(map.EndingPosition))
				{
					map.EndCell = c;
				}
			}
		}

		// Each pair of sections the layout joins is a connection between their cells: the floor tiles along their border.
		private void ConnectCells(Map map)
		{
			foreach (var r in _requirements)
			{
				if (r.East) Connect(map, r.x, r.y, 1, 0);
				if (r.North) Connect(map, r.x, r.y, 0, 1);
			}
		}

		private void Connect(Map map, int sx, int sy, int dx, int dy)
		{
			var connection = new Connection();
			connection.A = CellForSection(map, sx, sy);
			connection.B = CellForSection(map, sx + dx, sy + dy);
			var edge = new Point((sx + dx) * _params.SectionWidth - dx, (sy + dy) * _params.SectionHeight - dy);
			var length = dx == 1 ? _params.SectionHeight : _params.SectionWidth;
			for (var i = 0; i < length; i++)
			{
				var p = new Point(edge.X + i * dy, edge.Y + i * dx);
				if (map.GetTopmostTile(p.X, p.Y) == TileType.Floor && map.GetTopmostTile(p.X + dx, p.Y + dy) == TileType.Floor)
				{
					connection.Points.Add(p);
				}
			}
			if (connection.A != null && connection.B != null && connection.Points.Count > 1)
			{
				connection.A.Connections.Add(connection);
				connection.B.Connections.Add(connection);
			}
		}

		private Cell CellForSection(Map map, int sx, int sy)
		{
			var center = new Point(sx * _params.SectionWidth + _params.SectionWidth / 2, sy * _params.SectionHeight + _params.SectionHeight / 2);
			return map.Cells.Find(c => c.Bounds.ContainsPoint(center));
		}

		private Point ExitLocationForSection(int sx, int sy)
		{
			var section = _selectedSections[sx + sy * _params.NumCols];
			var layer = section.FindLayer("interaction_elements");
			var exit = layer.FindObject("exit_location");

			var result = new Point();

			//this section is to convert from TMX data to actual tile data units
			result.X = (exit.x + (exit.width / 2)) / 16;
			result.Y = (section.height * 16 - (exit.y + (exit.height / 2)) - 1) / 16;

			result.X += sx * _params.SectionWidth;
			result.Y += sy * _params.SectionHeight;

			return result;
		}

		private List<Cell> GenerateCells(Map m)
		{
			//it needs to cover the whole map, and it's a uniform grid so it's really simple to come up with this
			var result = new List<Cell>();
			var numXCells = (int) Math.Ceiling((m.Width / (float)_params.CellWidth));
			var numYCells = (int) Math.Ceiling((m.Height / (float)_params.CellHeight));

			Debug.LogFormat("Creating cells for grid: {0}x{1}", numXCells, numYCells);
			var cellId = 0;
			for (var x = 0; x < numXCells; x++)
			{
				var left = (x*_params.CellWidth);
				var right = Math.Min(m.Width - 1, left + _params.CellWidth);
				for (var y = 0; y < numYCells; y++)
				{
					var top = (y*_params.CellHeight);
					var bottom = Math.Min(m.Height - 1, top + _params.CellHeight);
					var cell = new Cell();
					cell.Id = cellId++;
					cell.Bounds = new Mapgen.Common.Rect(left, top, right - left, bottom - top);
					result.Add(cell);
				}
			}
			return result;
		}
	}
}
