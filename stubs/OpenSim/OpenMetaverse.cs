// Stand-in for OpenMetaverse's UUID, with only the members the modules call.
using System;

namespace OpenMetaverse
{
    public struct UUID : IEquatable<UUID>
    {
        public static readonly UUID Zero = new UUID();

        private Guid m_guid;

        public UUID(Guid guid)
        {
            m_guid = guid;
        }

        public static bool TryParse(string value, out UUID result)
        {
            Guid guid;
            bool ok = Guid.TryParse(value, out guid);
            result = new UUID(guid);
            return ok;
        }

        public bool Equals(UUID other) { return m_guid == other.m_guid; }
        public override bool Equals(object obj) { return obj is UUID && Equals((UUID)obj); }
        public override int GetHashCode() { return m_guid.GetHashCode(); }
        public override string ToString() { return m_guid.ToString(); }
        public static bool operator ==(UUID a, UUID b) { return a.Equals(b); }
        public static bool operator !=(UUID a, UUID b) { return !a.Equals(b); }
    }
}
