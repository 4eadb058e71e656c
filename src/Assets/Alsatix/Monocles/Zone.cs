/*
 * Holds a zone's floor maps and converts between Unity layer numbers, ZoneLayer values and
 * lowercase layer tags.
 */
using Mapgen.Common;
using System;
using System.Collections.Generic;

namespace Alsatix.Monocles
{
	[Serializable]
	public class Zone
	{
		public List<Map> Floors;
		public string LevelPrefix;
		public bool ShowIntro;
		public string VisibleName;

		public Zone()
		{
			Floors = new List<Map>( );
		}

		/// <summary>
		/// A plain cast with no range check: Unity layer n becomes ZoneLayer value n.
		/// </summary>
		public static ZoneLayer ToZoneLayer( int layer )
		{
			return (ZoneLayer)layer;
		}

		/// <summary>
		/// Floor n is n steps past Level_0, so floor 2 maps to Level_0 + 2.
		/// </summary>
		public static ZoneLayer FloorToZoneLayer( int floor )
		{
			return ZoneLayer.Level_0 + floor;
		}

		public static int ToUnityLayer( ZoneLayer zl )
		{
			return (int)zl;
		}

		/// <summary>
		/// Lowercases the enum name, so Level_0 becomes "level_0". A value with no named member
		/// gives null.
		/// </summary>
		public static string ToTag( ZoneLayer zl )
		{
			string value = Enum.GetName( typeof( ZoneLayer ), zl );
			if ( value != null )
			{
				return value.ToLower( );
			}
			return null;
		}

		public static string ToTag( int layer )
		{
			return ToTag( ToZoneLayer( layer ) );
		}
	}
}
