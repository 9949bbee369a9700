/*
 * Keeps strings in the CollectionBase inner list, with typed wrappers for adding, indexing and
 * removing, so items come back already cast to string.
 */
namespace ComponentAce.CompactFramework.Utils
{
  /// <summary>
  /// This class is a compact framework replacement for StringCollection
  /// </summary>
  public class StringCollection : System.Collections.CollectionBase
  {
    public int Add(string s)
    {
      // Returns the index where the string was stored.
      return InnerList.Add(s);
    }

    public void AddRange(string[] value)
    {
      foreach (string s in value)
        Add(s);
    }

    public string this[int index]
    {
      get
      {
        return (string)InnerList[index];
      }
      set
      {
        InnerList[index] = value;
      }
    }

    public void Remove(string s)
    {
      InnerList.Remove(s);
    }
  }
}
