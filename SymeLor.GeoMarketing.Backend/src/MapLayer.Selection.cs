#define USE_OVERLAP_DATA_IN_LABELING
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
  public partial class MapLayer : MapItem, IMapLayer
  {    
    /// <summary>
    /// Specifies the current block size of layers anchors block to be used
    /// to write back data stored at _writeBackInternalOffset and/or in
    /// _map.Owner.Project.
    /// If it is to small it will be made bigger.
    /// Has to be called in read transaction.
    /// Call this if the buffer may become invalid.  
    /// </summary>
    private unsafe void TestGeoAnchorRealloc( Dictionary<String, Int64> updates)
    {
      Int64 newObjectCountHint = Math.Max(_layer.ObjectCountHint, 32);
      Int64 currentNeededSize = sizeof(ChartPointStruct) * (Int64)_layer.ObjectCountHint + sizeof(RGX_BlockHeader);
      Int64 newNeededSize = sizeof(ChartPointStruct) * newObjectCountHint + sizeof(RGX_BlockHeader);

      Project p = (Project)_map.Owner.Project;

      Int64 currentSize;
      if (_anchorOffset >= 0)
      {
        currentSize = p.GetBlockSize(_anchorOffset);
      }
      else
      {
        currentSize = 0;
      }
      bool changesMade = false;
      if (currentSize < currentNeededSize)
      {
        if (_anchorOffset >= 0)
        {
          _anchorOffset = p.ReallocateBlock(_anchorOffset, newNeededSize, true);
        }
        else
        {
          _anchorOffset = p.AllocateBlock(Tools.GetIntKey(_map.Owner.Key), newNeededSize);
        }
        Int32 neededObjectCount = Math.Max((Int32)(
          (currentSize - sizeof(RGX_BlockHeader))
          / (Int64)sizeof(ChartPointStruct)), 0);
        Int32 newObjectCount = (Int32)(
          (newNeededSize - sizeof(RGX_BlockHeader)) / (Int64)sizeof(ChartPointStruct));

        _layer.ReadLock();
        for (Int32 i = neededObjectCount; i < newObjectCount; ++i)
        {
          if (i >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(i))
          {
            ((Project)_map.Owner.Project).WriteInt(
              _anchorOffset,
              sizeof(RGX_BlockHeader) + sizeof(ChartPointStruct) * i + 0,
              -1,
              _map.Owner.Key);
          }
          else
          {
            ((Project)_map.Owner.Project).WriteInt(
              _anchorOffset,
              sizeof(RGX_BlockHeader) + sizeof(ChartPointStruct) * i + 0,
              _layer.UnsortedIndexToKey_Impl(i),
              _map.Owner.Key);
            Point relativAnchor = _layer.GetRelativeMapAnchor_Unsorted_Impl((Int32)i);
            ((Project)_map.Owner.Project).WriteInt(
              _anchorOffset,
              sizeof(RGX_BlockHeader) + sizeof(ChartPointStruct) * i + 4,
              relativAnchor.X,
              _map.Owner.Key);
            ((Project)_map.Owner.Project).WriteInt(
              _anchorOffset,
              sizeof(RGX_BlockHeader) + sizeof(ChartPointStruct) * i + 8,
              relativAnchor.Y,
              _map.Owner.Key);
          }
        }
        changesMade = true;
        if (_writeBackInternalOffset >= 0)
        {
          String location = 
            "/worksheet//map[@id=\"" + XmlTools.Format(_map.Key) +
            "\"]//mapLayer[@id=\"" + XmlTools.Format(_key) + 
            "\"]/dataBlock[@type=\"mapAnchors\"]";
          updates[location] = _anchorOffset;
        }
      }
      if (changesMade && _writeBackInternalOffset >= 0 && 
        ! ((ProjectMember)_map.Owner).StoredInXml)
      {
        // we have to write back to the data file
        ((Project)_map.Owner.Project).WriteLong(
          ((Layout)_map.Layout).DataOffset,
          _writeBackInternalOffset + 16,
          _anchorOffset,
          _map.Owner.Key);
        ((Project)_map.Owner.Project).Save(
          ((Layout)_map.Layout).DataOffset,
          _writeBackInternalOffset + 16,
          8,
          _map.Owner.Key);
      }
    }

    public int GetObjectKeyAt(Point pixelPoint, LayoutDisplayContext ldc, bool testInvisibleObjects, 
      IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }
      
      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        ((Layer)this.Layer).ReadLock(t);
        
        IBackendRenderer renderer  = (IBackendRenderer)ActiveRenderer;
        if(renderer==null)
          throw new NullReferenceException();

        if (skinItem == null) skinItem = this;
        Map map = skinItem.Map as Map;

        //Create temp save drawing params
        Transformation transformation = map.Transformation;
        IProjection projection = map.Projection;
        Point centralPoint = map.CentralPoint;

        LayoutDisplayContext ldc2 = new LayoutDisplayContext();

        Point layout0 = ldc.FromLayoutToClipBoxPixel(new Point(0,0));
        //Create the test bitmap with a "border" wide
        RECTANGLE testBoxBorder = new RECTANGLE(-5,-5,5,5);
        Int32 mouseToBufferXOff = -testBoxBorder.Left;
        Int32 mouseToBufferYOff = -testBoxBorder.Top;
        Size testBufferSize = new Size(testBoxBorder.AbsWidth, testBoxBorder.AbsHeight);
        testBoxBorder.Left += pixelPoint.X;
        testBoxBorder.Right += pixelPoint.X;
        testBoxBorder.Top += pixelPoint.Y;
        testBoxBorder.Bottom += pixelPoint.Y;

        testBoxBorder.Left += ldc.ClipBox.Left;
        testBoxBorder.Right += ldc.ClipBox.Left;
        testBoxBorder.Top += ldc.ClipBox.Top;
        testBoxBorder.Bottom += ldc.ClipBox.Top;

        ldc2.Init(ldc.PixelRectangle, ldc.LayoutSize, ldc.AspectRatio);
        ldc2.ClipBox = testBoxBorder;
        Point intRefPixLayout = ldc2.FromClipBoxPixelToLayout(new Point(mouseToBufferXOff,mouseToBufferYOff));
        Size intRefPixLayoutOffset = ldc2.FromClipBoxPixelToLayout(new Size(5,5));


        //Get boundingBox
        SymeLor.GeoMarketing.Shared.RectF rectLayout = new RectF(DrawBuffer(skinItem));

        if (rectLayout.Left > -intRefPixLayoutOffset.Width)
          rectLayout.Left = -intRefPixLayoutOffset.Width;
        if (rectLayout.Right < intRefPixLayoutOffset.Width)
          rectLayout.Right = intRefPixLayoutOffset.Width;
        if (rectLayout.Top < intRefPixLayoutOffset.Width)
          rectLayout.Top = intRefPixLayoutOffset.Width;
        if (rectLayout.Bottom > -intRefPixLayoutOffset.Width)
          rectLayout.Bottom = -intRefPixLayoutOffset.Width;
        
        rectLayout.Left += intRefPixLayout.X;
        rectLayout.Right += intRefPixLayout.X;
        rectLayout.Top += intRefPixLayout.Y;
        rectLayout.Bottom += intRefPixLayout.Y;

        //Create boundingBox and test for intersection with rectLayout
        RectF boundingBoxMap;
        if (_layer.DefaultProjection.Equals(projection))
        {
          boundingBoxMap = _layer.ProjectedBoundingBox;
        }
        else
        {
          boundingBoxMap = projection.Project(_layer.BoundingBox);
        }
        boundingBoxMap = transformation.ApplyForward(boundingBoxMap, true);
        boundingBoxMap = boundingBoxMap.Extend(new RectF(((IBackendRenderer)ActiveRenderer).GetMaxDrawOffset(skinItem,transformation, projection, centralPoint)));

        if (!boundingBoxMap.IntersectsL(rectLayout))
        {
          return -1;
        }

        //Rotate intRefPixLayout, according to projection and transformation
        RectF boundingBox = transformation.ApplyBackward(rectLayout, true);

        BoundingBox bb = projection.Unproject(boundingBox);
        List<Int32> ids = new List<Int32>();
        using (Bitmap testBitmap = new Bitmap(testBoxBorder.AbsWidth+1, testBoxBorder.AbsHeight + 1, 
          PixelFormat.Format24bppRgb))
        {
          using (Graphics g = Graphics.FromImage(testBitmap))
          {
            g.SetClip(new Rectangle(0,0,testBoxBorder.AbsWidth+1,testBoxBorder.AbsHeight + 1));
            using (DrawManager dm = new DrawManager(g, ldc2, new Point(0, 0), Backend.CacheManager, TimeSpan.Zero, null, null, false))
            {
              using (DrawManagerBuffer buf = dm.CreateBuffer())
              {
                dm.Projection = projection;
                dm.Transformation = transformation;
                dm.ReferencePoint = map.CentralPoint;
                dm.SkinItem = (skinItem != null) ? skinItem : this;

                dm.ClearCanvas(Color.White);
                dm.LayerType = LayerType.Solid;
                Int32 objectStartIndex = 0;

                renderer.DrawIndices(bb, dm, buf, objectStartIndex, ids, true);
                dm.ShowSnapshot();
                g.Flush(FlushIntention.Sync);

                Color c = testBitmap.GetPixel(mouseToBufferXOff,mouseToBufferYOff);

                Int32 value = c.ToArgb() & 0x00FFFFFF;
                if (testInvisibleObjects && value == 0x00FFFFFF)
                {
                  renderer.DrawIndices(bb, dm, buf, objectStartIndex, ids, false);

                  dm.ShowSnapshot();
                  g.Flush(FlushIntention.Sync);
                  // again, but without invisibility check
                  value = (testBitmap.GetPixel(mouseToBufferXOff, mouseToBufferYOff).ToArgb() & 0x00FFFFFF);
                }          

                if (value == 0x00FFFFFF)
                {
                  //unclear for polygons and lines !
                  return -1;
                }
                else
                {
                  return _layer.UnsortedIndexToKey_Impl(ids[value]);
                }
              }
            }
          }
        }
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public int GetLabelKeyAt(Point pixelPoint, LayoutDisplayContext ldc, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }
      
      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        ((Layer)this.Layer).ReadLock(t);
        
        LabelRenderer renderer = (LabelRenderer) LabelRenderer;
        if (renderer == null)
        {
          return -1; // objects are not labeled
        }

        if (skinItem == null) skinItem = this;
        Map map = skinItem.Map as Map;

        //Create temp save drawing params
        Transformation transformation = map.Transformation;
        IProjection projection = map.Projection;

        
        Point layout0 = ldc.FromLayoutToClipBoxPixel(new Point(0, 0));
        //Create the test bitmap with a "border" wide
        RECTANGLE testBoxBorder = new RECTANGLE(
          -5,
          -5,
          5,
          5);

        Int32 mouseToBufferXOff = -testBoxBorder.Left;
        Int32 mouseToBufferYOff = -testBoxBorder.Top;
        Size testBufferSize = new Size(testBoxBorder.AbsWidth, testBoxBorder.AbsHeight);
        testBoxBorder.Left = testBoxBorder.Left + pixelPoint.X;
        testBoxBorder.Right = testBoxBorder.Right + pixelPoint.X;
        testBoxBorder.Top = testBoxBorder.Top + pixelPoint.Y;
        testBoxBorder.Bottom = testBoxBorder.Bottom + pixelPoint.Y;

        testBoxBorder.Left = testBoxBorder.Left + ldc.ClipBox.Left;
        testBoxBorder.Right = testBoxBorder.Right + ldc.ClipBox.Left;
        testBoxBorder.Top = testBoxBorder.Top + ldc.ClipBox.Top;
        testBoxBorder.Bottom = testBoxBorder.Bottom + ldc.ClipBox.Top;

        LayoutDisplayContext ldc2 = new LayoutDisplayContext();
        ldc2.Init(ldc.PixelRectangle, ldc.LayoutSize, ldc.AspectRatio);
        ldc2.ClipBox = testBoxBorder;
        Point intRefPixLayout = ldc2.FromClipBoxPixelToLayout(new Point(mouseToBufferXOff, mouseToBufferYOff));
        Size intRefPixLayoutOffset = ldc2.FromClipBoxPixelToLayout(new Size(5, 
          5));


        //Get boundingBox
        SymeLor.GeoMarketing.Shared.RectF rectLayout = new RectF(DrawBuffer(skinItem));
        
        if (rectLayout.Left > -intRefPixLayoutOffset.Width)
          rectLayout.Left = -intRefPixLayoutOffset.Width;
        if (rectLayout.Right < intRefPixLayoutOffset.Width)
          rectLayout.Right = intRefPixLayoutOffset.Width;
        if (rectLayout.Top < intRefPixLayoutOffset.Width)
          rectLayout.Top = intRefPixLayoutOffset.Width;
        if (rectLayout.Bottom > -intRefPixLayoutOffset.Width)
          rectLayout.Bottom = -intRefPixLayoutOffset.Width;

        rectLayout.Left += intRefPixLayout.X;
        rectLayout.Right += intRefPixLayout.X;
        rectLayout.Top += intRefPixLayout.Y;
        rectLayout.Bottom += intRefPixLayout.Y;
        
        //Rotate intRefPixLayout, according to projection and transformation
        RectF boundingBox = transformation.ApplyBackward(rectLayout, true); 

        BoundingBox bb = projection.Unproject(boundingBox);
        List<Int32> ids = new List<Int32>();
        using (Bitmap testBitmap = new Bitmap(testBoxBorder.AbsWidth + 1, testBoxBorder.AbsHeight + 1,
          PixelFormat.Format24bppRgb))
        {
          using (Graphics g = Graphics.FromImage(testBitmap))
          {
            g.SetClip(new Rectangle(0, 0, testBoxBorder.AbsWidth + 1, testBoxBorder.AbsHeight + 1));
            using (DrawManager dm = new DrawManager(g, ldc2, Backend.CacheManager))
            {
              using (DrawManagerBuffer buf = dm.CreateBuffer())
              {
                dm.Projection = projection;
                dm.Transformation = transformation;
                dm.ReferencePoint = map.CentralPoint;
                dm.EffectiveMapRectangle = map.EffectiveRectangle;
                // as Map.Draw clips to the map: the label renderer draws only the labels inside this clip
                dm.SetInternalLayoutClip(dm.EffectiveMapRectangle);
                dm.SkinItem = (skinItem != null) ? skinItem : this;

                dm.ClearCanvas(Color.White);
                dm.LayerType = LayerType.Solid;
                Int32 objectStartIndex = 0;
                MapLayerOverlapData data = null;

#if USE_OVERLAP_DATA_IN_LABELING
                // determine the tile for the lower left corner of rectLayout
                RECTANGLE worldTileRect = new RECTANGLE(0,0,0,0);  // 0,0,0,0 defines no tile (tile number 0,0 would be an empty -1,-1,-1,-1 rect)
                {
                  bool cacheManagerMapReadVersion = Backend.DrawCache.WouldCache(map, map.Scale);
                  {

                    IEnumerable<RECTANGLE> tiles = DrawCache.GetOverlapTiles(
                      dm.Projection, 
                      dm.Transformation, 
                      new RectF(intRefPixLayout.X, intRefPixLayout.Y, intRefPixLayout.X, intRefPixLayout.Y));
                    foreach (RECTANGLE tile in tiles)
                    {
                      worldTileRect = tile; // only take the first tile (more that one tile is very unlikely)
                      break; // take only the first tile
                    }
                  }
                }
                data = map.CalculateOverlapData(
                  this as MapLayer,
                  skinItem as MapItem,
                  dm,
                  map.Scale, 
                  bb, 
                  worldTileRect, 
                  new FutureCancelCallback(dm.GetCancelled)
                  );
#endif
                renderer.DrawIndices(bb, dm, buf, objectStartIndex, ids, data);
                dm.ShowSnapshot();
              }
            }
          }
        
          
          Color c = testBitmap.GetPixel(mouseToBufferXOff, mouseToBufferYOff);

          Int32 value = c.ToArgb() & 0x00FFFFFF;
          
          if (value == 0x00FFFFFF)
          {
            //unclear for polygons and lines !
            return -1;
          }
          else
          {
            return _layer.UnsortedIndexToKey_Impl(ids[value]);
          }
        }
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    private unsafe int[] GetKeysInRegion(System.Drawing.Region region, LayoutDisplayContext ldc, bool testInvisibleObjects, MapItem skinItem)
    {
      IBackendRenderer renderer = (IBackendRenderer)ActiveRenderer;
      if (renderer == null)
      {
        throw new NullReferenceException();
      }

      using (Bitmap b = new Bitmap(1, 1))
      {
        using (Graphics g = Graphics.FromImage(b))
        {
          IntPtr hRgn = region.GetHrgn(g);
          RECTANGLE regionBounds = new RECTANGLE(region.GetBounds(g));

          {
            using (DrawManager dm = new DrawManager(g, ldc, Backend.CacheManager))
            {
              using (DrawManagerBuffer buf = dm.CreateBuffer())
              {
                if (skinItem == null) skinItem = this;
                Map map = skinItem.Map as Map;

                Transformation transformation = map.Transformation;
                IProjection projection = map.Projection;
                Point centralPoint = map.CentralPoint;

                dm.Projection = projection;
                dm.Transformation = transformation;
                dm.ReferencePoint = centralPoint;
                dm.CheckRegion = hRgn;
                dm.SkinItem = skinItem;

                Point layout0 = ldc.FromLayoutToClipBoxPixel(new Point(0, 0));
                RECTANGLE renderExtension = ldc.FromLayoutToClipBoxPixel(renderer.GetMaxDrawOffset(skinItem, transformation, projection, centralPoint));
                renderExtension.Left -= layout0.X;
                renderExtension.Right -= layout0.X;
                renderExtension.Top -= layout0.Y;
                renderExtension.Bottom -= layout0.Y;

                RECTANGLE rect = regionBounds;
                rect.Left += renderExtension.Left;
                rect.Right += renderExtension.Right;
                rect.Top += renderExtension.Top;
                rect.Bottom += renderExtension.Bottom;  


                dm.SetMainPixelClip(rect);
                RECTANGLE bufferRect = ldc.FromClipBoxPixelToLayout(rect);
                RectF rectLayout = new RectF(bufferRect);

                RectF boundingBox = transformation.ApplyBackward(rectLayout, true);

                BoundingBox bb = projection.Unproject(boundingBox);

                int minGeoDistanceBetweenPixels = map.SafeGeoDistance(ldc);

                ObjectInShapeIterator iterator = new ObjectInShapeIterator(
                  ObjectInShapeIterator.Action.CollectKey,
                  dm, 
                  this);
          
                renderer.ForEachObjectInsideRegion(
                    bb, 
                    dm, 
                    buf,
                    minGeoDistanceBetweenPixels,
                    iterator.Delegate,
                    testInvisibleObjects);
                
                dm.CheckRegion =new IntPtr(null);
                region.ReleaseHrgn(hRgn);
                // return keys
                int[] result = new int[iterator.Keys.Count];
                iterator.Keys.Keys.CopyTo(result, 0);
                Array.Sort(result);
                return result;
              }
            }          
          }
        }
      }
    }

    private unsafe void SelectWithRegion(Region region, LayoutDisplayContext ldc, bool toggle, MapItem skinItem)
    {
      IBackendRenderer renderer = (IBackendRenderer)ActiveRenderer;
      if(renderer==null)
        throw new NullReferenceException();

      using (Bitmap b = new Bitmap(1,1))
      {
        using (Graphics g = Graphics.FromImage(b))
        {
          IntPtr hRgn = region.GetHrgn(g);
          RECTANGLE regionBounds = new RECTANGLE(region.GetBounds(g));
          
          {
            using (DrawManager dm = new DrawManager(g, ldc, Backend.CacheManager))
            {
              using (DrawManagerBuffer buf = dm.CreateBuffer())
              {
                if (skinItem == null) skinItem = this;
                Map map = skinItem.Map as Map;

                Transformation transformation = map.Transformation;
                IProjection projection = map.Projection;
                Point centralPoint = map.CentralPoint;

                dm.Projection = projection;
                dm.Transformation = transformation;
                dm.ReferencePoint = centralPoint;
                dm.CheckRegion = hRgn;
                dm.SkinItem = skinItem;

                Point layout0 = ldc.FromLayoutToClipBoxPixel(new Point(0, 0));
                RECTANGLE renderExtension = ldc.FromLayoutToClipBoxPixel(renderer.GetMaxDrawOffset(skinItem, transformation, projection, centralPoint));
                renderExtension.Left -= layout0.X;
                renderExtension.Right -= layout0.X;
                renderExtension.Top -= layout0.Y;
                renderExtension.Bottom -= layout0.Y;

                RECTANGLE rect = regionBounds;
                rect.Left += renderExtension.Left;
                rect.Right += renderExtension.Right;
                rect.Top += renderExtension.Top;
                rect.Bottom += renderExtension.Bottom;  


                dm.SetMainPixelClip(rect);
                RECTANGLE bufferRect = ldc.FromClipBoxPixelToLayout(rect);
                RectF rectLayout = new RectF(bufferRect);

                RectF boundingBox = transformation.ApplyBackward(rectLayout, true);

                BoundingBox bb = projection.Unproject(boundingBox);

                int minGeoDistanceBetweenPixels = map.SafeGeoDistance(ldc);

                ObjectInShapeIterator iterator = new ObjectInShapeIterator(
                  toggle?
                    ObjectInShapeIterator.Action.ToggleSelection:
                    ObjectInShapeIterator.Action.Select,
                  dm, 
                  this);
                renderer.ForEachObjectInsideRegion(
                  bb, 
                  dm, 
                  buf,
                  minGeoDistanceBetweenPixels,
                  iterator.Delegate,
                  true);
                region.ReleaseHrgn(hRgn);
                
                dm.CheckRegion =new IntPtr(null);
              }
            }          
          }
        }
      }
    }

    public void SelectWithRectangle(SymeLor.GeoMarketing.Shared.RECTANGLE rect, 
      SymeLor.GeoMarketing.Shared.LayoutDisplayContext ldc, bool toggle, 
      IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);

        Region region = new Region(rect.RectangleP);
        SelectWithRegion(region, ldc, toggle, (MapItem)skinItem);
        region.Dispose();
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public int[] GetObjectKeysInsideRectangle(SymeLor.GeoMarketing.Shared.RECTANGLE rect, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }
      
      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);
        
        Region region = new Region(rect.RectangleP);
        int[] result=GetKeysInRegion(region, ldc, testInvisibleObjects, (MapItem)skinItem);
        region.Dispose();
        return result;
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public void SelectWithEllipse(SymeLor.GeoMarketing.Shared.RECTANGLE pixelEllipseBounds, 
      SymeLor.GeoMarketing.Shared.LayoutDisplayContext ldc, bool toggle, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);

        GraphicsPath path = new GraphicsPath();
        path.AddEllipse(pixelEllipseBounds.RectangleP);
        using (Region region = new Region(path))
        {
          SelectWithRegion(region, ldc, toggle, (MapItem)skinItem);
        }
        path.Dispose();
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public int[] GetObjectKeysInsideEllipse(SymeLor.GeoMarketing.Shared.RECTANGLE pixelEllipseBounds, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }
      
      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);

        GraphicsPath path = new GraphicsPath();
        path.AddEllipse(pixelEllipseBounds.RectangleP);
        Region region = new Region(path);
        int[] result=GetKeysInRegion(region, ldc, testInvisibleObjects, (MapItem)skinItem);
        region.Dispose();
        path.Dispose();
        return result;
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public void SelectWithPolygon(Point[] pixelPolygon, 
      SymeLor.GeoMarketing.Shared.LayoutDisplayContext ldc, bool toggle, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);

        GraphicsPath path = new GraphicsPath();
        path.AddPolygon(pixelPolygon);
        using (Region region = new Region(path))
        {
          SelectWithRegion(region, ldc, toggle, (MapItem)skinItem);
        }
        path.Dispose();
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }

    public int[] GetObjectKeysInsidePolygon(Point[] pixelPolygon, 
      SymeLor.GeoMarketing.Shared.LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }
      
      Transaction t = _map.ManagedPage.Layout.StartAndGetTransaction(null);
      try
      {
        _map.ManagedPage.Layout.ReadLock(t);
        _layer.ReadLock(t);

        GraphicsPath path = new GraphicsPath();
        path.AddPolygon(pixelPolygon);
        Region region = new Region(path);
        int[] result=GetKeysInRegion(region, ldc, testInvisibleObjects, (MapItem)skinItem);
        region.Dispose();
        path.Dispose();
        return result;
      }
      catch
      {
        _map.Owner.RollbackTransaction();
        throw;
      }
      finally
      {
        _map.Owner.CommitTransaction();
      }
    }
    /// <summary>
    /// Returns a sorted list of objects within the geo-boundaries of the 
    /// specified object. 
    /// </summary>
    public int[] GetObjectKeysInObject(ILayer layer, int objectKey, bool testInvisibleObjects, IMapItem skinItem)
    {
      return GetObjectKeysInObject(layer, objectKey, testInvisibleObjects, null, skinItem);
    }
  }//class MapLayer
}//namespace SymeLor.GeoMarketing.Backend
