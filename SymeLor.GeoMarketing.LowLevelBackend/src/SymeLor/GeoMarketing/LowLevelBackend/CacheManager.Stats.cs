/*
 * Reports, for each open project, a display name with the number of its cached blocks and the
 * number of those that are dirty, all counted while the project table lock is held.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    public sealed partial class CacheManager
    {
        /// <summary>
        /// Per project: its name, and the counts of cached and of dirty blocks.
        /// </summary>
        public List<KeyValuePair<string, PairOf<int>>> GetPageStats()
        {
            List<KeyValuePair<string, PairOf<int>>> result = new List<KeyValuePair<string, PairOf<int>>>();
            lock (_projects)
                foreach (KeyValuePair<int, CachedProject> kvp in _projects)
                {
                    int dirty = 0;
                    foreach (Page page in kvp.Value.Pages.Values)
                        if (page.IsDirty)
                            dirty++;
                    // Prefers the log name, then the file name; a project with neither is shown as
                    // "Project" followed by its id.
                    string name = kvp.Value.LogName ?? kvp.Value.FileName ?? ("Project " + kvp.Key);
                    result.Add(new KeyValuePair<string, PairOf<int>>(name, new PairOf<int>(kvp.Value.Pages.Count, dirty)));
                }
            return result;
        }
    }
}
