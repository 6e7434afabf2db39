/*
 * Wraps a DbConnectionStringBuilder built with ODBC rules (the true argument). Parsing, lookup and
 * removal follow that grammar, and ToString gives the string rebuilt from the remaining pairs.
 */
using System.Data.Common;

namespace CommonHelpers
{
    /// <summary>
    /// Reads and edits the key-value pairs of a connection string. Keys ignore case.
    /// </summary>
    public class ConnStringParser
    {
        private readonly DbConnectionStringBuilder _builder = new DbConnectionStringBuilder(true);

        public ConnStringParser(string connectionString)
        {
            _builder.ConnectionString = connectionString;
        }

        public bool ContainsKey(string key)
        {
            return _builder.ContainsKey(key);
        }

        public string this[string key]
        {
            // A key that is not present makes the builder's indexer throw; ContainsKey can test
            // first.
            get { return (string)_builder[key]; }
        }

        public void Remove(string key)
        {
            _builder.Remove(key);
        }

        public override string ToString()
        {
            return _builder.ConnectionString;
        }
    }
}
