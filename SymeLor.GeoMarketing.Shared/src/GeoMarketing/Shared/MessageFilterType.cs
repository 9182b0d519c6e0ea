using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Flags: combine with bitwise OR, so new members need unused powers of two.
    /// </summary>
    [Flags]
    public enum MessageFilterType
    {
        MouseMessages = 1,
        KeyMessages = 2,
        CloseWindow = 4,
        /// <summary>Key messages and mouse button up messages.</summary>
        KeyMouseUp = 8,
    }
}
