/*
 * Computes a new priority for an object from its old priority; the priority type must be
 * comparable to itself.
 */
using System;

namespace SymeLor.GeoMarketing.Shared
{
    public delegate P ReweightCallback<P, O>(P oldPriority, O obj) where P : IComparable<P>;
}
