using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary>
    /// Keeps one object per user for each (project id, key); project id -1 stands for objects
    /// that belong to no project. The current user is set per thread, and a thread that set none
    /// is the default user (the empty name).
    /// </summary>
    public static class MultiUserManager
    {
        [ThreadStatic]
        private static string _currentUser;

        private static readonly Dictionary<int, Dictionary<string, Dictionary<string, object>>> _objects =
            new Dictionary<int, Dictionary<string, Dictionary<string, object>>>();

        public static string GetCurrentUser()
        {
            return _currentUser ?? string.Empty;
        }

        public static void SetCurrentUser(string user)
        {
            _currentUser = user;
        }

        public static object GetUserObject(int projectID, string key)
        {
            lock (_objects)
            {
                Dictionary<string, object> users = Users(projectID, key, false);
                object result;
                if (users != null && users.TryGetValue(GetCurrentUser(), out result))
                    return result;
                return null;
            }
        }

        /// <summary> Stores the object of the current user; an IDisposable object it replaces is disposed. </summary>
        public static void SetUserObject(int projectID, string key, object value)
        {
            IDisposable replaced;
            lock (_objects)
            {
                replaced = GetUserObject(projectID, key) as IDisposable;
                SetUserObject_NoDispose(projectID, key, value);
            }
            if (replaced != null && !ReferenceEquals(replaced, value))
                replaced.Dispose();
        }

        /// <summary> Stores the object of the current user and leaves the one it replaces as it is. </summary>
        public static void SetUserObject_NoDispose(int projectID, string key, object value)
        {
            lock (_objects)
                Users(projectID, key, true)[GetCurrentUser()] = value;
        }

        public static void RemoveUserObject(int projectID, string key)
        {
            lock (_objects)
            {
                Dictionary<string, object> users = Users(projectID, key, false);
                if (users != null)
                    users.Remove(GetCurrentUser());
            }
        }

        public static void RemoveAllUserObjects(int projectID)
        {
            lock (_objects)
                _objects.Remove(projectID);
        }

        /// <summary> A copy of the objects of every user for the key, by user name. </summary>
        public static Dictionary<string, object> GetObjectForAllUsers(int projectID, string key)
        {
            lock (_objects)
            {
                Dictionary<string, object> users = Users(projectID, key, false);
                return users != null ? new Dictionary<string, object>(users) : new Dictionary<string, object>();
            }
        }

        private static Dictionary<string, object> Users(int projectID, string key, bool create)
        {
            Dictionary<string, Dictionary<string, object>> keys;
            if (!_objects.TryGetValue(projectID, out keys))
            {
                if (!create)
                    return null;
                _objects[projectID] = keys = new Dictionary<string, Dictionary<string, object>>();
            }
            Dictionary<string, object> users;
            if (!keys.TryGetValue(key, out users) && create)
                keys[key] = users = new Dictionary<string, object>();
            return users;
        }
    }
}
