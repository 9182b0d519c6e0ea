/*
 * Where log output goes, plus a delegate that takes a method and its arguments to run on the main
 * thread.
 */
using System;

namespace SymeLor.GeoMarketing.Shared
{
    public enum LoggingType
    {
        None = 0,
        Window = 1,
        File = 2
    }
    public delegate void MarshalToMainThreadDelegate(Delegate method, object[] parameters);
}
