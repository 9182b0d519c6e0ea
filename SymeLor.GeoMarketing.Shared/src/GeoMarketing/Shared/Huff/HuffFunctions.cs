namespace SymeLor.GeoMarketing.Shared.Huff
{
    /// <summary>
    /// Distance decay function of the Huff model, f(d) with d the distance relative to the
    /// maximum distance. The wizard names them by their shape (Linear, Quadratic, ...); the
    /// calculation names them by the decrease (LinearDecreasing, ...): each pair is one value.
    /// </summary>
    public enum HuffFunctions
    {
        /// <summary>f(d) = 1 - factor * d</summary>
        Linear = 0,
        LinearDecreasing = Linear,
        /// <summary>f(d) = 1 - factor * d^2</summary>
        Quadratic = 1,
        QuadraticDecreasing = Quadratic,
        /// <summary>f(d) = 1 - factor * d^lambda</summary>
        PowerFunction = 2,
        PowerDecreasing = PowerFunction,
        /// <summary>f(d) = factor * exp(-lambda * d)</summary>
        ExponentialFunction = 3,
        ExponentialDecreasing = ExponentialFunction,
        /// <summary>f(d) = factor * exp(-lambda * d^2)</summary>
        SigmoidFunction = 4,
        ExponentialSquareDecreasing = SigmoidFunction
    }
}
