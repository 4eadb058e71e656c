/*
 * Builds ids by ORing a counter that starts at 100000 with _prefix shifted left 28 bits and
 * userPrefix shifted left 26 bits; with _prefix 1 and userPrefix 0, the first id is 0x10000000 |
 * 100000.
 */
namespace Alsatix.Networking
{
    public class NetworkIdGenerator
    {
        byte _prefix = 0;
        uint _nextId = 100000;

        public NetworkIdGenerator( )
        {

        }

        public uint GetNextId( byte userPrefix = 0 )
        {
            uint ret = _nextId;
            ret |= (uint)_prefix << 28;
            ret |= (uint)userPrefix << 26;

            _nextId += 1;

            return ret;
        }

        public void Reset()
        {
            _nextId = 1;
        }

        public void SetPrefix( byte newPrefix )
        {
            _prefix = newPrefix;
        }
    }
}
