/*
 * Plain holder that carries the progress start, step and reset handlers, the main thread and a
 * thread splitter together as one object.
 */
using System.Threading;
using GM=SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    internal class ProgressUserObject
    {
        public GM.ProgressHandler Start;
        public GM.ProgressHandler Step;
        public GM.ProgressHandler Reset;
        public Thread MainThread;
        public ThreadSplitter ThreadSplitter;
    }
}
