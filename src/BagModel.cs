/*
 * Concurrent string-to-string map exposed through an indexer; reading a missing key returns null
 * instead of throwing, and setting adds or overwrites.
 */
using System.Collections.Concurrent;

namespace CaoSQLExternalTriggerDispatcher
{
  public class BagModel
  {
    public string this[string key]
    {
      get
      {
        string value;
        if (m_dict.TryGetValue(key, out value)) {
          return value;
        }
        return null;
      }
      set
      {
        m_dict[key] = value;
      }
    }

    private ConcurrentDictionary<string, string> m_dict = new ConcurrentDictionary<string, string>();
  }
}
