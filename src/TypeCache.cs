/*
 * Keeps a bounded least-recently-used cache that maps type names to Type objects. Each type has
 * one TypeNames entry holding its assembly-qualified name plus its aliases. Every one of those
 * names maps both to that entry and to the Type, while a list orders the entries oldest first.
 * Lookups and additions move an entry to the back of the list, and trimming drops entries from the
 * front until the list is within the size limit. All three methods lock the same object.
 */
using System;
using System.Collections.Generic;

namespace Com.SellaTo.Utils
{
  class TypeCache
  {
    private Dictionary<string, TypeNames> myTypeNamesMap = new Dictionary<string, TypeNames>();
    private List<TypeNames> myTypeNamesQueue = new List<TypeNames>(); 
    private Dictionary<string, Type> myTypeCacheMap = new Dictionary<string, Type>();
    /// <summary>
    /// The limit counts types, not names: a type with three aliases still takes one slot.
    /// </summary>
    private int myTypeCacheSize = 30;
    private object lock_TypeCache = new object();

    public TypeCache()
    {
    }

    public TypeCache(int cacheSize)
    {
      myTypeCacheSize = cacheSize;
    }

    public Type GetTypeFromCache(string classname)
    {
      lock (lock_TypeCache)
      {
        // A miss returns null, and a null classname makes the dictionary throw an
        // ArgumentNullException.
        if (myTypeCacheMap.ContainsKey(classname))
        {
          //Move the class name to the back of the queue
          myTypeNamesQueue.Remove(myTypeNamesMap[classname]);
          myTypeNamesQueue.Add(myTypeNamesMap[classname]);

          return myTypeCacheMap[classname];
        }
      }
      return null;
    }

    public void AddToTypeCache(Type t, params string[] aliases)
    {
      TypeNames typeNames;
      lock (lock_TypeCache)
      {
        //Try to load existing typenames object in the map.  If it
        //exists, put it in the existing typenames to push it to the
        //back of the queue
        typeNames = null;
        // An existing entry is found by assembly-qualified name first, and otherwise by the first
        // alias already known. Its aliases are then merged rather than a second entry being
        // created.
        if (myTypeNamesMap.ContainsKey(t.AssemblyQualifiedName))
        {
          typeNames = myTypeNamesMap[t.AssemblyQualifiedName];
        }
        else
        {
          foreach (string alias in aliases)
          {
            if (alias != null)
            {
              if (myTypeNamesMap.ContainsKey(alias))
              {
                typeNames = myTypeNamesMap[alias];
                break;
              }
            }
          }
        }

        //If we haven't found any existing typenames, then just
        //put them in
        if (typeNames == null)
        {
          typeNames = new TypeNames(t.AssemblyQualifiedName, aliases);
        }
        else
        {
          foreach (string alias in aliases)
          {
            //Add any aliases if they're not already present
            if (alias != null && !typeNames.Aliases.Contains(alias))
            {
              typeNames.AddAlias(alias);
            }
          }
        }
        // Remove followed by Add moves the entry to the back, marking it most recent; for a new
        // entry, Remove finds nothing.
        myTypeNamesQueue.Remove(typeNames);
        myTypeNamesQueue.Add(typeNames);
        myTypeNamesMap[typeNames.AssemblyQualifiedName] = typeNames;
        myTypeCacheMap[typeNames.AssemblyQualifiedName] = t;
        foreach (string alias in typeNames.Aliases)
        {
          if (alias != null)
          {
            myTypeNamesMap[alias] = typeNames;
            myTypeCacheMap[alias] = t;
          }
        }
      }

      // Trimming runs after the lock is released and takes the lock again. Example with size 2:
      // add A, add B, look up A, add C; the list is then B, A, C, so B is evicted.
      TrimTypeCache();
    }

    private void TrimTypeCache()
    {
      lock (lock_TypeCache)
      {
        // A size of zero or less empties the cache after every addition.
        while (myTypeNamesQueue.Count > myTypeCacheSize)
        {
          TypeNames removedObj = myTypeNamesQueue[0];
          myTypeNamesQueue.RemoveAt(0);
          if (myTypeCacheMap.ContainsKey(removedObj.AssemblyQualifiedName))
          {
            myTypeCacheMap.Remove(removedObj.AssemblyQualifiedName);
          }
          foreach (string alias in removedObj.Aliases)
          {
            if (myTypeCacheMap.ContainsKey(alias))
            {
              myTypeCacheMap.Remove(alias);
            }
            myTypeNamesMap.Remove(alias);
          }
          myTypeNamesMap.Remove(removedObj.AssemblyQualifiedName);
        }
      }
    }
  }
}
