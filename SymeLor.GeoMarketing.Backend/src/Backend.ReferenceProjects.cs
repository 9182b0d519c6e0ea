/*
 * Part of Backend that finds and loads optional modules from strong-named assemblies, keeps the
 * list of reference (background) projects and the overview project, and gathers geocoders,
 * indices, relations and columns across projects. Reference projects are reloaded from a directory
 * under ThreadSync, with progress reported through EventProgressParam and change events sent
 * through EventHub. Relation paths between layers are found by a breadth-first search over the
 * relations of open projects. Polygon generalization first registers every polygon with one
 * SegmentationHelper, then repeats anchor passes until no pass changes anything, and finally keeps
 * only anchor points.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
  public partial class Backend : IBackend
  {
    /// <summary>
    /// Loads the District assembly only when the feature is licensed, and sets _districtFacade from
    /// the first exported class implementing IDistrictFacade; any exception, such as a missing
    /// assembly or a missing CreateInstance, leaves the field as it was.
    /// </summary>
    private void TryLoadDistrict()
    {
      try{
        if (!FeatureManager.SupportsFeature("District"))
          return;

        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        // The district assembly is expected to carry the same public key token and version as this
        // one, so both are copied into the strong name; each token byte becomes two lowercase hex
        // digits, so 0x0A becomes "0a".
        byte[] binTok = assembly.GetName().GetPublicKeyToken();
        StringBuilder sb = new StringBuilder();
        foreach (byte b in binTok)
          sb.Append(String.Format("{0:x2}", b));

        string districtDllName = "SymeLor.GeoMarketing.District, Version=" + assembly.GetName().Version.ToString()
          + ", Culture=neutral, PublicKeyToken=" + sb.ToString();
        var districtAssembly = System.Reflection.Assembly.Load(districtDllName);
        if (districtAssembly != null)
        {
          foreach (Type t in districtAssembly.GetExportedTypes())
          {
            if (t.IsClass && typeof(SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade).IsAssignableFrom(t))
            {
              // Looks for a static CreateInstance that takes this Backend and returns the facade.
              var mi = t.GetMethod("CreateInstance", new Type[] { typeof(Backend) });
              _districtFacade = (SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade)mi.Invoke(null, new object[] { this });
              return;
            }
          }
        }
      }catch
      {
      }
    }

    /// <summary>
    /// Same loading scheme as TryLoadDistrict, for the Editor assembly and IEditorFacade; on any
    /// exception _editorFacade keeps its previous value.
    /// </summary>
    private void TryLoadEditor()
    {
      try
      {
        if (!FeatureManager.SupportsFeature("Editor"))
          return;

        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        byte[] binTok = assembly.GetName().GetPublicKeyToken();
        StringBuilder sb = new StringBuilder();
        foreach (byte b in binTok)
          sb.Append(String.Format("{0:x2}", b));

        string dllName = "SymeLor.GeoMarketing.Editor, Version=" + assembly.GetName().Version.ToString()
          + ", Culture=neutral, PublicKeyToken=" + sb.ToString();
        var editorAssembly = System.Reflection.Assembly.Load(dllName);
        if (editorAssembly != null)
        {
          foreach (Type t in editorAssembly.GetExportedTypes())
          {
            if (t.IsClass && typeof(SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade).IsAssignableFrom(t))
            {
              var mi = t.GetMethod("CreateInstance", new Type[] { typeof(Backend) });
              _editorFacade = (SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade)mi.Invoke(null, new object[] { this });
              return;
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Unlike the facades, the country modules need no feature check, and every matching class is
    /// loaded, not just the first. Each exported class implementing ICountryPlugin is built through
    /// its public parameterless constructor and appended to _geocoderPlugins. If one fails, plugins
    /// already added stay in the list and the rest are skipped.
    /// </summary>
    private void LoadGeocoderCountryModules()
    {
      try
      {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        byte[] binTok = assembly.GetName().GetPublicKeyToken();
        var sb = new StringBuilder();
        foreach (byte b in binTok)
          sb.Append(String.Format("{0:x2}", b));

        var dllName = "SymeLor.GeoMarketing.Geocoder.Countries, Version=" + assembly.GetName().Version.ToString()
          + ", Culture=neutral, PublicKeyToken=" + sb.ToString();
        var countriesAssembly = System.Reflection.Assembly.Load(dllName);
        if (countriesAssembly != null)
        {
          foreach (Type t in countriesAssembly.GetExportedTypes())
          {
            if (t.IsClass && typeof(Geocoder.ICountryPlugin).IsAssignableFrom(t))
            {
              var ci = t.GetConstructor(new Type[] { });
              var instance = (Geocoder.ICountryPlugin)ci.Invoke(new object[] { });
              _geocoderPlugins.Add(instance);
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Returns whatever TryLoadDistrict stored in _districtFacade.
    /// </summary>
    public SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade DistrictFacade
    {
      get { return _districtFacade; }
    }

    public SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade EditorFacade
    {
      get { return _editorFacade; }
    }

    /// <summary>
    /// Copies the list into a new array, so callers cannot change _referenceProjects through the
    /// result.
    /// </summary>
    public IProject[] ReferenceProjects
    {
      get
      {
        IProject[] p = new IProject[_referenceProjects.Count];
        for (int i = 0; i < _referenceProjects.Count; i++)
          p[i] = _referenceProjects[i];
        return p;
      }
    }

    /// <summary>
    /// Yields the overview project last, when there is one.
    /// </summary>
    public IEnumerable<IProject> ReferenceProjectsWithOverview
    {
      get
      {
        foreach (Project p in _referenceProjects)
          yield return p;
        if (_overviewProject != null)
          yield return _overviewProject;
      }
    }

    /// <summary>
    /// Replaces all reference projects with the project files found in path, one pass per entry of
    /// REFERENCE_PROJECT_SUFFIXES, while holding the ThreadSync lock. Listeners get
    /// BackgroundProjectsChanged with false before the old set is closed and with true once the new
    /// set is loaded. TransactionCommit follows after the lock is released.
    /// </summary>
    public void InitReferenceProjects(string path)
    {
      ThreadSync.Enter(this);
      try
      {

        if (_disposed)
          throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        EventHub.FireEvent(null, null, EventHub.EventType.BackgroundProjectsChanged, false);

        // Iterates a copy, so the loop does not depend on _referenceProjects staying unchanged
        // while projects are closed.
        Project[] prjs = _referenceProjects.ToArray();
        Progress p = new Progress("Progress_CloseBackgroundMaps", 0, prjs.Length);
        EventProgressParam ep = CreateProgress(p);
        ep.FireStart();
        try
        {
          foreach (Project prj in prjs)
          {
            // Read-only projects are discarded with ThrowAway and the others go through Close.
            if (prj.ReadOnly)
              prj.ThrowAway();
            else
              prj.Close();
            if (p != null)
              ep.FireStep(p.Value + 1);
          }
        }
        catch
        {
          // Marking the progress as last before rethrowing lets the failure end the progress
          // display; the finally block still resets it.
          if (p != null)
            p.IsLast = true;
          throw;
        }
        finally
        {
          if (p != null)
            ep.FireReset();
        }
        _referenceProjects.Clear();

        DirectoryInfo di = new DirectoryInfo(path);
        // A missing directory returns here with the list already empty, so the cache cleanup and
        // both closing events are not fired.
        if (!di.Exists)
          return;

        foreach (var g in REFERENCE_PROJECT_SUFFIXES)
        {
          // Looks for files named "*.<suffix>", for example "*.abc" for a suffix "abc".
          FileInfo[] res = di.GetFiles("*." + g);
          p = new Progress("Progress_LoadAndTranslateBackgroundMaps", 0, res.Length);
          ep = CreateProgress(p);
          ep.FireStart();
          try
          {
            foreach (var fi in res)
            {
              try
              {
                // A file that fails to load is skipped silently and does not advance the progress,
                // so the bar can stop short of its maximum.
                AddReferenceProject(fi.FullName);
                if (p != null)
                  ep.FireStep(p.Value + 1);
              }
              catch
              {
              }
            }
          }
          finally
          {
            if (p != null)
              ep.FireReset();
          }
        }

        CleanupProjectTranslationCache();

        EventHub.FireEvent(null, null, EventHub.EventType.BackgroundProjectsChanged, true);
      }
      finally
      {
        ThreadSync.Exit(this);
      }
      EventHub.FireEvent(null, null, EventHub.EventType.TransactionCommit, true);
    }

    /// <summary>
    /// Deletes .dat files in the TranslationCache folder whose last write time is more than six
    /// months before now. A file last written seven months ago is removed, one written five months
    /// ago stays.
    /// </summary>
    private void CleanupProjectTranslationCache()
    {
      var path = Path.Combine(UserAppDataPath, "TranslationCache");
      if (!Directory.Exists(path))
        return;

      DateTime minDate = DateTime.Now.AddMonths(-6);
      var dataFiles = Directory.GetFiles(path, "*.dat");
      foreach (var dataFile in dataFiles)
      {
        var lastWriteTime = File.GetLastWriteTime(dataFile);
        if (lastWriteTime < minDate)
          File.Delete(dataFile);
      }
    }

    /// <summary>
    /// Closes any current overview project and opens filename as the new one, adding it to
    /// _openProjects. Returns false and leaves _overviewProject null if the Project constructor
    /// throws.
    /// </summary>
    public bool InitOverviewProject(string filename)
    {
      ThreadSync.Enter(this);
      try
      {
        if (_disposed)
          throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        if (_overviewProject != null)
          _overviewProject.Close();

        try
        {
          _overviewProject = new Project(this, filename, true);
          _openProjects.Add(_overviewProject);
          return true;
        }
        catch
        {
          _overviewProject = null;
          return false;
        }
      }
      finally
      {
        ThreadSync.Exit(this);
      }
    }

    /// <summary>
    /// Adds one reference project unless a project with the same full path is already loaded, in
    /// which case it returns quietly. The comparison is an exact string match on Project.Name
    /// against the normalized path.
    /// </summary>
    public void AddReferenceProject(string filename)
    {
      ThreadSync.Enter(this);
      try
      {
        if (_disposed)
          throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        filename = Path.GetFullPath(filename);
        foreach (Project p in _referenceProjects)
          if (p.Name.Equals(filename))
            return;

        // A missing file throws FileNotFoundException, which InitReferenceProjects catches per
        // file.
        if (!File.Exists(filename))
          throw new FileNotFoundException();

        // The language argument is the first two characters of the UI culture name, so "de-DE"
        // passes "de".
        Project emp = new Project(this, filename, true, false, System.Globalization.CultureInfo.CurrentUICulture.Name.Substring(0, 2));
        _openProjects.Add(emp);
        _referenceProjects.Add(emp);
      }
      finally
      {
        ThreadSync.Exit(this);
      }
    }

    #region CreateGlobalMixinList
    /// <summary>
    /// Maps each "LayoutKey" metadata value of the reference projects' layouts to the layout name.
    /// Layouts without the key are skipped. On duplicate keys the first project and layout in list
    /// order win.
    /// </summary>
    public IDictionary<string, string> CreateGlobalMixinList()
    {
      ThreadSync.Enter(this);
      try
      {

        if (_disposed)
          throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        Dictionary<string, string> list = new Dictionary<string, string>();
        foreach (Project prj in _referenceProjects)
        {
          foreach (Layout lay in prj.Layouts)
          {
            if (!lay.Metadata.ContainsKey("LayoutKey"))
              continue;

            string key = lay.Metadata["LayoutKey"];
            if (list.ContainsKey(key))
              continue;
            list[key] = lay.Name;
          }
        }
        return list;
      }
      finally
      {
        ThreadSync.Exit(this);
      }
    }
    #endregion

    /// <summary>
    /// Returns the searchable layers of those reference projects that have at least one layout
    /// whose "LayoutKey" is in visibleMixins. A layer counts when its metadata contains
    /// "LayerSearchable", and it relies on such layers also carrying "LayerKey".
    /// </summary>
    internal Layer[] SearchableBackgroundLayers(string[] visibleMixins)
    {
      var list = new List<Layer>();
      var excluded = new Dictionary<string, bool>();
      foreach (Project prj in _referenceProjects)
      {
        bool isVisible = false;
        foreach (Layout lay in prj.Layouts)
        {
          if (!lay.Metadata.ContainsKey("LayoutKey"))
            continue;

          string key = lay.Metadata["LayoutKey"];
          if (Array.IndexOf(visibleMixins, key) >= 0)
          {
            isVisible = true;
            break;
          }
        }

        if (!isVisible)
          continue;

        foreach (Layer lay in prj.Layers)
        {
          if (!lay.Metadata.ContainsKey("LayerSearchable"))
            continue;
          string key = lay.Metadata["LayerKey"];
          // Layers sharing a LayerKey are taken once, from the first visible project that has one,
          // so an identical layer in several background projects is searched only once.
          if (excluded.ContainsKey(key))
            continue;
          list.Add(lay);
          excluded[key] = true;

        }
      }
      return list.ToArray();
    }

    #region Globale Geocoder/IPGeocoder/Zielsuchindex/Routingindex
    /// <summary>
    /// Only geocoders reporting Supported are included, gathered from all reference projects in
    /// list order.
    /// </summary>
    public IGeocoder[] BackgroundGeocoders
    {
      get {
        var g = new List<IGeocoder>();
        foreach (var p in _referenceProjects)
        {
          foreach (IGeocoder i in p.Geocoders)
          {
            if (i.Supported)
              g.Add(i);
          }
        }
        return g.ToArray();
      }
    }

    public IIPGeocoder[] BackgroundIPGeocoders
    {
      get {
        // Without the IPGeocoder feature an empty array is returned; with it, every IP geocoder of
        // the reference projects is included, with no Supported check.
        if (FeatureManager.SupportsFeature("IPGeocoder"))
        {
          var g = new List<IIPGeocoder>();
          foreach (var p in _referenceProjects)
          {
            foreach (IIPGeocoder i in p.IPGeocoders)
              g.Add(i);
          }
          return g.ToArray();
        }
        else
          return new IIPGeocoder[] { };
      }
    }

    /// <summary>
    /// Like BackgroundGeocoders, only indices reporting Supported are included.
    /// </summary>
    public IGoToIndex[] BackgroundGoToIndices
    {
      get {
        var g = new List<IGoToIndex>();
        foreach (var p in _referenceProjects)
        {
          foreach (IGoToIndex i in p.GoToIndices)
          {
            if (i.Supported)
              g.Add(i);
          }
        }
        return g.ToArray();
      }
    }

    public IRoutingIndex[] BackgroundRoutingIndices
    {
      get {
        var g = new List<IRoutingIndex>();
        foreach (var p in _referenceProjects)
        {
          foreach (IRoutingIndex i in p.RoutingIndices)
            g.Add(i);
        }
        return g.ToArray();
      }
    }

    public IRouteCouplingIndex[] BackgroundRouteCouplingIndices
    {
      get {
        var g = new List<IRouteCouplingIndex>();
        foreach (var p in _referenceProjects)
        {
          foreach (RouteCouplingIndex i in p.RouteCouplingIndices)
            g.Add(i);
        }
        return g.ToArray();
      }
    }

    /// <summary>
    /// Unlike the Background properties, this and ActiveRelations scan every project in
    /// _openProjects, which also holds the overview project.
    /// </summary>
    public RouteCouplingIndex[] ActiveRouteCouplingIndices
    {
      get {
        var g = new List<RouteCouplingIndex>();
        foreach (var p in _openProjects)
        {
          foreach (RouteCouplingIndex i in p.RouteCouplingIndices)
          {
            g.Add(i);
          }
        }
        return g.ToArray();
      }
    }
    #endregion

    public IRelation[] ActiveRelations
    {
      get
      {
        List<IRelation> g = new List<IRelation>();
        foreach (Project p in _openProjects)
        {
          foreach (IRelation r in p.Relations)
          {
            g.Add(r);
          }
        }
        return g.ToArray();
      }
    }

    /// <summary>
    /// A key starting with "{" is treated as a global key: a braced GUID of a project, one
    /// separator character and the member key.
    /// </summary>
    public static bool IsGlobalKey(string key)
    {
      return key.StartsWith("{");
    }

    public IProjectMember GetMemberByGlobalKey(string key)
    {
      // A braced GUID string is 38 characters, so characters 0 to 37 are the GUID, character 38 is
      // skipped, and the member key starts at 39. For example "{...GUID...}:Layer1" gives member
      // key "Layer1".
      string prjGuid = key.Substring(0, 38);
      string memberKey = key.Substring(39);
      Guid g = new Guid(prjGuid);
      // Only projects with a GUID can match; returns null when no open project has that GUID.
      foreach (Project p in _openProjects)
      {
        if (p.HasGuid)
        {
          if (p.Guid.Equals(g))
          {
            return p[memberKey];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Collects relations of all open projects that touch layer at either end; interface comparison
    /// with == is by reference.
    /// </summary>
    public IRelation[] GetLayerRelations(ILayer layer)
    {
      var l = new List<IRelation>();
      foreach (Project p in _openProjects)
      {
          foreach (IRelation i in p.Relations)
              if (i.FromLayer == layer || i.ToLayer == layer)
                  l.Add(i);
      }
      return l.ToArray();
    }

    /// <summary>
    /// Breadth-first search from fromLayer that returns every relation chain ending at toLayer,
    /// shortest chains first. A chain never extends to a layer already touched by one of its
    /// relations, so each path is simple and the search ends even when relations form cycles. If
    /// fromLayer equals toLayer, the result is a single empty chain.
    /// </summary>
    public IRelation[][] GetRelationPaths(ILayer fromLayer, ILayer toLayer)
    {
      Queue<KeyValuePair<ILayer, IRelation[]>> to_analyze = new Queue<KeyValuePair<ILayer, IRelation[]>>();
      List<IRelation[]> res = new List<IRelation[]>();

      to_analyze.Enqueue(new KeyValuePair<ILayer,IRelation[]>(fromLayer, new IRelation[] { }));
      while (to_analyze.Count > 0)
      {
        KeyValuePair<ILayer, IRelation[]> i = to_analyze.Dequeue();
        if (i.Key == toLayer)
        {
          res.Add(i.Value);
        }
        else
        {
          // The neighbour is the layer at the other end of the relation, whichever direction it
          // points.
          foreach (IRelation r in GetLayerRelations(i.Key))
          {
              ILayer l = null;
              if (i.Key == r.FromLayer)
                l = r.ToLayer;
              else
                l = r.FromLayer;
              // Example: with relations A-B and B-C, searching from A to C, the item (B, [A-B])
              // rejects A-B because it touches A and accepts B-C, queuing (C, [A-B, B-C]), which
              // is then added to the result.
              bool found = true;
              foreach (IRelation r2 in i.Value)
              {
                  if (r2.FromLayer == l || r2.ToLayer == l)
                  {
                      found = false;
                      break;
                  }
              }
              if (found)
              {
                  // Each queued item gets a fresh array, so branches from the same layer do not
                  // share and overwrite a path.
                  IRelation[] rels = new IRelation[i.Value.Length + 1];
                  Array.Copy(i.Value, rels, i.Value.Length);
                  rels[i.Value.Length] = r;
                  to_analyze.Enqueue(new KeyValuePair<ILayer, IRelation[]>(l, rels));
              }
          }
        }
      }
      return res.ToArray();
    }


    #region ggf. neue parameter
    /// <summary>
    /// Gathers the names of non-string columns from the layers of route coupling indices in open
    /// projects whose routing index is one of routingIndices. Each name appears once, and the list
    /// is sorted with NaturalStringComparer.
    /// </summary>
    public string[] GetActiveDataColumnNames(IRoutingIndex[] routingIndices)
    {
      var names = new List<string>();
      foreach (Project p in _openProjects)
      {
        foreach (RouteCouplingIndex r in p.RouteCouplingIndices)
        {
          if (Array.IndexOf<IRoutingIndex>(routingIndices, r.RoutingIndex) >= 0)
          {
            foreach (ILayer l in r.Layers)
            {
              Layer layer = (Layer)l;
              foreach (Column c in layer.Columns)
              {
                if (c.Type != SymeLor.GeoMarketing.Shared.ColumnType.String &&
                  !names.Contains(c.Name))
                  names.Add(c.Name);
              }
            }
          }
        }
      }
      names.Sort(new NaturalStringComparer());
      return names.ToArray();
    }

    /// <summary>
    /// Matches the country code without regard to case, so "DE" finds a plugin reporting "de". When
    /// nothing matches, a new GenericCountryPlugin is returned on each call, never null.
    /// </summary>
    public Geocoder.ICountryPlugin GetCountryPlugin(string countryCode)
    {
      countryCode = countryCode.ToLowerInvariant();
      foreach (var p in _geocoderPlugins)
      {
        if (p.CountryCode.ToLowerInvariant().Equals(countryCode))
          return p;
      }
      return new SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin();
    }

    /// <summary>
    /// Returns the codes in plugin load order and keeps the case the plugins report.
    /// </summary>
    public string[] GetGeocoderCountryCodes()
    {
      var res = new List<string>();
      foreach (var p in _geocoderPlugins)
      {
        res.Add(p.CountryCode);
      }
      return res.ToArray();
    }
    #endregion


    /// <summary>
    /// Handlers are added and removed without a lock: the new delegate is built from the value just
    /// read and stored only if ph still holds that value, otherwise the loop retries with the newer
    /// value. Concurrent subscribers therefore do not lose each other's changes.
    /// </summary>
    public event CosmeticDrawCallback CosmeticDraw
    {
      add
      {
        CosmeticDrawCallback current = ph;
        CosmeticDrawCallback previous;
        do
        {
          previous = current;
          var combined = (CosmeticDrawCallback)Delegate.Combine(previous, value);
          current = System.Threading.Interlocked.CompareExchange(ref ph, combined, previous);
        }
        while ((object)current != (object)previous);
      }
      remove
      {
        CosmeticDrawCallback current = ph;
        CosmeticDrawCallback previous;
        do
        {
          previous = current;
          var reduced = (CosmeticDrawCallback)Delegate.Remove(previous, value);
          current = System.Threading.Interlocked.CompareExchange(ref ph, reduced, previous);
        }
        while ((object)current != (object)previous);
      }
    }

    /// <summary>
    /// The draw manager receives the map's geometry only when a handler exists. Note that ph is
    /// read once into a local, which is used for both the check and the call.
    /// </summary>
    internal void FireCosmeticDraw(Map map, BoundingBox geoBox, LowLevelBackend.DrawManager dm, LowLevelBackend.DrawManagerBuffer dmBuffer, int safeGeoDistance)
    {
      CosmeticDrawCallback handler = ph;
      if (handler != null)
      {
        // The draw manager takes the map's effective rectangle, transformation, projection and
        // central point before the handler runs, so handlers draw in the map's coordinate frame.
        dm.EffectiveMapRectangle = map.EffectiveRectangle;
        dm.Transformation = map.Transformation;
        dm.Projection = map.Projection;
        dm.ReferencePoint = map.CentralPoint;

        handler(map, geoBox, dm, dmBuffer, safeGeoDistance);
      }
    }


    /// <summary>
    /// Records a polygon index and the box of the area its generalization changed, so later passes
    /// can revisit neighbouring polygons.
    /// </summary>
    private class GeneralizationChange
    {
        public int ObjectIndex { get; }
        public BoundingBox BoundingBox { get; }

        public GeneralizationChange(int objIdx, BoundingBox box)
        {
            ObjectIndex = objIdx;
            BoundingBox = box;
        }
    }

    /// <summary>
    /// Simplifies every polygon in place: replacing the part arrays inside each polygon array makes
    /// the caller's list show the result. Progress counts three steps per polygon, one each for
    /// registration, extra anchors and the final filter, so 10 polygons give 30 steps; the repeated
    /// anchor passes report no steps.
    /// </summary>
    public void GeneralizeAll(List<System.Drawing.Point[][]> polygons, double maxError, double maxVertexDistance,
    Progress outerProgress)
    {
        Progress progress = null;
        EventProgressParam pep = null;
        const int additionalStepsPerObject = 2;
        if (outerProgress != null)
        {
            // When an outer progress exists, this runs as its child and is not marked last, so the
            // outer task continues afterwards.
            progress = outerProgress.CreateChild("Progress_GeneralizePolygons", 0,
                polygons.Count * (1 + additionalStepsPerObject));
            progress.IsLast = false;
            pep = CreateProgress(progress);
            pep.FireStart();
        }
        else
        {
            progress = new Progress("Progress_GeneralizePolygons", 0,
                polygons.Count * (1 + additionalStepsPerObject));
            pep = CreateProgress(progress);
            pep.FireStart();
        }
        try
        {
            using (SegmentationHelper helper = new SegmentationHelper(true))
            {
                foreach (System.Drawing.Point[][] poly in polygons)
                {
                    if (progress != null)
                        pep.FireStep(progress.Value + 1);
                   // Every polygon is registered before any extra anchors are added, so the helper
                   // knows all shapes before ResetAdd ends the adding phase.
                   helper.AddObjectForSegmentation(SymeLor.GeoMarketing.Shared.LayerType.Polygon, poly);
                }
                helper.ResetAdd();
                GC.Collect();
                foreach (System.Drawing.Point[][] poly in polygons)
                {
                    if (progress != null)
                        pep.FireStep(progress.Value + 1);
                    helper.AddAdditionalAnchorPoints(poly, null, 0);
                }

                var anchorQueue = new Queue<GeneralizationChange>();

                // The first pass sees an empty queue, so it generalizes every polygon. Later
                // passes revisit only polygons near areas changed in the previous pass, and the
                // loop stops after a pass that queues nothing and drains the queue.
                do
                {
                    FindGeneralizationAnchors_PolygonLayer(polygons, maxError, maxVertexDistance, helper,
                        anchorQueue, anchorQueue.Count != 0);
                }
                while (anchorQueue.Count > 0);

                for (int pi = 0; pi < polygons.Count; pi++)
                {
                    if (progress != null)
                        pep.FireStep(progress.Value + 1);
                    var poly = polygons[pi];
                    // Keeps only the points the helper marks as anchors; a part whose points are
                    // all dropped becomes an empty array.
                    for (int part = 0; part < poly.Length; part++)
                    {
                        var l = new List<System.Drawing.Point>();
                        foreach (var pt in poly[part])
                            if (helper.ContainsAnchor(pt))
                                l.Add(pt);
                        poly[part] = l.ToArray();
                    }
                }
            }
        }
        catch
        {
            if (progress != null)
                progress.IsLast = true;
            throw;
        }
        finally
        {
            if (progress != null)
                pep.FireReset();
        }
    }

    /// <summary>
    /// One pass of anchor finding over all polygons. Each polygon that changed queues its index and
    /// changed box. addedVertices is shared by all polygons within the pass and recreated on each
    /// call.
    /// </summary>
    private void FindGeneralizationAnchors_PolygonLayer(List<System.Drawing.Point[][]> polygons, double maxError, double maxVertexDistance,
        SegmentationHelper segHelper,
        Queue<GeneralizationChange> changeQueue, bool filterByQueue)
    {
        var addedVertices = new Dictionary<long, bool>();
        for (int i = 0; i < polygons.Count; i++)
        {
            System.Drawing.Point[][] poly = polygons[i];
            if (filterByQueue)
            {
                // Once the queue is empty, nothing is left to revisit, so the rest of the pass is
                // skipped.
                if (changeQueue.Count == 0)
                    return;
                // The polygon's total box is the merge of its part boxes; it is a candidate if any
                // queued change box overlaps it.
                BoundingBox linebox = BoundingBox.CreateEmptyBoundingBox();
                foreach (System.Drawing.Point[] part in poly)
                {
                    BoundingBox partBox = new BoundingBox(part);
                    linebox.Merge(partBox);
                }

                bool candidate = false;

                foreach (var e in changeQueue)
                {
                    BoundingBox b = e.BoundingBox;
                    if (b.Overlaps(linebox))
                    {
                        candidate = true;
                        break;
                    }
                }

                // Queue entries from the previous pass are in ascending object order, so the head
                // is dropped when the loop reaches the object that queued it, whether or not that
                // object is processed again.
                if (!candidate)
                {
                    var c = changeQueue.Peek();//nur dazu da, nicht mehr benoetigtes Change aus Queue zu entfernen.
                    if (c.ObjectIndex == i)
                        changeQueue.Dequeue();
                    continue;
                }
            }
            bool somethingChanged = false;
            BoundingBox changedBox = BoundingBox.CreateEmptyBoundingBox();
            segHelper.GeneralizeObject(SymeLor.GeoMarketing.Shared.LayerType.Polygon,
                maxError, maxVertexDistance, poly, out somethingChanged, out changedBox, 0,
                addedVertices);
            if (filterByQueue)
            {
                var c = changeQueue.Peek();//nur dazu da, nicht mehr benoetigtes Change aus Queue zu entfernen.
                if (c.ObjectIndex == i)
                    changeQueue.Dequeue();
            }
            // New changes are appended behind the older entries, so they survive into the next
            // pass as the entries that decide what is revisited there.
            if (somethingChanged)
            {
                GeneralizationChange change = new GeneralizationChange(i, changedBox);
                changeQueue.Enqueue(change);
            }
        }
    }
  }
}
