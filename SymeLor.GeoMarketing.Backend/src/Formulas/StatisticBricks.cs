/*
 * Defines formula bricks for six statistics over an argument list (average, median, minimum,
 * maximum, linear trend, exponential trend), for two geometry measures of a layer row (area and
 * length), and for substring extraction. The constructors check argument counts and types and
 * throw ParseException with a message key and a source position. The argument-taking bricks
 * collapse constant subexpressions and subscribe to their arguments through EventHub, re-firing
 * each notification with themselves as sender. Evaluate takes an unsorted row index, evaluates the
 * arguments for that row and treats DBNull as a missing value. Decimals, Separator, IsConstant,
 * MinimumVersion and referenced columns are combined from the arguments, and Dispose releases the
 * arguments before the base.
 */
using System.Collections.Generic;
using System;
using System.Data;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /// <summary>
    /// Arithmetic mean of two or more numeric arguments, where null arguments are left out of both
    /// the sum and the divisor.
    /// </summary>
    public class AverageBrick : FormulaBrick
    {
        /// <summary>
        /// Argument bricks in source order, replaced in the constructor by their constant-collapsed
        /// forms; this brick owns them and disposes them in Dispose.
        /// </summary>
        FormulaBrick[] _children;

        /// <summary>
        /// The span passed to the base runs from position through eolPosition inclusive, so
        /// position 10 and eolPosition 24 give a length of 15.
        /// </summary>
        public AverageBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // A single argument is rejected. The error points at eolPosition, the end of the call,
            // because there is no offending argument to point at.
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            
            _children = children.ToArray();
            // Types are checked on the arguments as parsed, before collapsing, so the reported
            // position is that of the argument as written.
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                // Collapsing comes first and registration uses the result, so the hub listens to
                // the brick that Evaluate will actually call.
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Re-fires every event from any argument with the same transaction, type, post flag and
        /// arguments, but with this brick as sender, so listeners on the formula hear about changes
        /// inside it.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            // Guards the loop in case _children was never assigned.
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Running sum and count of non-null values. For arguments 2, null and 4, count ends at
            // 2 and the result is 6 / 2 = 3.
            double result = 0;
            int count = 0;
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (!Convert.IsDBNull(temp))
                {
                    ++count;
                    // This is an unboxing cast, so a non-null result from an argument must be a
                    // boxed double or an InvalidCastException is thrown.
                    result += (double)temp;
                }
            }
            // When every argument is null, the result is null rather than a division by zero.
            if (count == 0)
            {
                return DBNull.Value;
            }
            return result / count;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get
            {
                // The result shows as many decimals as the most precise argument: arguments with 0
                // and 2 decimals give 2.
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                // Any single argument that uses a separator is enough for the result to use one.
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // The brick is constant only if all of its arguments are; a single varying
                // argument makes it row-dependent.
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // Every argument adds its own references into the shared dictionary, so the result is
            // the union over all arguments.
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // The requirement starts at 256 and is raised to the highest value that any
                // argument reports.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "AVERAGE"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Returns the source text of each argument as written, in argument order.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Median of two or more numeric arguments, ignoring null ones; for an even count it averages
    /// the two middle values.
    /// </summary>
    public class MedianBrick : FormulaBrick
    {
        FormulaBrick[] _children;

        /// <summary>
        /// Checks and set-up match the other list statistics: at least two numeric arguments, which
        /// are collapsed and listened to.
        /// </summary>
        public MedianBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            
            _children = children.ToArray();
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Forwards argument events unchanged except that this brick becomes the sender.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Capacity is the argument count, which is the most values that can be collected; null
            // values are never added.
            List<double> vals = new List<double>(_children.Length);
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (!Convert.IsDBNull(temp))
                {
                    vals.Add((double)temp);
                }
            }
            // With no non-null values there is nothing to sort, so the result is null.
            if (vals.Count == 0)
            {
                return DBNull.Value;
            }
            vals.Sort();
            // For [5, 1, 3, 8], sorting gives [1, 3, 5, 8] and pos is 2, so the even branch
            // returns (3 + 5) / 2 = 4. For [7, 2, 9], sorting gives [2, 7, 9] and pos is 1, so 7
            // is returned.
            int pos = vals.Count / 2;
            if (vals.Count % 2 == 0)
            {
                return (vals[pos - 1] + vals[pos]) / 2;
            }
            return vals[pos];
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get
            {
                // Precision of the median is that of the most precise argument.
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Same version floor of 256 as the other statistics, raised by whichever argument
                // needs more.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "MEDIAN"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of each argument, as shown for the call's parameters.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Smallest non-null value among two or more numeric arguments.
    /// </summary>
    public class MinimumBrick : FormulaBrick
    {
        FormulaBrick[] _children;

        /// <summary>
        /// Rejects fewer than two arguments and any non-numeric one, then collapses each argument
        /// and subscribes to it.
        /// </summary>
        public MinimumBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            
            _children = children.ToArray();
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Passes argument events on with this brick as sender.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Starting at double.MaxValue means the first real value always replaces it. The found
            // flag separates "all null" from a genuine result.
            double result = double.MaxValue;
            bool found = false;
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (!Convert.IsDBNull(temp))
                {
                    found = true;
                    result = Math.Min(result, (double)temp);
                }
            }
            // If every argument was null, no real value was seen and null is returned instead of
            // double.MaxValue.
            if (!found)
            {
                return DBNull.Value;
            }
            return result;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get
            {
                // Decimals is the maximum over the arguments, since the minimum is always one of
                // their values.
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // Constant when every argument is constant.
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Floor of 256, raised to the highest argument requirement.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "MINIMUM"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of each argument.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Largest non-null value among two or more numeric arguments.
    /// </summary>
    public class MaximumBrick : FormulaBrick
    {
        FormulaBrick[] _children;

        /// <summary>
        /// Same argument rules as the other list statistics: at least two, all numeric.
        /// </summary>
        public MaximumBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            
            _children = children.ToArray();
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Forwards argument events with this brick as sender.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // double.MinValue is the most negative finite double, not the smallest positive one,
            // so any real value, including a negative one, replaces it.
            double result = double.MinValue;
            bool found = false;
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (!Convert.IsDBNull(temp))
                {
                    found = true;
                    result = Math.Max(result, (double)temp);
                }
            }
            // All arguments null: null is returned instead of double.MinValue.
            if (!found)
            {
                return DBNull.Value;
            }
            return result;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get
            {
                // Result precision follows the most precise argument.
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // Constant only if every argument is constant.
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Version floor of 256, raised by any argument that needs more.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "MAXIMUM"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of each argument in order.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Treats the arguments as a series at positions 0, 1, 2 and so on, fits a least-squares line
    /// to the non-null values, and returns the value that line gives at the position after the last
    /// argument.
    /// </summary>
    public class LinearTrendBrick : FormulaBrick
    {
        FormulaBrick[] _children;

        /// <summary>
        /// Needs at least two numeric arguments, collapsed and listened to like the other list
        /// statistics.
        /// </summary>
        public LinearTrendBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            
            _children = children.ToArray();
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Forwards argument events with this brick as sender.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// For values 2, 4 and 6 at positions 0, 1 and 2: avg is 4, offset is 1, top is (-1)(-2) +
        /// 0 + (1)(2) = 4 and bottom is 2, so m is 2 and b is 2, and the result at position 3 is 2
        /// * 3 + 2 = 8.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            // A null argument is stored as NaN so that the second pass can skip it while the other
            // values keep their original positions.
            double[] vals = new double[_children.Length];
            double avg = 0;
            double offset = 0;
            int count = 0;
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (Convert.IsDBNull(temp))
                {
                    vals[i] = double.NaN;
                    continue;
                }
                ++count;
                vals[i] = (double)temp;
                avg += vals[i];
                // The position, not the count, is summed, so for 2, null, 6 the positions used are
                // 0 and 2 and their mean is 1.
                offset += i;
            }
            if (count == 0)
            {
                return DBNull.Value;
            }
            // With one value avg still holds the plain sum, which is that value, and the series is
            // projected as flat.
            if (count == 1)
            {
                return avg;
            }

            // Turns both sums into means: the mean value and the mean position of the non-null
            // points.
            avg /= count;
            offset /= count;
            double top = 0;
            double bottom = 0;
            for (int i = 0; i < vals.Length; ++i)
            {
                if (!double.IsNaN(vals[i]))
                {
                    // top accumulates covariance and bottom accumulates the variance of the
                    // positions, both taken about the means from the first pass.
                    top += (i - offset) * (vals[i] - avg);
                    bottom += (i - offset) * (i - offset);
                }
            }
            // Returns null rather than dividing by zero.
            if (bottom == 0)
            {
                return DBNull.Value;
            }
            // The slope is m, and b is chosen so that the line passes through the point (mean
            // position, mean value).
            double m = top / bottom;
            double b = avg - m * offset;
            // The line is evaluated at x equal to the argument count, one step past the last
            // position, even if the last arguments were null.
            return m * _children.Length + b;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        /// <summary>
        /// Trend precision follows the most precise argument.
        /// </summary>
        public override int Decimals
        {
            get
            {
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // Constant when every argument is constant.
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Floor of 256, raised to the highest requirement among the arguments.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "LINEARTREND"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of each argument.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Fits a least-squares line to the natural logarithms of the positive argument values against
    /// their positions and returns e raised to the fitted value at the position after the last
    /// argument, which models constant-rate growth. For 1, 2 and 4 the result is 8.
    /// </summary>
    public class ExponentialTrendBrick : FormulaBrick
    {
        FormulaBrick[] _children;

        /// <summary>
        /// Same rules as the linear trend: at least two numeric arguments.
        /// </summary>
        public ExponentialTrendBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }

            _children = children.ToArray();
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Numeric)
                {
                    throw new ParseException("Err_ExpressionMustBeNumeric", child.Position);
                }
            }

            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }
        /// <summary>
        /// Forwards argument events with this brick as sender.
        /// </summary>
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Positions whose value is null or not positive are stored as NaN and skipped in the
            // fit.
            double[] vals = new double[_children.Length];
            double avg = 0;
            double offset = 0;
            int count = 0;
            for (int i = 0; i < _children.Length; ++i)
            {
                object temp = _children[i].Evaluate(unsortedIndex);
                if (Convert.IsDBNull(temp))
                {
                    vals[i] = double.NaN;
                    continue;
                }
                double dTemp = (double)temp;
                // The logarithm exists only for positive numbers, so zero and negative values are
                // treated like nulls and do not raise count.
                if (dTemp > 0)
                {
                    vals[i] = Math.Log(dTemp);
                }
                else
                {
                    vals[i] = double.NaN;
                    continue;
                }
                ++count;
                dTemp = Math.Log(dTemp);
                vals[i] = (double)dTemp;
                avg += (double)dTemp;
                // The position is summed here as well, so skipped values keep the remaining points
                // at their original positions.
                offset += i;
            }
            // No positive non-null value remains, so there is nothing to fit.
            if (count == 0)
            {
                return DBNull.Value;
            }

            // avg holds the single logarithm, and Math.Exp gives back the original value.
            if (count == 1)
            {
                return Math.Exp(avg);
            }

            avg /= count;
            offset /= count;
            double top = 0;
            double bottom = 0;
            // For 1, 2 and 4 the logarithms are 0, ln 2 and 2 ln 2. With avg = ln 2 and offset =
            // 1, top is 2 ln 2 and bottom is 2, so m = ln 2 and b = 0.
            for (int i = 0; i < vals.Length; ++i)
            {
                if (!double.IsNaN(vals[i]))
                {
                    top += (i - offset) * (vals[i] - avg);
                    bottom += (i - offset) * (i - offset);
                }
            }
            if (bottom == 0)
            {
                return DBNull.Value;
            }
            double m = top / bottom;
            double b = avg - m * offset;
            // The fitted logarithm at position count is converted back with Math.Exp. In the
            // example this gives exp(3 ln 2) = 8.
            return Math.Exp(m * _children.Length + b);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get
            {
                // Precision follows the most precise argument.
                int res = 0;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.Decimals);
                }
                return res;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // Constant only when all arguments are constant.
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Version floor of 256, raised by any argument that needs more.
                ushort res = 256;
                foreach (FormulaBrick child in _children)
                {
                    res = Math.Max(res, child.MinimumVersion);
                }
                return res;
            }
        }

        public override string Name
        {
            get { return "EXPTREND"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of each argument.
            string[] res = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                res[i] = _children[i].OriginalText(originalFormula);
            }
            return res;
        }
    }

    /// <summary>
    /// Returns the geographic area of the current row's shape in a layer. It takes no formula
    /// arguments and is recomputed when the layer's geometry changes.
    /// </summary>
    public class AreaBrick : FormulaBrick
    {
        Layer _layer;
        /// <summary>
        /// Any argument is an error, and the error is reported at the first one.
        /// </summary>
        public AreaBrick(List<FormulaBrick> children, Layer l, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count > 0)
            {
                throw new ParseException("Err_TooManyParameters", children[0].Position);
            }

            _layer = l;
            // Subscribes only to GeometryChanged on the layer, not to all of its events.
            EventHub.Register(HandleEvent, _layer, EventHub.EventType.GeometryChanged);
        }

        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // A geometry change is re-fired as DataChanged with this brick as sender, so anything
            // that depends on the formula sees a change in its data.
            EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, args);
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Only polygon layers have an area, so every row of any other layer evaluates to null.
            if (_layer.Type != LayerType.Polygons)
            {
                return DBNull.Value;
            }
            return _layer.GetGeoArea_Unsorted_Impl(unsortedIndex);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        /// <summary>
        /// The area is always shown with one decimal.
        /// </summary>
        public override int Decimals
        {
            get { return 1; }
        }

        public override bool Separator
        {
            get { return false; }
        }

        public override bool IsConstant
        {
            // On a non-polygon layer the result is null for every row, so the brick counts as
            // constant; on a polygon layer it varies from row to row.
            get
            {
                if (_layer.Type != LayerType.Polygons)
                {
                    return true;
                }
                return false;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // There are no arguments to ask, so this single AddColRef entry is all the brick
            // contributes.
            AddColRef(colRefs, -1, false);
        }

        public override ushort MinimumVersion
        {
            get { return 256; }
        }

        public override string Name
        {
            get { return "GEOAREA"; }
        }

        public override string[] Children(string originalFormula)
        {
            // No arguments, so there is no argument text.
            return new string[0];
        }
    }

    /// <summary>
    /// Returns the geographic length of the current row's shape, defined for line and polygon
    /// layers. It takes no arguments and is recomputed when the geometry changes.
    /// </summary>
    public class LengthBrick : FormulaBrick
    {
        Layer _layer;
        /// <summary>
        /// Rejects every argument and reports the first one.
        /// </summary>
        public LengthBrick(List<FormulaBrick> children, Layer l, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count > 0)
            {
                throw new ParseException("Err_TooManyParameters", children[0].Position);
            }

            _layer = l;
            // Listens to geometry changes on the layer only.
            EventHub.Register(HandleEvent, _layer, EventHub.EventType.GeometryChanged);
        }

        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // A geometry change reaches this brick's listeners as a DataChanged event.
            EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, args);
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Lines and polygons have a length, so rows of any other layer type give null.
            if (_layer.Type != LayerType.Polygons && _layer.Type != LayerType.Lines)
            {
                return DBNull.Value;
            }
            return _layer.GetGeoLength_Unsorted_Impl(unsortedIndex);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            // The length is always shown with one decimal.
            get { return 1; }
        }

        public override bool Separator
        {
            get { return false; }
        }

        public override bool IsConstant
        {
            // Constant, with every row null, on layers other than lines and polygons.
            get
            {
                if (_layer.Type != LayerType.Polygons && _layer.Type != LayerType.Lines)
                {
                    return true;
                }
                return false;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // The AddColRef call here is the only reference the brick records.
            AddColRef(colRefs, -1, false);
        }

        public override ushort MinimumVersion
        {
            get { return 256; }
        }

        public override string Name
        {
            get { return "GEOLENGTH"; }
        }

        public override string[] Children(string originalFormula)
        {
            // No arguments, so the text list is empty.
            return new string[0];
        }
    }

    /// <summary>
    /// Extracts part of a string given a zero-based start offset and a length. A numeric first
    /// argument is converted to text first, and out-of-range offsets and lengths are clamped
    /// instead of throwing.
    /// </summary>
    public class SubstringBrick : FormulaBrick
    {
        FormulaBrick _origString;
        FormulaBrick _offset;
        FormulaBrick _length;
        /// <summary>
        /// Exactly three arguments are required. Too few are reported at the end of the call, and
        /// too many at the fourth argument.
        /// </summary>
        public SubstringBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 3)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            if (children.Count > 3)
            {
                throw new ParseException("Err_TooManyParameters", children[3].Position);
            }

            FormulaBrick child = children[0];
            // The first argument is accepted as numeric or string; any other type is a parse error
            // at its position.
            switch (child.Type())
            {
                case FormulaDataType.Numeric:
                    // A numeric source is wrapped in StringCastBrick so that Evaluate can always
                    // cast the source's result to string.
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // Offset and length are collapsed before their type is checked, so the error reports
            // the position of the collapsed brick.
            _offset = children[1].CollapseConstants();
            if (_offset.Type() != FormulaDataType.Numeric)
            {
                throw new ParseException("Err_ExpressionMustBeNumeric", _offset.Position);
            }

            _length = children[2].CollapseConstants();
            if (_length.Type() != FormulaDataType.Numeric)
            {
                throw new ParseException("Err_ExpressionMustBeNumeric", _length.Position);
            }

            // Every event type from the source string is forwarded, but only DataChanged and
            // DataUpdatePending are forwarded from offset and length.
            EventHub.Register(HandleEvent, _origString);
            EventHub.Register(HandleEvent, _offset, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _offset, EventHub.EventType.DataUpdatePending);
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataUpdatePending);
        }
        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Re-fires the received event with this brick as sender.
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            // Each argument is checked for null before it is disposed.
            if (_origString != null)
            {
                _origString.Dispose();
            }
            if (_offset != null)
            {
                _offset.Dispose();
            }
            if (_length != null)
            {
                _length.Dispose();
            }

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // A null source, offset or length makes the whole result null. The three arguments are
            // evaluated in that order, and evaluation stops at the first null.
            object oTemp = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(oTemp))
            {
                return oTemp;
            }
            string orig = (string)oTemp;
            oTemp = _offset.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(oTemp))
            {
                return oTemp;
            }
            object oTemp2 = _length.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(oTemp2))
            {
                return oTemp2;
            }

            // The numbers are rounded with Math.Round, which by default rounds halves to even, so
            // an offset of 2.5 becomes 2 and 3.5 becomes 4.
            int offset = (int)Math.Round((double)oTemp);
            int length = (int)Math.Round((double)oTemp2);

            // A start at or past the end, or a length that is zero or negative, gives an empty
            // string. For "Hello", offset 5 gives "".
            if (offset >= orig.Length || length <= 0)
            { // nothing left
                return "";
            }

            // A negative start is raised to zero.
            if (offset < 0)
            {
                offset = 0;
            }
            // The length is cut to fit the string: "Hello" with offset 1 and length 10 gives
            // length 4 and returns "ello".
            if (offset + length > orig.Length)
            {
                length = orig.Length - offset;
            }

            return orig.Substring((int)offset, (int)length);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.String;
        }

        public override int Decimals
        {
            // Display precision and separator both follow the source string brick, not offset or
            // length.
            get { return _origString.Decimals; }
        }

        public override bool Separator
        {
            get { return _origString.Separator; }
        }

        public override bool IsConstant
        {
            get
            {
                // The result is constant only when the source, offset and length are all constant.
                return _origString.IsConstant && _offset.IsConstant && _length.IsConstant;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // Column references are the union of those made by the three arguments.
            _origString.GetReferencedColumns(colRefs);
            _offset.GetReferencedColumns(colRefs);
            _length.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion
        {
            get
            {
                // The result is the highest requirement among the three arguments; unlike the list
                // statistics, there is no floor of 256.
                return Math.Max(_origString.MinimumVersion, Math.Max(_offset.MinimumVersion, _length.MinimumVersion));
            }
        }

        public override string Name
        {
            get { return "SUBSTRING"; }
        }

        public override string[] Children(string originalFormula)
        {
            // Source text of the three arguments in call order. For a numeric source this is the
            // text of the wrapping StringCastBrick.
            return new string[] { _origString.OriginalText(originalFormula), _offset.OriginalText(originalFormula), _length.OriginalText(originalFormula) };
        }
    }
}
