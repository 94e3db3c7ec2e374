/*
 * Holds a string key and value pair that compares by content: two instances are equal when both
 * strings match, and equal pairs get equal hash codes.
 */
namespace Privozo.Network
{
    public class Ohide
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Ohide p = obj as Ohide;
            if (p == null)
            {
                return false;
            }
            return this.Key == p.Key && this.Value == p.Value;
        }

        /// <summary>
        /// Typed overload skips the cast but gives the same result as the object overload.
        /// </summary>
        public bool Equals(Ohide peer)
        {
            if (peer == null)
            {
                return false;
            }
            return this.Key == peer.Key && this.Value == peer.Value;
        }

        public override int GetHashCode()
        {
            int keyHash = this.Key == null ? 0 : this.Key.GetHashCode();
            int valueHash = this.Value == null ? 0 : this.Value.GetHashCode();
            // A null string counts as 0; scaling the value hash by 397 before XOR makes a swapped
            // pair, key "a" with value "b" versus the reverse, unlikely to collide.
            return keyHash ^ (valueHash * 397);
        }
    }
}
