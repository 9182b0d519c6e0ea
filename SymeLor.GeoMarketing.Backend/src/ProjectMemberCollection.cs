using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend 
{
    /// <summary>
    /// An enumerable collection of project member objects.
    /// </summary>
    internal class ProjectMemberCollection : IProjectMemberCollection
    {
        /// <summary>
        /// Dictionary, containing the project members by their key.
        /// </summary>
        private Dictionary<string, ProjectMember> _elements = new Dictionary<String, ProjectMember>();
        private Project _project;
        private ProjectResourceType _resourceType;
        private bool _disposed = false;

        private string _keyPrefix;

        /// <summary>
        /// Constructor. Using the given project and resource type.
        /// </summary>
        /// <param name="p">The project.</param>
        /// <param name="rt">The resource type.</param>
        public ProjectMemberCollection(Project p, ProjectResourceType rt)
        {
            _project = p;
            _resourceType = rt;
            _keyPrefix = Tools.GetKeyPrefix(rt);
        }

        /// <summary>
        /// Returns the number of members in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }

                // Count, GetByKey, GetByName and GetByMetadata all release the lock in finally, so
                // a throwing lookup never leaves the project locked.
                _project.ReadLock();

                try {
                    return _elements.Count;
                }
                finally {
                    _project.Unlock();
                }
            }
        }

        /// <summary>
        /// Returns an enumerator for the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            // The enumerator runs over the live dictionary without taking the project read lock,
            // so an AddElement or RemoveElement during enumeration makes the next MoveNext throw
            // InvalidOperationException.
            return (IEnumerator)_elements.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns a member given by the key.
        /// </summary>
        /// <param name="key">The key of the wanted member.</param>
        /// <returns>The member or null.</returns>
        public IProjectMember GetByKey(string key)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            _project.ReadLock();

            try {
                // Checking first makes a missing key return null instead of throwing
                // KeyNotFoundException; a null key still throws ArgumentNullException.
                if (!_elements.ContainsKey(key)) { return null; }

                return _elements[key];
            }
            finally {
                _project.Unlock();
            }
        }

        /// <summary>
        /// Returns a member given by the name.
        /// </summary>
        /// <param name="name">The name of the wanted member.</param>
        /// <returns>The member or null.</returns>
        public IProjectMember GetByName(string name)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            _project.ReadLock();

            try {
                // Dictionary order is not defined, so when several members share a name, which one
                // is returned is not fixed.
                foreach (ProjectMember pm in _elements.Values) {
                    // Comparison is ordinal and case-sensitive. A member whose Name is null throws
                    // NullReferenceException here.
                    if (pm.Name.Equals(name)) { return pm; }
                }
                return null;
            }
            finally {
                _project.Unlock();
            }
        }

        /// <summary>
        /// Return a member given by a metadata key/value pair.
        /// </summary>
        /// <param name="key">The metadata key.</param>
        /// <param name="value">The metadata value.</param>
        /// <returns></returns>
        public IProjectMember GetByMetadata(string key, string value)
        {
            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            _project.ReadLock();

            try {
                IDictionary<string, string> md;

                foreach (ProjectMember pm in _elements.Values) {
                    md = pm.Metadata;
                    // The key check comes first because indexing a missing key throws. A stored
                    // null value throws here instead of matching.
                    if (md.ContainsKey(key) && md[key].Equals(value)) { return pm; }
                }
                return null;
            }
            finally {
                _project.Unlock();
            }
        }

        /// <summary>
        /// Returns the member given by the specified index (the key).
        /// </summary>
        public IProjectMember this[string key]
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); }
                return this.GetByKey(key);
            }
        } // Indexer

        /// <summary>
        /// Add a new member to the collection.
        /// </summary>
        /// <param name="element">The new member.</param>
        internal void AddElement(IProjectMember element)
        {
            // A duplicate key is ignored rather than replacing the existing member, so the first
            // member added under a key stays. The cast throws InvalidCastException for any
            // IProjectMember that is not a ProjectMember.
            if (!_elements.ContainsKey(element.Key)) {
                _elements[element.Key] = (ProjectMember)element;
            }
        }

        /// <summary>
        /// Remove a member from the collection.
        /// </summary>
        /// <param name="key">The key of the to be removed member.</param>
        internal void RemoveElement(string key)
        {
            // Removing an absent key is a no-op; the removed member is not disposed here, so the
            // caller still owns it.
            _elements.Remove(key);
        }

        /// <summary>
        /// Explicit dispose call for the collection.
        /// </summary>
        internal void Dispose()
        {
            if (_disposed) { return; }

            // Members are disposed before the flag is set, so if one member's Dispose throws, the
            // collection is not marked disposed and a later call disposes the earlier members
            // again.
            foreach (ProjectMember pm in _elements.Values) {
                pm.Dispose(true);
            }
            _disposed = true;

            // Unlike DisposeWithoutRevert, this path suppresses finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this collection.
        /// </summary>
        internal void DisposeWithoutRevert()
        {
            if (_disposed) { return; }

            foreach (ProjectMember pm in _elements.Values) {
                // Each member is closed without reverting its changes before it is disposed; this
                // order keeps the changes that Dispose alone would not keep.
                pm.CloseWithoutRevert();
                pm.Dispose(true);
            }
            _disposed = true;
        }

    } // ProjectMemberCollection
}
