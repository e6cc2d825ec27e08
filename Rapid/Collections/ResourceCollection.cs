/*
 * A named, growable list of resources found by string ids that an IResourceIdLookup computes from
 * each resource during every search, so lookups are linear scans that return the first match. On a
 * miss Find throws, TryFind returns DefaultPlaceholder and TryFindResource returns null. Add
 * refuses a resource already present under the list's equality.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace Rapid.Collections
{
    [DefaultMember("Item")]
    public class ResourceCollection<TResource> : IResourceCollection<TResource>
        where TResource : class
    {
        protected List<TResource> Elements;
        

        public ResourceCollection(string name, int capacity, IResourceIdLookup<TResource> idLookup) {
            this.Name = name;
            this.ResourceType = typeof(TResource);
            this.DefaultPlaceholder = null;
            this.Elements = new List<TResource>(capacity);
            this.IdLookup = idLookup;
        }



        /// <summary>
        /// Copies the given resources into a new list whose starting capacity is the count passed
        /// through ClosestNextPowerOfTwo, so later changes to the source list do not reach this
        /// collection.
        /// </summary>
        public ResourceCollection(string name, List<TResource> elements, IResourceIdLookup<TResource> idLookup) {
            this.Name = name;
            this.ResourceType = typeof(TResource);
            this.DefaultPlaceholder = null;
            this.Elements = new List<TResource>(elements.Count.ClosestNextPowerOfTwo());
            this.Elements.AddRange(elements);
            this.IdLookup = idLookup;
        }
        


        /// <summary>
        /// Subclasses can set the name, but only this class can read it.
        /// </summary>
        protected string Name { set; private get; }
        public Type ResourceType { get; protected set; }
        public bool IsReadOnly { get { return false; } }
        public int Count { get { return Elements.Count; } }
        public TResource DefaultPlaceholder { get; set; }
        public IResourceIdLookup<TResource> IdLookup { get; set; }


        // ICollection
        IEnumerator<TResource> IEnumerable<TResource>.GetEnumerator() {
            return Elements.GetEnumerator();
        }
        System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator() {
            return Elements.GetEnumerator();
        }

        /// <summary>
        /// A null or empty id returns null at once; otherwise the first resource whose computed id
        /// matches is returned as object.
        /// </summary>
        public object TryFindResource(string id) {
            if ( string.IsNullOrEmpty(id) ) {
                return null;
            }
            int ct = Elements.Count;
            for ( int i = 0; i < ct; ++i ) {
                if(GetId(Elements[i]) == id ) {
                    return Elements[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The as cast turns a resource of another type into null before the lookup sees it.
        /// </summary>
        public string GetId(object resource) {
            return this.IdLookup.GetResourceId(resource as TResource);
        }

        public string GetId(TResource resource) {
            return this.IdLookup.GetResourceId(resource);
        }

        /// <summary>
        /// Returns the first matching index or -1; ids compare with ordinal, case-sensitive string
        /// equality.
        /// </summary>
        public int FindIndex(string id) {
            int ct = Elements.Count;
            for ( int i = 0; i < ct; ++i ) {
                if ( this.IdLookup.GetResourceId(Elements[i]) == id ) {
                    return i;
                }
            }
            return -1;
        }

        // ICollection
        public bool Contains(TResource resource) {
            return Elements.Contains(resource);
        }

        // ICollection
        public void CopyTo(TResource[] array, int index) {
            Elements.CopyTo(array, index);
        }

        // ICollection
        public void Clear() {
            Elements.Clear();
        }

        // ICollection
        public void Add(TResource resource) {
            // IndexOf uses the default equality comparer, so any element equal to the new one
            // counts as a duplicate; the message takes its id from IdLookup.
            int index = Elements.IndexOf(resource);
            if (index >= 0) {
                throw new Exception("Resource " + GetId(resource) + " already exist in collection.");
            }
            Elements.Add(resource);
        }

        // ICollection
        public bool Remove(TResource resource) {
            int index = Elements.IndexOf(resource);
            if (index < 0) {
                return false;
            }
            Elements.RemoveAt(index);
            return true;
        }

        
        /// <summary>
        /// Strict lookup: a null or empty id and a missing id both throw, the latter naming the id
        /// and resource type.
        /// </summary>
        public TResource Find(string id) {
            if ( string.IsNullOrEmpty(id) ) {
                throw new Exception("Null id string.");
            }
            int index = FindIndex(id);
            if ( index < 0 ) {
                throw new Exception( "The resource \"" + id + "\" was not found in the collection (Type " + this.ResourceType + ").");
            }
            return Elements[index];
        }

        /// <summary>
        /// Lenient lookup for callers with a fallback; DefaultPlaceholder is null unless set.
        /// </summary>
        public TResource TryFind(string id) {
            if ( string.IsNullOrEmpty(id) ) {
                return this.DefaultPlaceholder;
            }
            int index = FindIndex(id);
            if ( index < 0 ) {
                return this.DefaultPlaceholder;
            }
            return Elements[index];
        }

       
    }
}
