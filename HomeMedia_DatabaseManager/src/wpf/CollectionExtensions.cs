/*
 * Adds Contains and IndexOf overloads for Collection<string> that take a StringComparison; both
 * scan in order and skip null entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace HomeMedia_DatabaseManager.wpf
{
	public static class CollectionExtensions
	{
	  /// <summary>
	  /// A null toCheck never matches, since Equals on a non-null string returns false for null.
	  /// </summary>
	  public static bool Contains(this Collection<string> source, string toCheck, StringComparison comp)
    {
      foreach (string s in source)
        if (s != null && s.Equals(toCheck, comp))
          return true;
      return false;
    }

	  public static int IndexOf(this Collection<string> source, string toCheck, StringComparison comp)
	  {
	    for (int i = 0; i < source.Count; i++)
	    {
	      string s = source[i];
	      if (s != null && s.Equals(toCheck, comp))
	        return i;
	    }
	    return -1;
	  }
	}
}
