/*
 * Carries the name of a level to load as a length-prefixed string after the MessageId; Deserialize
 * reads only the string, so the stream must already be past the MessageId.
 */
using System.IO;
using UnityEngine;

namespace Alsatix.Networking.Messages
{
    public class LoadLevel : Message
    {
        public static readonly short MessageId = 100;

        public string LevelToLoad;

        public override void Clone( Message toClone )
        {
            LoadLevel other = (LoadLevel)toClone;
        
            LevelToLoad = other.LevelToLoad;
        }
    
        public override bool Serialize( BinaryWriter stream )
        {
            stream.Write( MessageId );
            // BinaryWriter.Write(string) throws on null, so LevelToLoad must be set before
            // sending.
            stream.Write( LevelToLoad );
            return true;
        }

        public override bool Deserialize( BinaryReader stream )
        {
            LevelToLoad = stream.ReadString();
            return true;
        }
    }
}
