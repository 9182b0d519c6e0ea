/*
 * Computes map layer overlap data for screen rectangles in the background and hands it out by
 * rectangle, keeping at most one Future per rectangle in a dictionary that is also the lock
 * object. KickMapOverlapData starts a computation. GetMapOverlapData starts one if needed, then
 * returns its result, or an empty dictionary when skipping is allowed and the result is not ready.
 * FinishAllFutures cancels unfinished work, waits for every future and clears the dictionary, and
 * Dispose runs it once.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
	public class OverlapFutureManager : IDisposable
	{
		Map _map;
		/// <summary>
		/// Captured once in the constructor, so every future computes with this scale even if the
		/// map's scale changes later.
		/// </summary>
		float _scale;
		LayoutDisplayContext _ldc;
		/// <summary>
		/// Keyed by rectangle, so a repeated request reuses the pending or finished future; every
		/// access is guarded by ThreadSync on this dictionary.
		/// </summary>
		private Dictionary<RECTANGLE, Future<Dictionary<IBackendRenderer, MapLayerOverlapData>>> _mapOverlapData
			= new Dictionary<RECTANGLE, Future<Dictionary<IBackendRenderer, MapLayerOverlapData>>>();
		private bool _skippable;
		private bool _skipped;
		private bool _disposed;
		const int tilePriority = 20;

		public OverlapFutureManager(Map map, LayoutDisplayContext ldc)
		{
			_map = map;
			_scale = map.Scale;
			_ldc = ldc;
			_disposed = false;
		}

		public bool Skippable { get { return _skippable; } set { _skippable = value; } }

		public bool Skipped { get { return _skipped; } }

		/// <summary>
		/// Returns the new future's task id, or ulong.MaxValue when nothing was started because the
		/// pool thread is cancelled or the rectangle already has a future. With shareTransaction
		/// false, the future opens and commits its own layout transaction.
		/// </summary>
		public ulong KickMapOverlapData(RECTANGLE rectangle, bool shareTransaction)
		{
			ThreadSync.Enter(_mapOverlapData);
			try
			{
				if (PrioritizableThreadPool.OnPool && PrioritizableThreadPool.IsCancelled)
				{
					return ulong.MaxValue;
				}

				// don't kick off duplicate futures. given that this is a dictionary, this is O(1). otherwise, we'd be O(n^2)
				if (_mapOverlapData.ContainsKey(rectangle))
					return ulong.MaxValue;

				Transaction j = null;
				// The caller's current transaction is set aside while the future is built and put
				// back once it exists.
				if (!shareTransaction)
				{
					j = Backend.CurrentTransaction;
					Backend.CurrentTransaction = null;
				}
				Future<Dictionary<IBackendRenderer, MapLayerOverlapData>>.FutureDelegate calculateOverlapLayer = delegate(FutureCancelCallback cancelled)
				{
					if (!shareTransaction)
					{
						_map.Layout.StartTransaction(null);
					}
					try
					{
						MapLayer[] layersToCompute;
						// The cache may cover only some layers; layersToCompute then lists the
						// rest, and a hit with null layersToCompute answers fully.
						Dictionary<IBackendRenderer, MapLayerOverlapData> returnData =
							Backend.DrawCache.GetCachedOverlap(_map, rectangle, out layersToCompute);

						if (returnData != null && layersToCompute == null)
							return returnData;

						((Layout)_map.Layout).ReadLock(Backend.CurrentTransaction, cancelled);
						_map.ReadLockLayers(Backend.CurrentTransaction, layersToCompute, cancelled);
						// A cancelled computation yields an empty dictionary rather than partial
						// data.
						if (cancelled())
						{
							return new Dictionary<IBackendRenderer, MapLayerOverlapData>();
						}

						//we need the current projection info
						Shared.Transformation transformation = _map.Transformation;
						IProjection proj = _map.Projection;
						Point referencePoint = _map.CentralPoint;
						float zoomfactor = _map.ZoomFactor;

						// The 1x1 bitmap only supplies a Graphics context for the DrawManager used
						// by the calculation.
						using (var bmp = new Bitmap(1, 1))
						using (var g = Graphics.FromImage(bmp))
						using (var dm = new DrawManager(g, _ldc, Backend.CacheManager))
						using (var buffer = dm.CreateBuffer())
						{
							dm.Projection = proj;
							dm.ReferencePoint = referencePoint;
							dm.Transformation = transformation;

							dm.EffectiveMapRectangle = rectangle;

							var currentData = _map.CalculateOverlapData(dm, buffer, _scale, proj.Unproject(transformation.ApplyBackward(new SymeLor.GeoMarketing.Shared.RectF(rectangle), true)),
								rectangle, layersToCompute, cancelled);

							//merge onto existing overlap data, overwriting newer stuff
							if (returnData != null)
							{
								// Cached entries replace freshly computed ones for the same
								// renderer.
								foreach (KeyValuePair<IBackendRenderer, MapLayerOverlapData> kvp in returnData)
								{
									currentData[kvp.Key] = kvp.Value;
								}
							}
							// Results of a cancelled run are still returned but not cached.
							if (!cancelled())
							{
								Backend.DrawCache.CacheOverlap(_map, proj, transformation, zoomfactor, rectangle, currentData);
							}
							return currentData;
						}

						
					}
					finally
					{
						if (!shareTransaction)
						{
							_map.Layout.CommitTransaction();
						}
					}
				};


				Future<Dictionary<IBackendRenderer, MapLayerOverlapData>> future = 
					new Future<Dictionary<IBackendRenderer, MapLayerOverlapData>>(calculateOverlapLayer, tilePriority);

				if (!shareTransaction)
				{
					Backend.CurrentTransaction = j;
				}
				_mapOverlapData[rectangle]= future;
				return future.TaskId;
			}
			finally
			{
				ThreadSync.Exit(_mapOverlapData);
			}
		}

		/// <summary>
		/// True when no entry has any free labels or drawn indices; null entries and an empty
		/// dictionary count as empty.
		/// </summary>
		private static bool Empty(Dictionary<IBackendRenderer, MapLayerOverlapData> overlapData)
		{
			foreach (KeyValuePair<IBackendRenderer, MapLayerOverlapData> pair in overlapData)
			{
				if (pair.Value != null)
				{
					if ((pair.Value.FreeLabels != null && pair.Value.FreeLabels.Length > 0) 
						|| (pair.Value.DrawnIndices != null && pair.Value.DrawnIndices.Length > 0))
							return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A missing future is started in the caller's transaction, with KickMapOverlapData taking
		/// the same lock again while it is held here; if nothing could be started, an empty
		/// dictionary is returned.
		/// </summary>
		public Dictionary<IBackendRenderer, MapLayerOverlapData> GetMapOverlapData(RECTANGLE rectangle)
		{
			Future<Dictionary<IBackendRenderer, MapLayerOverlapData>> future = null;
			ThreadSync.Enter(_mapOverlapData);
			try
			{
				if (!_mapOverlapData.ContainsKey(rectangle))
				{
					KickMapOverlapData(rectangle, true);
					if (!_mapOverlapData.ContainsKey(rectangle))
					{
						return new Dictionary<IBackendRenderer, MapLayerOverlapData>();
					}
				}
				future = _mapOverlapData[rectangle];
			}
			finally
			{
				ThreadSync.Exit(_mapOverlapData);
			}


			// This runs after the lock is released, so waiting on one future does not hold up
			// other callers of this manager.
			if (_skippable && !future.IsAvailable)
			{
				//skip blocking get if !available
				_skipped = true;
				return new Dictionary<IBackendRenderer, MapLayerOverlapData>();
			}
			return future.Value;
		}

		public bool IsAvailable(RECTANGLE rectangle)
		{
			ThreadSync.Enter(_mapOverlapData);
			try
			{
				if (!_mapOverlapData.ContainsKey(rectangle))
				{
					return false;
				}
				return _mapOverlapData[rectangle].IsAvailable;
			}
			finally
			{
				ThreadSync.Exit(_mapOverlapData);
			}
		}

		public void FinishAllFutures()
		{
			ThreadSync.Enter(_mapOverlapData);

			try
			{
				// asynchronously cancelled
				foreach (Future<Dictionary<IBackendRenderer, MapLayerOverlapData>> f in this._mapOverlapData.Values)
				{
					if (!f.IsAvailable)
						f.Cancel();
				}
				// Waiting starts only after every unfinished future was told to cancel, and
				// exceptions are swallowed so each future is waited on before the dictionary is
				// cleared.
				foreach (Future<Dictionary<IBackendRenderer, MapLayerOverlapData>> f in this._mapOverlapData.Values)
				{
					try
					{
						Dictionary<IBackendRenderer, MapLayerOverlapData> bleh = f.Value;
					}
					catch
					{
					}
				}
				// After this, the next request for any rectangle starts a fresh computation.
				_mapOverlapData.Clear();
			}
			finally
			{
				ThreadSync.Exit(_mapOverlapData);
			}
		}

		public void Dispose()
		{
			if (_disposed)
				return;

			FinishAllFutures();
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		~OverlapFutureManager()
		{
			if (!_disposed)
				Dispose();
		}
	}
}
