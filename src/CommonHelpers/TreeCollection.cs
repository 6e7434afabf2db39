using System.Collections.Generic;
using System.Linq;

namespace CommonHelpers
{
    /// <summary>
    /// A named tree node: a key, a value and its child nodes. It round-trips through XmlSerializer.
    /// </summary>
    public class TreeCollection<T>
    {
        public string Key { get; set; }

        public T Value { get; set; }

        /// <summary>
        /// The child nodes, in the order they were added.
        /// </summary>
        public List<TreeCollection<T>> Data { get; set; } = new List<TreeCollection<T>>();

        /// <summary>
        /// The value of the first child with the key, or default when there is none. Setting it
        /// changes that child's value, and adds the child when it is missing.
        /// </summary>
        public T this[string key]
        {
            get
            {
                var node = GetFirst(key);
                return node != null ? node.Value : default(T);
            }
            set
            {
                var node = GetFirst(key);
                if (node == null)
                {
                    Add(key, value);
                }
                else
                {
                    node.Value = value;
                }
            }
        }

        /// <summary>
        /// Adds a branch child and returns it.
        /// </summary>
        public TreeCollection<T> Add(string key)
        {
            var node = new TreeCollection<T> { Key = key };
            Data.Add(node);
            return node;
        }

        /// <summary>
        /// Adds a leaf child and returns it.
        /// </summary>
        public TreeCollection<T> Add(string key, T value)
        {
            var node = Add(key);
            node.Value = value;
            return node;
        }

        public TreeCollection<T> GetFirst(string key)
        {
            return Data.FirstOrDefault(x => x.Key == key);
        }

        public int Count()
        {
            return Data.Count;
        }
    }
}
