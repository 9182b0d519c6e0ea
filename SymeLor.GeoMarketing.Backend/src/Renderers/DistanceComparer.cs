/*
 * Orders integer indices by their entries in two parallel arrays: ascending group first, then
 * ascending float value within the same group.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Renderers {
    class DistanceComparer : IComparer<int> {
        private int[] _groups;
        private float[] _values;

        public DistanceComparer(int[] groups, float[] values) {
            _groups = groups;
            _values = values;
        }

        /// <summary>
        /// Both indices must be valid positions in both arrays, and equal group and value give 0.
        /// </summary>
        public int Compare(int a, int b) {
            var groupComp = _groups[a].CompareTo(_groups[b]);
            if (groupComp != 0) {
                return groupComp;
            }
            return _values[a].CompareTo(_values[b]);
        }
    }
}
