/*
 * Dispatches change notifications from event sources to subscribed delegates, and turns batches of
 * collected events into a nested table of what changed. Subscriptions live in two mirrored
 * dictionaries. _bySender is keyed by a (sender, type) pair and read when firing; _byReceiver is
 * keyed by each delegate's target and used for bulk removal. The registration methods update both
 * between ThreadSync.Enter and Exit on the EventHub type. FireEvent expands one event into up to
 * four keys through GetSenderTypePairs, gathers the matching delegates and invokes them.
 * CreateChanges walks (sender, type) pairs with payloads and, through GetChangeTable, sets entries
 * in Hashtables nested along each object's ChangePath, with ObjectRange as the bounds payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// All state is static, so every caller of the type shares the same subscriptions. Objects that
	/// register stay reachable through the stored delegates and target keys until they are
	/// deregistered.
	/// </summary>
	public static class EventHub
	{
		/// <summary>
		/// Dictionary key for a subscription. The sender is compared by reference, and a null
		/// sender or EventType.None means "any".
		/// </summary>
		internal struct SenderTypePair : IEquatable<SenderTypePair>
		{
            /// <summary>
            /// Positional form of the key. The registration methods build the same value with
            /// object initializers instead.
            /// </summary>
            public SenderTypePair(IEventSource sender, EventType type)
            {
                Sender = sender;
                Type = type;
            }

			/// <summary>
			/// The struct does not override Equals(object). Dictionary still reaches this method
			/// because its default comparer uses IEquatable&lt;T&gt; when the key type implements
			/// it.
			/// </summary>
			public bool Equals (SenderTypePair stp)
			{
				// The casts force reference equality, so an overridden Equals on the source does
				// not merge distinct sources.
				return (object)Sender == (object)stp.Sender && Type == stp.Type;
			}

			/// <summary>
			/// Stays consistent with Equals, because the same sender instance always yields the
			/// same Sender hash. A null sender contributes 0, so (any, type) hashes to the type's
			/// numeric value, and (any, any) hashes to 0 because None is the first enum member.
			/// </summary>
			public override int GetHashCode ()
			{
				int hash = 0;

				if (Sender != null)
					hash = Sender.GetHashCode();

				return hash ^ (int)Type;
			}

            public IEventSource Sender;
            public EventType Type;
		}

        /// <summary>
        /// Yields every subscription key an event can match, from the broadest to the most
        /// specific: (any, any), (sender, any), (any, type), (sender, type). A null sender or
        /// EventType.None drops the keys that would need it, so a plain Register call always
        /// matches.
        /// </summary>
        private static IEnumerable<SenderTypePair> GetSenderTypePairs(IEventSource sender, EventType type)
        {
            // Example: sender S with type T yields four keys. A null sender with T yields (any,
            // any) and (any, T). S with None yields (any, any) and (S, any). Null with None yields
            // only (any, any). The method is lazy, so FireEvent enumerates it while holding the
            // lock.
            yield return new SenderTypePair(null, EventType.None);

            if (sender != null)
            {
                yield return new SenderTypePair(sender, EventType.None);
            }

            if (type != EventType.None)
            {
                yield return new SenderTypePair(null, type);
                
                if (sender != null)
                {
                    yield return new SenderTypePair(sender, type);
                }
            }
        }

        /// <summary>
        /// Delegates for static methods have a null Target. They are filed under the shared
        /// NULL_OBJECT key, because Dictionary does not accept null keys.
        /// </summary>
        private static Object GetTarget(Listener listener)
        {
        	return listener.Target ?? NULL_OBJECT;
        }

        /// <summary>
        /// Two views of the same data. _bySender is used to look up listeners when firing, and
        /// _byReceiver to remove everything for a target. Both must hold the same combined delegate
        /// for each (key, target) pair.
        /// </summary>
        private static Dictionary<SenderTypePair, Dictionary<Object, Listener>> _bySender
            = new Dictionary<SenderTypePair, Dictionary<object, Listener>>();

        /// <summary>
        /// Each inner dictionary maps a key to the same combined delegate that _bySender stores for
        /// this target. Its Keys are the registrations that the deregister-all methods walk.
        /// </summary>
        private static Dictionary<Object, Dictionary<SenderTypePair, Listener>> _byReceiver
			= new Dictionary<Object, Dictionary<SenderTypePair, Listener>>();

		/// <summary>
		/// Listeners are copied under the lock and called after it is released. A listener can
		/// therefore register or deregister during the call without changing the collection being
		/// walked and without holding the lock. A listener that was removed after the copy still
		/// receives this event.
		/// </summary>
		public static void FireEvent(Transaction ta, IEventSource sender, EventType type, bool postEvent, params object[] args)
		{
			// A fresh list on each call, so concurrent FireEvent calls never share one snapshot.
			var listeners = new List<Listener>();
			
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				// A target registered under more than one matching key is called once for each
				// key. For example, one that registered both for (any, any) and for (sender, type)
				// runs twice for the same event.
				foreach (var pair in GetSenderTypePairs(sender, type))
				{
					if (_bySender.ContainsKey(pair))
						foreach (var listener in _bySender[pair].Values)
							listeners.Add(listener);
				}
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
			
			// Each entry may be a multicast delegate, which runs in its invocation order. An
			// exception from a listener propagates out of FireEvent, and the listeners after it in
			// this list are not called.
			foreach (var listener in listeners)
				listener(ta, sender, type, postEvent, args);
		}
		
		/// <summary>
		/// Shared key object for delegates without a target. Entries filed under it are found again
		/// only through this same instance.
		/// </summary>
		private static Object NULL_OBJECT = new Object();
		
		/// <summary>
		/// Files the delegate under (any, any), so it receives every fired event.
		/// Deregister(listener) or Deregister(listener, EventType.None) removes it. The overloads
		/// with a non-null sender look under a different key and leave it in place. A null listener
		/// throws when Target is read, before anything is stored.
		/// </summary>
		public static void Register(Listener listener)
		{
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = null,
					Type = EventType.None
				};
				Add(stp, target, listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}
		
		/// <summary>
		/// Several delegates for the same target and key are combined into one multicast delegate.
		/// Adding the same delegate twice makes it run twice.
		/// </summary>
		private static void Add(SenderTypePair stp, object target, Listener listener)
		{
			// Creates the inner dictionary on first use of a key. Remove and the deregister
			// methods delete it again when it empties, so an existing key always holds at least
			// one target.
			if (!_bySender.ContainsKey(stp))
				_bySender[stp] = new Dictionary<object, Listener>();

			if (!_bySender[stp].ContainsKey(target))
				_bySender[stp][target] = listener;
			else
				_bySender[stp][target] = _bySender[stp][target] + listener;

			if (!_byReceiver.ContainsKey(target))
				_byReceiver[target] = new Dictionary<SenderTypePair, Listener>();
			// Mirrors the combined delegate into the receiver index so the two views stay in step.
			_byReceiver[target][stp] = _bySender[stp][target];
		}

		/// <summary>
		/// Removes one occurrence of the delegate from the (any, any) key only. A delegate
		/// registered for a sender or a type must be removed with the matching overload or with
		/// DeregisterAllForListener.
		/// </summary>
		public static void Deregister(Listener listener)
		{
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				var target = GetTarget(listener);
				var stp = new SenderTypePair { 
					Sender = null,
					Type = EventType.None
				};
				Remove(stp, target, listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}
		
		/// <summary>
		/// Delegate subtraction removes the last matching invocation. Once nothing is left, the
		/// empty entries are pruned from both indexes so that lookups on ContainsKey stay accurate.
		/// Removing a listener that was never added does nothing.
		/// </summary>
		private static void Remove(SenderTypePair stp, Object target, Listener listener)
		{
			if (_bySender.ContainsKey(stp) && _bySender[stp].ContainsKey(target))
			{
				// If the delegate is not in the invocation list, subtraction returns the stored
				// delegate unchanged, and the else branch writes back the same value. If it
				// removes the last invocation, the result is null.
				_bySender[stp][target] = _bySender[stp][target] - listener;
				
				if (_bySender[stp][target] == null)
				{
					_bySender[stp].Remove(target);
					if (_bySender[stp].Count == 0)
						_bySender.Remove(stp);
						
					// This lookup relies on the mirror. Whenever _bySender holds the target under
					// this key, _byReceiver holds the key under this target; otherwise the indexer
					// throws KeyNotFoundException.
					_byReceiver[target].Remove(stp);
					if (_byReceiver[target].Count == 0)
						_byReceiver.Remove(target);
				}
				else
				{
					// Copies the shortened delegate back, so FireEvent and the deregister-all
					// methods see the same invocation list.
					_byReceiver[target][stp] = _bySender[stp][target];
				}
			}
		}

		/// <summary>
		/// A null sender is ignored rather than treated as "any sender". Otherwise it would
		/// silently become a global subscription.
		/// </summary>
		public static void Register(Listener listener, IEventSource sender)
		{
			if (sender == null)
				return;
			
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = sender,
					Type = EventType.None,
				};
				// Files under (sender, any). Events of every type from this sender reach the
				// delegate, matched by the second key that GetSenderTypePairs yields.
				Add(stp, target, listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

		/// <summary>
		/// Clears both indexes in one locked step so they stay mirrored. A FireEvent call that has
		/// already copied its listeners still invokes them.
		/// </summary>
		public static void DeregisterAll()
		{
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				_bySender.Clear();
				_byReceiver.Clear();
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

		/// <summary>
		/// Removes every delegate of this target under every key at once. Passing null refers to
		/// the static-method bucket.
		/// </summary>
		public static void DeregisterAllForListener(Object listener)
		{
			// An argument typed as Listener binds to the other overload at compile time. Only an
			// argument typed as object, such as the receiving instance itself, reaches this one.
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				if (listener == null) listener = NULL_OBJECT;
				
				// A target with no registrations leaves both indexes untouched.
				if (!_byReceiver.ContainsKey(listener))
					return;

				// The keys are taken from _byReceiver while only _bySender is changed, so this
				// enumeration is not disturbed.
				foreach (var stp in _byReceiver[listener].Keys)
				{
					// Drops the whole combined delegate for this target under the key, however
					// many delegates it holds. The mirror guarantees that _bySender has this key.
					_bySender[stp].Remove(listener);
					if (_bySender[stp].Count == 0)
						_bySender.Remove(stp);
				}

				_byReceiver.Remove(listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

		/// <summary>
		/// Removes only this delegate from each key of its target, leaving the target's other
		/// delegates registered.
		/// </summary>
		public static void DeregisterAllForListener(Listener listener)
		{
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				// For a static-method delegate the bucket is NULL_OBJECT, which all static
				// delegates share, and only this delegate is taken out of it.
				var target = GetTarget(listener);
				
				if (!_byReceiver.ContainsKey(target))
					return;

				// The keys are copied first because the loop below removes entries from the
				// dictionary that would otherwise be enumerated.
				var delendae = new List<SenderTypePair>();
				
				foreach (var stp in _byReceiver[target].Keys)
					delendae.Add(stp);			
				
				foreach (var stp in delendae)
				{
					// Subtraction removes one occurrence per key. A key whose combined delegate
					// never contained this one keeps its value and is written back unchanged in
					// the else branch.
					_byReceiver[target][stp] = _byReceiver[target][stp] - listener;
					
					if (_byReceiver[target][stp] == null)
					{
						_bySender[stp].Remove(target);
						if (_bySender[stp].Count == 0)
							_bySender.Remove(stp);
						
						_byReceiver[target].Remove(stp);
					}
					else
					{
						// Keeps _bySender pointing at the same shortened delegate as _byReceiver.
						_bySender[stp][target] = _byReceiver[target][stp];
					}
				}
				
				// All keys of the target may have emptied above. Pruning the receiver entry then
				// keeps a ContainsKey hit on _byReceiver meaning that the target still has
				// registrations.
				if (_byReceiver[target].Count == 0)
					_byReceiver.Remove(target);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

		public static void Deregister(Listener listener, IEventSource sender)
		{
			// Matches the Register overload: a null sender never reaches the (any, any) key, so
			// that registration needs Deregister(listener).
			if (sender == null)
				return;
			
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = sender,
					Type = EventType.None
				};
				Remove(stp, target, listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

        /// <summary>
        /// Files under (any, type), so this type's events from every sender match. Passing
        /// EventType.None builds the (any, any) key and behaves like Register(listener).
        /// </summary>
        public static void Register(Listener listener, EventType type)
        {
        	ThreadSync.Enter(typeof(EventHub));
            try
            {
				var target = GetTarget(listener);
            	var stp = new SenderTypePair {
            		Sender = null,
            		Type = type
            	};
				Add(stp, target, listener);
            }
        	finally
        	{
            	ThreadSync.Exit(typeof(EventHub));
			}
        }

        /// <summary>
        /// With EventType.None this removes from the (any, any) key, the same as
        /// Deregister(listener).
        /// </summary>
        public static void Deregister(Listener listener, EventType type)
        {
        	ThreadSync.Enter(typeof(EventHub));
            try
            {
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = null,
					Type = type
				};
				Remove(stp, target, listener);
            }
        	finally
        	{
            	ThreadSync.Exit(typeof(EventHub));
            }
        }
        
		/// <summary>
		/// Files under (sender, type), the most specific key. With EventType.None the key equals
		/// that of Register(listener, sender). A null sender returns without registering, so (any,
		/// type) is reachable only through Register(listener, type).
		/// </summary>
		public static void Register(Listener listener, IEventSource sender, EventType type)
		{
			if (sender == null)
				return;
			
        	ThreadSync.Enter(typeof(EventHub));
            try
            {
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = sender,
					Type = type
				};
				Add(stp, target, listener);
            }
        	finally
        	{
            	ThreadSync.Exit(typeof(EventHub));
            }
		}

		/// <summary>
		/// Removal needs the exact key used to register. A delegate filed under (S, T) is not
		/// removed by Deregister(listener, S), whose key is (S, any).
		/// </summary>
		public static void Deregister(Listener listener, IEventSource sender, EventType type)
		{
			if (sender == null)
				return;
			
			ThreadSync.Enter(typeof(EventHub));
			try
			{
				var target = GetTarget(listener);
				var stp = new SenderTypePair {
					Sender = sender,
					Type = type
				};
				Remove(stp, target, listener);
			}
			finally
			{
				ThreadSync.Exit(typeof(EventHub));
			}
		}

		/// <summary>
		/// Turns the collected events into one nested Hashtable keyed by each object's ChangePath.
		/// Each leaf maps a change kind to null, meaning "changed", or to detail such as a sorted
		/// index range. Pairs whose sender type does not match their case are dropped. Pairs with a
		/// null sender throw for the cases that read ChangePath.
		/// </summary>
		internal static Hashtable CreateChanges(Dictionary<SenderTypePair, object> newEvents)
		{
			var globalTable = new Hashtable();
			
			// The dictionary holds one entry per (sender, type), so each event type is handled
			// once per sender. Different types can write the same entry, as CentroidChanged and
			// GeometryChanged do on a layer. Whichever is processed later replaces the earlier
			// value, and their ranges are not merged.
			foreach (var pair in newEvents)
			{
				var sender = pair.Key.Sender;
				var type = pair.Key.Type;
				
				// There is no default branch. Types with no case, such as TransactionCommit or
				// FolderChanged, add nothing, and neither do senders whose runtime type matches no
				// branch.
				switch (type)
				{
					case EventType.NameChanged:
						if (sender is Column)
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Metadata] = null;
						else if (sender is MapItemGroup)
							GetChangeTable(globalTable, ((Map)(sender as MapItemGroup).Map).ChangePath)[LayoutElementChangeTypes.Children] = null;
						break;
						
					case EventType.MetadataChanged:
						if (sender is Layer)
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Metadata] = null;
						else if (sender is Layout)
							GetChangeTable(globalTable, sender.ChangePath)[LayoutChangeTypes.Metadata] = null;
						else if (sender is Column)
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Attributes] = null;
						break;
					
					case EventType.ObjectsChanged:
						if (sender is Layer)
						{
							// Unboxes the payload, which must be a boxed ObjectRange. A null
							// payload throws here.
							var range = (ObjectRange)pair.Value;
							// The range is recorded by key here, whereas the other range cases
							// record sorted indices.
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Objects] = new object[] { range.FromKey, range.ToKey };
						}
						break;

					case EventType.ColumnsChanged:
						if (sender is Layer)
						{
							// The payload is stored as given, so whatever the caller passed
							// becomes the entry's value.
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Columns] = pair.Value;
						}
						break;

					case EventType.ColumnOrderChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.ColumnOrder] = null;
						}
						break;

					case EventType.SegmentationChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Segmentation] = null;
						}
						break;

					case EventType.SortOrderChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Sorting] = null;
						}
						break;

					case EventType.IdColumnChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Ids] = null;
						}
						break;

					case EventType.CentroidChanged:
						if (sender is Layer)
						{
							// Shares the Geometry entry with the GeometryChanged case below. The
							// stored value is a fresh two-element array from SortedRange.
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Geometry] = ((ObjectRange)(pair.Value)).SortedRange;
						}
						break;

					case EventType.GeometryChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Geometry] = ((ObjectRange)(pair.Value)).SortedRange;
						}
						else if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
						}
						break;

					case EventType.DistrictLocksChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.DistrictLocks] = ((ObjectRange)(pair.Value)).SortedRange;
						}
						break;
						
					case EventType.AggregationModeChanged:
						if (sender is Column)
						{
							var col = sender as Column;
							// Owner columns report that the aggregate flag changed on both the
							// column and its layer. Every other column only reports changed data.
							if (col.IsOwnerColumn || col.IsAlternativeOwnerColumn)
							{
								GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.OwnerColumnIsAggregate] = null;

								// A column whose owner is not a Layer still reports the
								// column-side flag, but nothing on a layer.
								var layer = col.OwnerLayer as Layer;
								if (layer != null)
								{
									GetChangeTable(globalTable, layer.ChangePath)[LayerChangeTypes.OwnerColumnIsAggregate] = null;
								}
							}
							else
							{
								GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Data] = null;
							}
						}
						break;
						
					case EventType.DecimalsChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.DecimalPlaces] = null;
						}
						break;

					case EventType.SeparatorChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.ThousandsSeparator] = null;
						}
						break;

					case EventType.PositiveBarColorChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.PositiveBarColor] = null;
						}
						break;

					case EventType.NegativeBarColorChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.NegativeBarColor] = null;
						}
						break;

					case EventType.DisplayModeChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.DisplayMode] = null;
						}
						break;

					case EventType.WidthChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Width] = null;
						}
						break;

					case EventType.LengthChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Length] = null;
						}
						break;

					case EventType.LockedChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Locked] = null;
						}
						break;

					case EventType.MultilineChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Multiline] = null;
						}
						break;

					case EventType.AlignmentChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Alignment] = null;
						}
						else if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Alignment] = null;
						}
						else if (sender is IBackendRenderer)
						{
							// A renderer's change is recorded under Renderers on the map layer
							// that holds it. A renderer whose MapLayer is not a MapLayer records
							// nothing.
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.PrefixChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Prefix] = null;
						}
						break;

					case EventType.SuffixChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Suffix] = null;
						}
						break;

					case EventType.NullableChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Nullable] = null;
						}
						break;

					case EventType.IndexedChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Indexed] = null;
						}
						break;

					case EventType.TypeChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Type] = null;
						}
						break;

					case EventType.DataChanged:
						if (sender is Column)
						{
							var range = new object[2];
							var pairData = (ObjectRange)pair.Value;
							range[0] = pairData.FromSorted;
							range[1] = pairData.ToSorted;
							
							// Column data changes are recorded on the owning layer's table, not
							// the column's, so that all columns of a layer share one merged range.
							var table = GetChangeTable(globalTable, (sender as Column).Layer.ChangePath);
							// Merges with a range already recorded for this layer: for example,
							// rows 5..9 followed by rows 2..6 leave 2..9. The stored entry must be
							// an object[] of two boxed ints, as built below.
							if (table.ContainsKey(LayerChangeTypes.Column))
							{
								range[0] = Math.Min(pairData.FromSorted, (int)((object[])(table[LayerChangeTypes.Column]))[0]);
								range[1] = Math.Max(pairData.ToSorted, (int)((object[])(table[LayerChangeTypes.Column]))[1]);
							}
							// Writing the merged array back replaces the earlier one, so the layer
							// ends with one range that covers every column's change.
							table[LayerChangeTypes.Column] = range;
						}
						break;

					case EventType.MinimumChanged:
					case EventType.MaximumChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.MinMax] = null;
						}
						break;

					case EventType.ColumnSumChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Sums] = null;
						}
						break;

					case EventType.FormulaChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Formula] = null;
						}
						break;

					case EventType.SizeChanged:
						if (sender is Section)
						{
							// A section's size change is fanned out to each page that GetPages
							// returns, and the section's own path gets no entry. Each returned
							// item must be a Page, or the foreach cast throws.
							var pages = (sender as Section).GetPages();
							foreach (Page page in pages)
							{
								GetChangeTable(globalTable, page.ChangePath)[PageChangeTypes.Size] = null;
							}
						}
						break;

					case EventType.ChildrenChanged:
						if (sender is Page)
						{
							// Pages keep the payload as the entry's value, while group elements
							// and map item groups only record a flag.
							GetChangeTable(globalTable, sender.ChangePath)[PageChangeTypes.Elements] = pair.Value;
						}
						else if (sender is GroupElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
						}
						else if (sender is MapItemGroup)
						{
							GetChangeTable(globalTable, ((Map)(sender as MapItemGroup).Map).ChangePath)[LayoutElementChangeTypes.Children] = null;
						}
						break;

					case EventType.SizeOrPositionChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Parent] = null;
						}
						break;

					case EventType.ZOrderChanged:
						if (sender is LayoutElement)
						{
							// Z-order is recorded on the owning Layout's table, so the element's
							// Layout must be a non-null Layout.
							GetChangeTable(globalTable, ((Layout)(sender as LayoutElement).Layout).ChangePath)[LayoutChangeTypes.ZOrder] = null;
						}
						break;

					case EventType.PenChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Pen] = null;
						}
						else if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.BrushChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Brush] = null;
						}
						else if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.SymbolChanged:
						if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.ShadowChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Shadow] = null;
						}
						else if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.FontChanged:
						if (sender is Column)
						{
							// One font event sets three column entries, so Font, BoldFlag and
							// ItalicFlag are all present afterwards.
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Font] = null;
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.BoldFlag] = null;
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.ItalicFlag] = null;
						}
						else if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Font] = null;
						}
						else if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.RoundnessChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Corners] = null;
						}
						break;

					case EventType.ImageChanged:
						if (sender is ImageElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
						}
						break;

					case EventType.ColorsChanged:
						if (sender is ImageElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Colors] = null;
						}
						break;

					case EventType.TextChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
						}
						break;

					case EventType.HeadingLevelChanged:
						if (sender is TextElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
						}
						break;

					case EventType.LinkChanged:
						if (sender is LayoutElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.PageLinkColumn] = null;
						}
						break;

					case EventType.MapLayersChanged:
						if (sender is Map)
						{
							// Stores the payload as given, as the Page and PagesChanged cases also
							// do.
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapLayersChanged] = pair.Value;
						}
						else if (sender is MapItemGroup)
						{
							GetChangeTable(globalTable, ((Map)(sender as MapItemGroup).Map).ChangePath)[LayoutElementChangeTypes.Children] = null;
						}
						break;

					case EventType.MapMixinsChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapMixins] = null;
						}
						else if (sender is MapItemGroup)
						{
							GetChangeTable(globalTable, ((Map)(sender as MapItemGroup).Map).ChangePath)[LayoutElementChangeTypes.Children] = null;
						}
						break;
						
					case EventType.MapItemMoved:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapItem] = null;
						}
						break;

					case EventType.ProjectionChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Projection] = null;
						}
						else if (sender is Map)
						{
							// This case and PerspectiveChanged set the same MapProjection entry,
							// so a map with both events ends with one flag.
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapProjection] = null;
						}
						break;

					case EventType.PerspectiveChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapProjection] = null;
						}
						break;

					case EventType.BookmarksChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Bookmarks] = null;
						}
						break;

					case EventType.NorthArrowChanged:
						if (sender is NorthArrowElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.AdditionalAttributes] = null;
						}
						break;

					case EventType.ScaleBarChanged:
						if (sender is MapScaleElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.AdditionalAttributes2] = null;
						}
						break;

					case EventType.GridChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Grid] = null;
						}
						break;

					case EventType.ScaleFactorChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.ScaleFactor] = null;
						}
						break;

					case EventType.MapViewChanged:
						if (sender is Map)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.MapView] = null;
						}
						break;

					case EventType.VisibilityChanged:
						if (sender is Column)
						{
							GetChangeTable(globalTable, sender.ChangePath)[ColumnChangeTypes.Visibility] = null;
						}
						else if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.Visibility] = null;
						}
						else if (sender is MapMixin)
						{
							// A mixin's visibility is reported as a mixins change on its parent
							// map.
							GetChangeTable(globalTable, ((Map)(sender as MapMixin).Map).ChangePath)[LayoutElementChangeTypes.MapMixins] = null;
						}
						break;

					case EventType.ObjectVisibilityChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.ObjectVisibility] = null;
						}
						else if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.ObjectVisibility] = null;
						}
						break;

					case EventType.RenderersChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.Renderers] = null;
						}
						else if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.AttachedRenderers] = null;
						}
						break;

					case EventType.ActiveRendererChanged:
						if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.ActiveRenderer] = null;
						}
						break;

					case EventType.LabelRendererChanged:
						if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.AttachedRenderers] = null;
						}
						break;

					case EventType.VisibilityBoundsChanged:
						if (sender is Layer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayerChangeTypes.VisibilityBounds] = null;
						}
						else if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.VisibilityBounds] = null;
						}
						break;

					case EventType.AnchorsChanged:
						if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.Renderers] = null;
						}
						else if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;

					case EventType.LabelsOnTopChanged:
					case EventType.PenFixationChanged:
					case EventType.SymbolFixationChanged:
					case EventType.FontFixationChanged:
						// These four event types all collapse into the single Renderers entry of
						// the map layer.
						if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.Renderers] = null;
						}
						break;

					case EventType.QuickinfoChanged:
						if (sender is MapLayer)
						{
							GetChangeTable(globalTable, sender.ChangePath)[MapLayerChangeTypes.Quickinfo] = null;
						}
						break;

					case EventType.RendererDataChanged:
					case EventType.LegendSettingsChanged:
                    case EventType.TransparentChanged:
					case EventType.LabelColumnsChanged:
					case EventType.LabelFormatChanged:
					case EventType.LabelVisibilityChanged:
						// Changes inside a renderer are reported only as a Renderers flag on its
						// map layer, and the payload is dropped.
						if (sender is IBackendRenderer)
						{
							var mapLayer = (sender as IBackendRenderer).MapLayer as MapLayer;
							if (mapLayer != null)
							{
								GetChangeTable(globalTable, mapLayer.ChangePath)[MapLayerChangeTypes.Renderers] = null;
							}
						}
						break;
						
					case EventType.SlidesChanged:
						if (sender is SlideShow)
						{
							GetChangeTable(globalTable, sender.ChangePath)[SlideShowChangeTypes.Slides] = null;
						}
						break;
						
					case EventType.PagesChanged:
						if (sender is Layout)
						{
							var pages = pair.Value;
							GetChangeTable(globalTable, sender.ChangePath)[LayoutChangeTypes.Pages] = pages;
						}
						break;
						
					case EventType.SectionsChanged:
						if (sender is Layout)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutChangeTypes.Sections] = null;
						}
						break;

					case EventType.ContentDataChanged:
						if (sender is TableElement || sender is ChartElement)
						{
							var range = pair.Value;
							// Only a non-null array with at least two entries marks the element's
							// attributes as changed. A null value or a shorter array records
							// nothing, and a value that is not an object[] throws.
							if (range != null && ((object[])range).Length > 1)
							{
								GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Attributes] = null;
							}
						}
						break;
						
					case EventType.ContentChanged:
						if (sender is TableElement || sender is ChartElement)
						{
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.TableContent] = null;
						}
						break;
						
					case EventType.TableFormatChanged:
						if (sender is TableElement)
						{
							// Sets the same four element entries at once that separate Font,
							// Shadow, Brush and Pen events set one by one on a layout element.
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Font] = null;
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Shadow] = null;
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Brush] = null;
							GetChangeTable(globalTable, sender.ChangePath)[LayoutElementChangeTypes.Pen] = null;
						}
						break;
				}
			}
			
			// An empty input returns an empty Hashtable, not null.
			return globalTable;
		}

		/// <summary>
		/// Example: on an empty root, path {A, B} creates root[A] and root[A][B] and returns the
		/// new empty table at B. A later call with {A, C} reuses root[A] and adds C beside B. The
		/// table at A therefore holds change-kind entries and child-path keys side by side.
		/// </summary>
		public static Hashtable GetChangeTable(Hashtable globalTable, object[] path)
		{
			return GetChangeTable(path, 0, globalTable);
		}

		/// <summary>
		/// Walks or builds one nested Hashtable level per path element and returns the innermost
		/// table. An empty path returns the root table itself. Existing child entries must be
		/// Hashtables, or the cast throws.
		/// </summary>
		private static Hashtable GetChangeTable(object[] path, int pathIndex, Hashtable parentTable)
		{

			// Recursion depth equals the path length. A null path element throws in the
			// ContainsKey call below, because Hashtable rejects null keys.
			if (pathIndex == path.Length)
				return parentTable;
				
			// Reusing an existing child table is what lets several events for the same object
			// merge into one table instead of replacing each other.
			if (parentTable.ContainsKey(path[pathIndex]))
			{
				var childTable = (Hashtable)parentTable[path[pathIndex]];
				return GetChangeTable(path, pathIndex + 1, childTable);
			}
			else
			{
				var childTable = new Hashtable();
				parentTable.Add(path[pathIndex], childTable);
				return GetChangeTable(path, pathIndex + 1, childTable);
			}
		}

		/// <summary>
		/// Inclusive bounds of a set of layer objects on three axes at once: unsorted index, sorted
		/// index and key. It travels boxed as an event payload. Being a struct, it makes Extend and
		/// Combine return new values rather than change the receiver.
		/// </summary>
		public struct ObjectRange
		{
			/// <summary>
			/// Covers exactly one object, since each From equals its To, so MaxSpan is 1.
			/// </summary>
			public ObjectRange(int unsorted, int sorted, int key)
			{
				FromUnsorted = unsorted;
				ToUnsorted = unsorted;
				FromSorted = sorted;
				ToSorted = sorted;
				FromKey = key;
				ToKey = key;
			}

			public ObjectRange(int fromUnsorted, int toUnsorted, int fromSorted, int toSorted, int fromKey, int toKey)
			{
				FromUnsorted = fromUnsorted;
				ToUnsorted = toUnsorted;
				FromSorted = fromSorted;
				ToSorted = toSorted;
				FromKey = fromKey;
				ToKey = toKey;
			}

			/// <summary>
			/// Returns a new range widened to include one object. For example, 3..5 extended by 8
			/// gives 3..8 on each axis. The original value is left unchanged.
			/// </summary>
			public ObjectRange Extend(int unsorted, int sorted, int key)
			{
				// All six fields are assigned below, so the zeroed start value leaves no trace.
				// Extending a default ObjectRange, whose bounds are all 0, keeps 0 inside every
				// axis, so a range that grows from one object starts from the single-object
				// constructor.
				var res = new ObjectRange();
				res.FromUnsorted = Math.Min(unsorted, FromUnsorted);
				res.FromSorted = Math.Min(sorted, FromSorted);
				res.FromKey = Math.Min(key, FromKey);
				res.ToUnsorted = Math.Max(unsorted, ToUnsorted);
				res.ToSorted = Math.Max(sorted, ToSorted);
				res.ToKey = Math.Max(key, ToKey);
				return res;
			}

			/// <summary>
			/// Takes the bounding union on each axis, which also covers any gap: 2..4 combined with
			/// 7..9 gives 2..9.
			/// </summary>
			public ObjectRange Combine(ObjectRange other)
			{
				var res = new ObjectRange();
				res.FromUnsorted = Math.Min(other.FromUnsorted, FromUnsorted);
				res.FromSorted = Math.Min(other.FromSorted, FromSorted);
				res.FromKey = Math.Min(other.FromKey, FromKey);
				res.ToUnsorted = Math.Max(other.ToUnsorted, ToUnsorted);
				res.ToSorted = Math.Max(other.ToSorted, ToSorted);
				res.ToKey = Math.Max(other.ToKey, ToKey);
				return res;
			}
			
			/// <summary>
			/// Builds a new array of two boxed ints on every read, so the change table can keep it
			/// without sharing state with the range.
			/// </summary>
			public object[] SortedRange
			{
				get
				{
					return new object[] {
					    FromSorted,
					    ToSorted
					};
				}
			}

			/// <summary>
			/// Clamps the unsorted bounds to the layer's physical objects. It yields only objects
			/// that are not deleted or grouped and that fall inside all three ranges.
			/// </summary>
			public IEnumerable<int> UnsortedIndices(Layer layer)
			{
				// Example: FromUnsorted -3 and ToUnsorted 100 on a layer with 10 physical objects
				// scan 0..9. An empty layer gives an upper bound of -1, so nothing is yielded.
				var fromUnsorted = Math.Max(0, FromUnsorted);
				var toUnsorted = Math.Min(layer.PhysicalObjectCount_Impl - 1, ToUnsorted);

				// The iterator is lazy: the layer is read only as the caller enumerates, so any
				// change to the layer in between is seen. Indices come out in ascending unsorted
				// order.
				for (int unsorted = fromUnsorted; unsorted <= toUnsorted; unsorted++)
				{
					if (!layer.IsDeletedOrGrouped_Impl(unsorted))
					{
						var sorted = layer.UnsortedIndexToSortedIndex_Impl(unsorted);
						if (sorted >= FromSorted && sorted <= ToSorted)
						{
							var key = layer.UnsortedIndexToKey_Impl(unsorted);
							if (key >= FromKey && key <= ToKey)
							{
								yield return unsorted;
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Applies the same three filters as UnsortedIndices but collects keys eagerly. If two
			/// objects share a key, that key appears twice.
			/// </summary>
			public int[] Keys(Layer layer)
			{
				var keys = new List<int>();
				
				var fromUnsorted = Math.Max(0, FromUnsorted);
				var toUnsorted = Math.Min(layer.PhysicalObjectCount_Impl - 1, ToUnsorted);

				for (int unsorted = fromUnsorted; unsorted <= toUnsorted; unsorted++)
				{
					if (!layer.IsDeletedOrGrouped_Impl(unsorted))
					{
						var sorted = layer.UnsortedIndexToSortedIndex_Impl(unsorted);
						if (sorted >= FromSorted && sorted <= ToSorted)
						{
							var key = layer.UnsortedIndexToKey_Impl(unsorted);
							if (key >= FromKey && key <= ToKey)
							{
								keys.Add(key);
							}
						}
					}
				}
				
				// Keys come out in unsorted-index order, so they are sorted here before being
				// returned.
				keys.Sort();
				return keys.ToArray();
			}

			/// <summary>
			/// Counts the narrowest of the three ranges, including both ends. For example, unsorted
			/// 0..9, sorted 2..4 and key 1..100 give 3.
			/// </summary>
			public int MaxSpan
			{
				get
				{
					// If any axis has From greater than To, its difference is negative and can
					// make the result negative. For example, 5..3 on one axis gives -1.
					return Math.Min(Math.Min(ToUnsorted - FromUnsorted, ToSorted - FromSorted), ToKey - FromKey) + 1;
				}
			}
			
			/// <summary>
			/// Each pair is an inclusive range on one axis. All six are public, so callers may set
			/// them directly after new ObjectRange().
			/// </summary>
			public int FromUnsorted, ToUnsorted, FromSorted, ToSorted, FromKey, ToKey;
		}
		/// <summary>
		/// FireEvent passes its params array to every listener unchanged. A listener that modifies
		/// args therefore changes what later listeners in the same call see.
		/// </summary>
		public delegate void Listener(Transaction ta, IEventSource sender, EventType type, bool postEvent, object[] args);

		/// <summary>
		/// Values are implicit and count up from None at 0. SenderTypePair's hash mixes in the
		/// numeric value, and None as a key means any type.
		/// </summary>
		public enum EventType
		{
			None,
			TransactionStarted,
			TransactionCommit,
			TransactionRollback,
			BackgroundProjectsChanged,
			ProjectOpened,
			ProjectClosed,
			NameChanged,
			FolderChanged,
			MetadataChanged,
			MembersChanged,
			FoldersChanged,
			Reverted,
			HierarchyReverted,
			Saved,
			WriteLock,
			ObjectsChanged,
			ColumnsChanged,
			ColumnOrderChanged,
			SegmentationChanged,
			SortOrderChanged,
			IdColumnChanged,
			CentroidChanged,
			GeometryChanged,
			DistrictLocksChanged,
			MemberObjectsChanged,
			LayerElementChanged,
			AggregationModeChanged,
			DecimalsChanged,
			SeparatorChanged,
			PositiveBarColorChanged,
			NegativeBarColorChanged,
			DisplayModeChanged,
			WidthChanged,
			LengthChanged,
			LockedChanged,
			MultilineChanged,
			AlignmentChanged,
			PrefixChanged,
			SuffixChanged,
			NullableChanged,
			IndexedChanged,
			TypeChanged,
			DataChanged,
			DataUpdatePending,
			MinimumChanged,
			MaximumChanged,
			ColumnSumChanged,
			NonNullObjectCountChanged,
			FormulaChanged,
			ColumnLinkChanged,
			SizeChanged,
			ChildrenChanged,
			PagesChanged,
			SectionsChanged,
			SizeOrPositionChanged,
			ZOrderChanged,
			PenChanged,
			BrushChanged,
			SymbolChanged,
			ShadowChanged,
			FontChanged,
			RoundnessChanged,
			ImageChanged,
			ColorsChanged,
			TextChanged,
			HeadingLevelChanged,
			LinkChanged,
			OleDataChanged,
			MapLayersChanged,
			MapMixinsChanged,
			MapItemMoved,
			ProjectionChanged,
			PerspectiveChanged,
			BookmarksChanged,
			NorthArrowChanged,
			ScaleBarChanged,
			GridChanged,
			ScaleFactorChanged,
			MapViewChanged,
			SkinChanged,
			ContentDataChanged,
			TableFormatChanged,
			ContentChanged,
			VisibilityChanged,
			ObjectVisibilityChanged,
			RenderersChanged,
			ActiveRendererChanged,
			LabelRendererChanged,
			VisibilityBoundsChanged,
			LabelsOnTopChanged,
			QuickinfoChanged,
			AnchorsChanged,
			PenFixationChanged,
			SymbolFixationChanged,
			FontFixationChanged,
			RendererDataChanged,
			LegendSettingsChanged,
			TransparentChanged,
			LabelColumnsChanged,
			LabelFormatChanged,
			GlobalOverlapChanged,
			LabelVisibilityChanged,
			SymbolRedrawn,
			SlidesChanged,
			RelationChanged_FromSide,
			RelationChanged_ToSide,
			RelationInvalidateCache,
			// Other versions' names of these values, which callers in this code use:
			ObjectAggregated = MemberObjectsChanged
		}
	}
}
