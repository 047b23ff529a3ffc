/*
 * Tree node with an id, a parent id and a display name, plus a comparer that counts two nodes
 * equal when id and pId both match, whatever their names.
 */
using System.Collections.Generic;

namespace QuavoTra.Helper.Entity
{
    public class ZtreeModel
    {
        public string id { get; set; }
        public string pId { get; set; }
        public string name { get; set; }

        public ZtreeModel(string id, string pId, string name)
        {
            this.id = id;
            this.pId = pId;
            this.name = name;
        }
        public class ZtreeModelComparer : EqualityComparer<ZtreeModel>
        {
            public override bool Equals(ZtreeModel x, ZtreeModel y)
            {
                return x.id == y.id && x.pId == y.pId;
            }

            public override int GetHashCode(ZtreeModel obj)
            {
                // Hashes the two keys joined, e.g. "1" and "0" give "10"; a null key formats as
                // empty.
                return string.Format("{0}{1}", obj.id, obj.pId).GetHashCode();
            }
        }
    }
}
