/*
 * Builds a 256-entry table that maps each byte nominal speed to minutes per km from (nominal,
 * real) match points. The points come from a built-in set per profile type, from a caller's
 * dictionary, or from one fixed ratio. Init sorts them, fills the table by interpolation and
 * records the highest real speed. MinuteFactor and MaximumSpeed then only read the results.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Speed profile
    /// </summary>
    [Serializable]
    public class SpeedProfile
    {
        #region Variables

        /// <summary>
        /// Delta time per km
        /// </summary>
        private float[] _minuteFactors;
        /// <summary>
        /// Max speed in kph
        /// </summary>
        private float _maxSpeed = 0f;
        private string _name;
        #endregion

        /// <summary>
        /// Only the type constructor sets this; the other constructors leave the enum default.
        /// </summary>
        private SpeedProfileType _type;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #region Constructors

        public SpeedProfile(string name, SpeedProfileType type)
        {
            _type = type;
            _name = name;
            // There is one slot for each possible byte value passed to MinuteFactor.
            _minuteFactors = new float[256];
            // An enum value outside these five cases skips Init, so every factor stays 0 and
            // MaximumSpeed stays 0.
            switch (type)
            {
                case SpeedProfileType.SlowCar:
                    Init(getSlowMatchPoints());
                    break;
                case SpeedProfileType.MediumCar:
                    Init(getMediumMatchPoints());
                    break;
                case SpeedProfileType.FastCar:
                    Init(getFastMatchPoints());
                    break;
                case SpeedProfileType.Truck:
                    Init(getTruckMatchPoints());
                    break;
                case SpeedProfileType.Pedestrian:
                    Init(getPedestrianPoints());
                    break;
            }
        }

        /// <summary>
        /// Inits a speed-profile
        /// </summary>
        /// <param name="matchPoints">Contains (real speed, speed)</param>
        public SpeedProfile(string name, IDictionary<float, float> matchPoints)
        {
            _name = name;
            _minuteFactors = new float[256];
            Init(matchPoints);
        }

        public SpeedProfile(string name, float fixedFactor) 
        {
            _name = name;
            _minuteFactors = new float[256];
            Dictionary<float, float> points = new Dictionary<float, float>();
            // With a single point at key 1, every nominal speed from 1 upward is at or past the
            // last key. Real speed is then nominal times fixedFactor, so 0.5 gives 50 at nominal
            // 100.
            points[1] = fixedFactor;
            Init(points);
        }

        /// <summary>
        /// An empty dictionary leaves lastFactor at 1, so real speed equals nominal speed. For
        /// example, nominal 60 maps to 1 minute per km.
        /// </summary>
        public SpeedProfile() : this("default", new Dictionary<float, float>()) { }

        /// <summary>
        /// Populates matchpoints
        /// </summary>
        /// <param name="matchPoints"></param>
        private void Init(IDictionary<float, float> matchPoints)
        {
            // Key 0 is kept, but a ratio is only taken from a non-zero key below, since the key
            // becomes a divisor.
            float[] keys = new float[matchPoints.Count];
            float[] values = new float[matchPoints.Count];
            matchPoints.Keys.CopyTo(keys, 0);
            matchPoints.Values.CopyTo(values, 0);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] < 0)
                {
                    values[i] = 0;
                }
            }
            // Sorts the keys ascending and moves each value with its key, so the pairs stay
            // matched for the interpolation below.
            Array.Sort(keys, values);
            int matchIndex = -1;
            // The real/nominal ratio of the lowest point scales speeds below the first key. The
            // slow points give 15/30 = 0.5, so nominal 10 runs at 5 with factor 12.
            float lastFactor = 1;
            if (matchPoints.Count > 0 && keys[0] != 0)
            {
                lastFactor = values[0] / keys[0];
            }
            // Nominal speed 0 is set to infinite time; the loop starts at 1.
            _minuteFactors[0] = float.PositiveInfinity;
            for (int i = 1; i < 256; i++)
            {
                // Advances to the last point whose key is at most i, updating the ratio on the
                // way. It ends as the ratio of the highest non-zero key passed.
                while (matchIndex < keys.Length - 1 && i >= keys[matchIndex + 1])
                {
                    matchIndex++;
                    if (keys[matchIndex] != 0)
                        lastFactor = (float)values[matchIndex] / (float)keys[matchIndex];
                }
                // Below the first key, or at or after the last key, there is no upper neighbour.
                // Speed is then i times the ratio of the nearest end point.
                if (matchIndex < 0 || matchIndex >= (keys.Length - 1))
                {
                    _minuteFactors[i] = 60.0f / (i * lastFactor);
                }
                else
                {
                    // Linear interpolation between neighbouring points. At nominal 40 the slow
                    // profile lies between (30,15) and (50,20), giving 15 + 5/20*10 = 17.5 and a
                    // factor of 60/17.5 ≈ 3.43.
                    float speed = values[matchIndex] + ((float)(values[matchIndex + 1] - values[matchIndex])) / ((float)(keys[matchIndex + 1] - keys[matchIndex])) * (i - keys[matchIndex]);
                    _minuteFactors[i] = 60.0f / speed;
                }
                // Converts each positive factor back to a speed. A real speed of 0 gives an
                // infinite factor, which converts back to 0.
                if(_minuteFactors[i] > 0)
                    _maxSpeed = Math.Max(_maxSpeed, 60.0f / _minuteFactors[i]);
            }
        }

        /// <summary>
        /// Setting Type does not rebuild the table; the factors still come from construction.
        /// </summary>
        public SpeedProfileType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the minutefactos to map nominalspeed to realspeed
        /// </summary>
        /// <param name="nominalSpeed">limited speed</param>
        /// <returns>Time factor, 0 represents zero</returns>
        public float MinuteFactor(byte nominalSpeed)
        {
            // A byte index always falls within the 256 slots.
            return _minuteFactors[(int)nominalSpeed];
        }

        public float MaximumSpeed
        {
            get { return _maxSpeed; }
        }

        public override string ToString()
        {
            return _name == null ? "" : _name;
        }

        #endregion

        #region Private

        /// <summary>
        /// Slow match points
        /// </summary>
        /// <returns></returns>
        private IDictionary<float, float> getSlowMatchPoints()
        {
            // The 300 point repeats the 120 value, so nominal 120–255 all interpolate to a flat
            // real speed of 80 here.
            return new Dictionary<float, float>
            {
                {30, 15},
                {50, 20},
                {80, 50},
                {100, 60},
                {120, 80},
                {300, 80}
            };
        }

        /// <summary>
        /// Medium match points
        /// </summary>
        /// <returns></returns>
        private static IDictionary<float, float> getMediumMatchPoints()
        {
            return new Dictionary<float, float>
            {
                {30, 15},
			    {50, 25},
			    {80, 60},
			    {100, 75},
			    {120, 100},
                {300, 100}
            };
        }

        /// <summary>
        /// Fast match points
        /// </summary>
        /// <returns></returns>
        private static IDictionary<float, float> getFastMatchPoints()
        {
            return new Dictionary<float, float>
            {
                {30, 15},
                {50, 30},
			    {80, 70},
			    {100, 85},
			    {120, 110},
                {300, 110}
            };
        }

        /// <summary>
        /// Truck match points
        /// </summary>
        /// <returns></returns>
        private static IDictionary<float, float> getTruckMatchPoints()
        {
            return new Dictionary<float, float>
            {
                {30, 10},
                {50, 20},
			    {80, 40},
			    {100, 50},
			    {120, 75},
                {300, 75}
            };
        }

        /// <summary>
        /// Pedestrian match points
        /// </summary>
        /// <returns></returns>
        private static IDictionary<float, float> getPedestrianPoints()
        {
            // Key 0 yields no starting ratio, so nominal 1–255 interpolate between two equal
            // values: a constant 4, with factor 15.
            return new Dictionary<float, float>
            {
                {0, 4},
			    {300, 4}
            };
        }
        #endregion
    }
}
