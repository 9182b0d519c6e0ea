#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using DistanceMatrixSettings = SymeLor.GeoMarketing.Api.DistanceMatrixSettings;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Gui.Wizard {
  /// <summary>
  /// Wizard zur Erstellung einer Entfernungstabelle aus einem Punktlayer heraus
  /// </summary>
  internal class DistanceTableWizard : BaseWizard {
    #region private variables

    /// <summary>
    /// This holds the ignore state from before attachToProgress, and detachFromProgress restores
    /// it.
    /// </summary>
    bool _OldIgnoreProgressEvents;

    ProgressControl _ProgressControl = null;

    Layer _Result = null;
    bool _CloseResult;
    bool _DeleteResult;
    List<string> _ResultFiles = new List<string>();
    int _CalcCount = 0;

    private System.ComponentModel.IContainer components;
    #endregion private variables

    /// <summary>
    /// Konstruktor
    /// </summary>
    public DistanceTableWizard() {
      InitializeComponent();

      CancelClicked += Wizard_CancelClicked;

      _HelpTopic = "entfernungstabelle.htm";
    }
    /// <summary>
    /// Fängt den Abbruch des Wizards ab, damit bereits bearbeitete Änderungen verworfen werden können
    /// </summary>
    private void Wizard_CancelClicked(object sender, EventArgs e) {
      try {
        // Cancelling undoes the pending transaction and any layer opened or created by Execute.
        Rollback();
      } catch (Exception ex) {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Methode, um Wizard-Steps hinzuzufügen
    /// </summary>
    private void DistanceTableWizard_LoadSteps(object sender, EventArgs e) {
      StartLayer start = new StartLayer();
      start.NextStep = "Destination";

      ChooseDestination destination = new ChooseDestination();
      destination.PreviousStep = "Start";
      destination.NextStep = "Routing";

      RoutingParameters routing = new RoutingParameters();
      routing.PreviousStep = "Destination";
      routing.NextStep = "Format";

      TableOutputFormat format = new TableOutputFormat();
      format.PreviousStep = "Routing";
      format.NextStep = "TableFinished";

      DistanceTableFinished table = new DistanceTableFinished();
      table.PreviousStep = "Format";

      // The last step is marked as finished; the step names used here must match the keys added to
      // Steps below.
      table.IsFinished = true;

      Steps.Add("Start", start);
      Steps.Add("Destination", destination);
      Steps.Add("Routing", routing);
      Steps.Add("Format", format);
      Steps.Add("TableFinished", table);

      FirstStepName = "Start";
    }

    /// <summary>
    /// Berechnet die Entfernungstabelle anhand der im Wizard eingetragenen Werte zu den ausgewählten Zielpunkten
    /// </summary>
    /// <returns>True bei erfolgreicher Berechnung</returns>
    public bool Execute(ProgressControl pg) {
      // Per-run state is reset so that repeated Execute calls do not carry over files or counts.
      _ResultFiles.Clear();
      _CalcCount = 0;
      _ProgressControl = pg;

      Layer result = null;
      string timeUnitName = GuiManager.StringTable.Get("DistanceTableTimeColumnName");
      string distanceUnitName = GuiManager.StringTable.Get("DistanceTableDistanceColumnName", GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
      string fromName = GuiManager.StringTable.Get("DistanceTableFromColumnName");
      string toName = GuiManager.StringTable.Get("DistanceTableToColumnName");
      Column timeColumn = null;
      Column distanceColumn = null;
      Column fromColumn = null;
      Column toColumn = null;
      bool resourceOpened = false;
      bool resourceCreated = false;
      try {
        // Wenn die ResultTabelle in einem Hintergrund Thread erzeugt wird, dann Fortschritt speichern, im Hintergrund weiterarbeiten
        // (nicht vom Fortschritt des UI-Threads überschreiben lassen), und Fortschritt nach erzeugen der Tabelle zurücksetzen
        attachToProgress();

        // Wenn die Entfernungstabelle inline in ein neues Layer geschrieben werden soll, dann
        // das Layer anlegen und die drei Felder fuer die Ergebnisse.
        if (((TableOutputFormat)Steps["Format"]).SaveInLineLayer) {
          if (((TableOutputFormat)Steps["Format"]).ResultLayer != null) {
            result = ((TableOutputFormat)Steps["Format"]).ResultLayer;
            resourceCreated = false;
          } else {
            // GetUniqueResourceName keeps the new layer from clashing with an existing resource
            // name. The new layer takes its projection from the start layer.
            result = GuiComponentAccessor.Instance.RegioApplication.Project.NewLayer(GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(((TableOutputFormat)Steps["Format"]).ResultLayerName, ProjectResourceType.Layer), LayerType.Line, null);
            result.DefaultProjection = ((StartLayer)Steps["Start"]).SelectedStartLayer.DefaultProjection;
            resourceCreated = true;
          }
          // Layer oeffnen, falls noetig
          if (!result.IsLocalOpen) {
            result.Project.LoadResource(result);
            resourceOpened = true;
          }
          result.StartTransaction("TA_Calculate_DistanceTable");
          //#9646 Initiale LayerDomaine definieren, da sonst die Kommitierung nach dem Export fehlschlaegt
          if (!result.Metadata.ContainsKey("LayerDomain") || result.Metadata["LayerDomain"].Equals("")) {
            result.Metadata["LayerDomain"] = LayerDomain.Base.ToString();
            result.Metadata["LayerSubtype"] = DomainSubtype_User.None.ToString();
          }

          // Exactly one of the three routing modes is expected. They are checked in the order
          // airline, time, route, so airline wins if several are set.
          bool useAirlineDist = ((RoutingParameters)Steps["Routing"]).UseAirlineDistance;
          bool useRoute = ((RoutingParameters)Steps["Routing"]).UseShortestDistance;
          bool useTime = ((RoutingParameters)Steps["Routing"]).UseShortestDriveTime;

          // timeColumn ist die Zeitspalte. Wenn vorhanden, das Feld wiederverwenden.
          // (1) Wenn eine Luftlinientabelle gewünscht ist: Fahrzeit wollen wir nicht haben
          // (2) Wenn eine Zeittabelle gewünscht ist:       Fahrzeit hinzufügen (insert Column)
          //                                                Entfernung auch hinzufügen
          // (3) Wenn eine Entfernungstabelle gewünscht ist:Zeit hinzufügen, die Entfernung 
          //                                                wird dann wie die Zeit behandelt.

          if (useAirlineDist) {
            distanceColumn = GetColumnByName(result, distanceUnitName);
            if (distanceColumn == null || distanceColumn.Type != LayerColumnType.Double) {
              distanceColumn = result.InsertColumn(distanceUnitName, LayerColumnType.Double, -1, 0);
            }
          } else if (useTime) {
            timeColumn = GetColumnByName(result, timeUnitName);
            if (timeColumn == null || timeColumn.Type != LayerColumnType.Double) {
              timeColumn = result.InsertColumn(timeUnitName, LayerColumnType.Double, -1, 0);
            }
            distanceColumn = GetColumnByName(result, distanceUnitName);
            if (distanceColumn == null || distanceColumn.Type != LayerColumnType.Double) {
              distanceColumn = result.InsertColumn(distanceUnitName, LayerColumnType.Double, -1, 0);
            }
          } else if (useRoute) {
            // For a shortest-distance table the distance column fills the "time" slot and the time
            // column fills the "distance" slot. Further down, timeColumn always becomes the
            // optimized column, so here the distance is the optimized value and drive time is the
            // dependent one.
            timeColumn = GetColumnByName(result, distanceUnitName);
            if (timeColumn == null || timeColumn.Type != LayerColumnType.Double) {
              timeColumn = result.InsertColumn(distanceUnitName, LayerColumnType.Double, -1, 0);
            }
            distanceColumn = GetColumnByName(result, timeUnitName);
            if (distanceColumn == null || distanceColumn.Type != LayerColumnType.Double) {
              distanceColumn = result.InsertColumn(timeUnitName, LayerColumnType.Double, -1, 0);
            }
          }

          // wenn die spalte fuer die Startkennung nicht schon im Layer vorhanden sind,
          // werden diese angelegt
          fromColumn = GetColumnByName(result, fromName);
          // An existing column is reused only if it is a string of length 5; otherwise a new
          // column with the same name is inserted.
          if (fromColumn == null || fromColumn.Type != LayerColumnType.String || fromColumn.Length != 5) {
            fromColumn = result.InsertColumn(fromName, LayerColumnType.String, -1, 5);
          }

          // wenn die spalte fuer die Zielkennung nicht schon im Layer vorhanden sind,
          // werden diese angelegt
          toColumn = GetColumnByName(result, toName);
          if (toColumn == null || toColumn.Type != LayerColumnType.String || toColumn.Length != 5) {
            toColumn = result.InsertColumn(toName, LayerColumnType.String, -1, 5);
          }
        }


        IRoutingIndex[] queryProvider = new IRoutingIndex[((RoutingParameters)Steps["Routing"]).RoutingProviders.Length];

        for (int i = 0; i < queryProvider.Length; i++) {
          queryProvider[i] = ((RoutingParameters)Steps["Routing"]).RoutingProviders[i].InternalRouter;
        }


        // Tabellen-Einstellungen (für PDF, Excel...) vorbelegen, alle zuweisungen, die nicht im Wizard eingegeben werden können, werden hier standardmäßig gesetzt
        DistanceMatrixSettings settings = DistanceMatrixSettings.CreateDefault();
        settings.ExportLengthUnitStrings[0] = GuiManager.StringTable.Get("DistanceTableLengthUnitString0") + " {0}";
        settings.ExportLengthUnitStrings[1] = GuiManager.StringTable.Get("DistanceTableLengthUnitString1");
        settings.ExportLengthUnitStrings[2] = GuiManager.StringTable.Get("DistanceTableLengthUnitString2");
        settings.ExportLengthUnitStrings[3] = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
        settings.CreationText = GuiManager.StringTable.Get("DistanceTableCreatedBy");
        settings.PageNumberingString = GuiManager.StringTable.Get("DistanceTablePageOfPages", "{0}", "{1}");

        settings.OnlySelected = ((StartLayer)Steps["Start"]).OnlySelected;


        // result is only non-null for inline output, so column keys are only assigned then;
        // otherwise the settings carry no result layer.
        if (result != null) {
          // request für das ganze settings-objekt wird ausgelassen, da diese hier nicht alle verfügbar sind
          settings.ResultLayerKey = result.Key;
          settings.LocationNameColumnKey = fromColumn.Key;
          settings.CustomerNameColumnKey = toColumn.Key;
          if (timeColumn != null) {
            settings.OptimizedDistanceColumnKey = timeColumn.Key;
            settings.DependentDistanceColumnKey = distanceColumn.Key;
          } else {
            settings.OptimizedDistanceColumnKey = distanceColumn.Key;
            // This string form of int.MinValue stands for "no column". The airline case has no
            // dependent value.
            settings.DependentDistanceColumnKey = "-2147483648";
          }
        }
        settings.ExcelPath = ((TableOutputFormat)Steps["Format"]).ExcelPath;
        settings.ExportExcel = ((TableOutputFormat)Steps["Format"]).SaveInExcel;
        if (settings.ExportExcel) {
          // Paths are collected before exporting, and an export that fails with a file error
          // removes its own entries again.
          _ResultFiles.Add(settings.ExcelPath);
        }

        settings.PdfPath = ((TableOutputFormat)Steps["Format"]).PdfPath;
        settings.ExportPdf = ((TableOutputFormat)Steps["Format"]).SaveInPdf;
        if (settings.ExportPdf) {
          _ResultFiles.Add(settings.PdfPath);
        }

        settings.CSVPath = ((TableOutputFormat)Steps["Format"]).CSVPath;
        settings.ExportCSVMatrix = ((TableOutputFormat)Steps["Format"]).SaveInCSVMatrix;
        settings.ExportCSVList = ((TableOutputFormat)Steps["Format"]).SaveInCSVList;
        if (settings.ExportCSVMatrix || settings.ExportCSVList) {
          _ResultFiles.Add(settings.CSVPath);
        }

        // Fastest routes are used for both drive time and airline mode; only the shortest-distance
        // mode turns this off.
        settings.FastestRoutes = ((RoutingParameters)Steps["Routing"]).UseShortestDistance ? false : true;
        // The same int.MinValue string stands for "no matching column" when matched calculation is
        // off. The match columns are only read when CalculateMatched is true.
        settings.MatchingColumnKeyLocation = ((ChooseDestination)Steps["Destination"]).CalculateMatched ? ((ChooseDestination)Steps["Destination"]).SourceMatchColumn.Key : "-2147483648";
        settings.MatchingColumnKeyCustomer = ((ChooseDestination)Steps["Destination"]).CalculateMatched ? ((ChooseDestination)Steps["Destination"]).TargetMatchColumn.Key : "-2147483648";
        settings.OnlyNearestTarget = ((ChooseDestination)Steps["Destination"]).CalculateNearest;
        if (((RoutingParameters)Steps["Routing"]).UseAirlineDistance || ((RoutingParameters)Steps["Routing"]).UseShortestDistance) {
          settings.OptimizedTableName = GuiManager.StringTable.Get("DistanceTableDriveDistanceTableName");
          settings.DependentTableName = GuiManager.StringTable.Get("DistanceTableDriveTimeTableName");
        } else {
          settings.OptimizedTableName = GuiManager.StringTable.Get("DistanceTableDriveTimeTableName");
          settings.DependentTableName = GuiManager.StringTable.Get("DistanceTableDriveDistanceTableName");
        }

        settings.UseTriangulation = ((TableOutputFormat)Steps["Format"]).HideCrossingLines;
        settings.PdfReportName = GuiManager.StringTable.Get("DistanceTableReportTitle");

        float distance = (float)((RoutingParameters)Steps["Routing"]).MaxDistance;
        // The limit comes in display units for both distance modes, and the router measures in
        // kilometres, so it is converted from DistanceDisplayUnits to Kilometer. For example, 5
        // miles become about 8.05.
        if (((RoutingParameters)Steps["Routing"]).UseAirlineDistance || ((RoutingParameters)Steps["Routing"]).UseShortestDistance) {
          settings.RoutingLimit = (float)ApiTools.ConvertDistanceUnits(distance, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Kilometer);
        } else {
          // In drive-time mode the limit is a time, so it is passed on unchanged with no unit
          // conversion.
          settings.RoutingLimit = distance;
        }
        settings.RoutingProviders = ((RoutingParameters)Steps["Routing"]).RoutingProviders;
        settings.SpeedProfile = ((RoutingParameters)Steps["Routing"]).SpeedProfile;
        settings.CustomerLayerKey = ((ChooseDestination)Steps["Destination"]).TargetLayer == null ? "" : ((ChooseDestination)Steps["Destination"]).TargetLayer.Key;
        settings.UseAirLineDistance = ((RoutingParameters)Steps["Routing"]).UseAirlineDistance;

        settings.ExportLengthUnit = GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits;
        settings.DrawRoutedLines = ((TableOutputFormat)Steps["Format"]).DrawRoutedLines;
        settings.PdfColumnNumberPerTable = 10;
        settings.IsNewLayer = resourceCreated;

        // die Berechnung erfolgt in der Layerklasse (Übergabe des settings-objekts)
        DistanceMatrixData distances = new DistanceMatrixData();
        ((StartLayer)Steps["Start"]).SelectedStartLayer.CalculateRoutingDistances(settings, out distances);

        // Ausgaben erzeugen (CSV, PDF, Excel)
        if (settings.ExportCSVList || settings.ExportCSVMatrix) {
          detachFromProgress();
          // Detaching resets _ProgressStarted, so re-attaching lets this export's first
          // ProgressStart initialise the control afresh instead of adding to the finished
          // calculation's progress.
          attachToProgress();  // Hiermit wird verhindert, daß der Fortschritt dieses CSV-Exports in die aktuell laufende Progressbar gemeleded wird...
          PdfReportManager csv = new PdfReportManager();
          try {
            csv.CreateDistanceCSV(GuiComponentAccessor.Instance.RegioApplication, settings, distances);
          }
          catch (IOException) {
            //Error, file opened. entferne CSV-pfad aus _resultFiles.
            GuiMessages.ShowError(GuiManager.StringTable.Get("Error_FileOpened", settings.CSVPath));
            for (int i = 0; i < _ResultFiles.Count; i++) {
              if (_ResultFiles[i].ToLower().EndsWith(".csv") || _ResultFiles[i].ToLower().EndsWith(".txt")) {
                _ResultFiles.RemoveAt(i);
              }
            }
          }
        }
        if (settings.ExportPdf) {
          detachFromProgress();
          attachToProgress();  // Hiermit wird verhindert, daß der Fortschritt dieses CSV-Exports in die aktuell laufende Progressbar gemeleded wird...
          PdfReportManager pdf = new PdfReportManager();
          try {
            pdf.CreateDistanceMatrixReport(settings, distances);
          }
          catch (IOException) {
            //Error, file opened. entferne pdf-pfad aus _resultFiles.
            GuiMessages.ShowError(GuiManager.StringTable.Get("Error_FileOpened", settings.PdfPath));
            for (int i = 0; i < _ResultFiles.Count; i++) {
              if (_ResultFiles[i].ToLower().EndsWith(".pdf")) {
                _ResultFiles.RemoveAt(i);
              }
            }
          }
        }
        if (settings.ExportExcel) {
          detachFromProgress();
          attachToProgress();  // Hiermit wird verhindert, daß der Fortschritt dieses CSV-Exports in die aktuell laufende Progressbar gemeleded wird...
          if (settings.ExcelPath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".xls")) {
            // Excel .xls sheets hold at most 256 columns, and one extra column is counted for the
            // row labels. So 255 names (256 columns) stay in .xls, while 256 names (257 columns)
            // switch the file to .xlsx. Transpose decides whether names or file positions become
            // columns.
            if ((distances.Transpose && distances.FilePositions.Length + 1 > 256) || (!distances.Transpose && distances.Names.Length + 1 > 256)) {
              // Appending "x" turns a ".xls" path into ".xlsx"; this is only reached after the
              // ".xls" check above.
              settings.ExcelPath = settings.ExcelPath + "x";
              _ResultFiles[0] = settings.ExcelPath;
            }
          }
          PdfReportManager excel = new PdfReportManager();
          try {
            excel.CreateDistanceMatrixExcel(settings, distances);
          }
          catch (IOException) {
            //Error, file opened. entferne Excel-pfad aus _resultFiles.
            GuiMessages.ShowError(GuiManager.StringTable.Get("Error_FileOpened", settings.ExcelPath));
            for (int i = 0; i < _ResultFiles.Count; i++) {
              if (_ResultFiles[i].ToLower().EndsWith(".xml") || _ResultFiles[i].ToLower().EndsWith(".xls") || _ResultFiles[i].ToLower().EndsWith(".xlsx")) {
                _ResultFiles.RemoveAt(i);
              }
            }
          }
        }
        if (settings.ExportExcel || settings.ExportPdf || settings.ExportCSVList || settings.ExportCSVMatrix) {
          // The temporary file is only removed when some export ran. A failed delete is ignored
          // because it cannot be recovered here.
          if (File.Exists(distances.TempPath)) {
            try {
              File.Delete(distances.TempPath);
            } catch {
              //nichts machen, man kann den Fehlschlag nicht beheben
            }
          }
        }


        // These values are kept for Commit or Rollback, which run later on the main thread. The
        // open transaction stays pending until then.
        _CalcCount = distances.DistancesCount;
        // Die Wizard.Commit-Methode wird im Hauptthread aufgerufen -> dort Layer verwenden
        _Result = result;
        // Commit and Rollback only close the layer if this run opened it, and Rollback only
        // deletes it if this run created it. A layer the user already had open or existing is left
        // as it was.
        _CloseResult = resourceOpened;
        _DeleteResult = resourceCreated;
        return true;
      }
      catch (Exception ex) {
        // Allgemeiner Fehler, im Wizard koennen wir nichts mehr machen.
        // Hinweis ausgeben.
        try {
          // Undoes the transaction and any open or create done by this run. Any error while
          // cleaning up is swallowed, so the original exception is the one reported.
          result.RollbackTransaction();
          if (resourceOpened) {
            result.Project.CloseResource(result);
          }
          if (resourceCreated) {
            result.Project.DeleteResource(result);
          }
          result = null;
        }
        catch {
          // ignorieren
        }
        GuiTools.HandleUnexpectedException(this, ex);
      }
      finally {
        // Always restores the previous ignore state and unhooks the handlers, including on the
        // success path where the exports already re-attached.
        detachFromProgress();
      }
      return false;
    }

    /// <summary>
    /// Gibt die gesuchte Spalte im Layer zurueck, falls vorhanden.
    /// </summary>
    /// <param name="layer">Layer, um die Spalte zu suchen</param>
    /// <param name="columnName">Name der Spalte</param>
    /// <returns>Spalte (falls vorhanden), sonst null</returns>
    private Column GetColumnByName(Layer layer, string columnName) {
      // Null darf nicht sein
      if (layer == null) {
        return null;
      }

      // Es kann schon eine Spalte dieses Namens angelegt sein. Die ist hier zu suchen.
      Column column = null;
      // Loads the layer just to read its columns and closes it again afterwards. The load and
      // close must stay paired.
      layer.Project.LoadResource(layer);

      for (int i = 0; i < layer.Columns.Count; i++) {
        // The name comparison is exact and case-sensitive, and the first match wins.
        if (layer.Columns[i].Name == columnName) {
          column = layer.Columns[i];
          break;
        }
      }

      layer.Project.CloseResource(layer);
      return column;
    }

    #region Result Handling

    /// <summary>
    /// Übernimmt das Ergebnislayer: Transaktion bestätigen und Layer in die aktive Karte einfügen.
    /// </summary>
    public void Commit() {
      if (_Result != null) {
        // Commit the transaction first; a layer this run opened is then saved and closed.
        _Result.CommitTransaction();
        if (_CloseResult) {
          _Result.Save();
          _Result.Project.CloseResource(_Result);
        }
        // The layer is added only when a map is active and does not already contain it, so no
        // duplicate entry is created.
        if (GuiComponentAccessor.Instance.ActivatedMap != null) {
          if (!GuiComponentAccessor.Instance.ActivatedMap.ContainsLayer(_Result.Key)) {
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(_Result);
          }
        }
      }
    }

    /// <summary>
    /// Behandelt den "Abbrechen-Button" des Wizards: Transaktion zurückrollen.
    /// </summary>
    public void Rollback() {
      if (_Result != null) {
        _Result.RollbackTransaction();
        if (_CloseResult) {
          _Result.Project.CloseResource(_Result);
        }
        if (_DeleteResult) {
          _Result.Project.DeleteResource(_Result);
        }
        // Clearing _Result makes a second Rollback do nothing and makes DistanceLayerCreated
        // return false.
        _Result = null;
      }
    }
    #endregion
    #region work in progress

    // globales Fortschrittswerk (das das ProgressDialog auch nimmt) über steuern
    // fortschritt wird aber nur gezeigt, wenn _progressControl nicht null ist, und _progressStarted true ist
    bool _ProgressStarted = false;

    #region GetResultFiles
    /// <summary>
    /// gibt die erzeugten Dateien zurück
    /// </summary>
    /// <returns>Pfade der erzeugten Dateien</returns>
    public string[] GetResultFiles() {
      return _ResultFiles.ToArray();
    }
    #endregion

    #endregion work in progress

    #region DistanceLayerCreated

    /// <summary>
    /// gibt an, ob ein Entfernungslayer erzeugt wurde
    /// </summary>
    /// <returns>wahr wenn Entfernungslayer erzeugt wurde</returns>
    public bool DistanceLayerCreated() {

      return _Result != null;
    }
    #endregion


    #region Progress-Handling

    /// <summary>
    /// Verbindet mit den Progress-Ereignissen
    /// </summary>
    void attachToProgress() {
      _OldIgnoreProgressEvents = GuiManager.Instance.IgnoreProgressEvents(true);
      GuiComponentAccessor.Instance.RegioApplication.ProgressStart += Application_ProgressStart;
      GuiComponentAccessor.Instance.RegioApplication.ProgressReset += Application_ProgressReset;
    }

    /// <summary>
    /// Progress-Anzeige starten
    /// </summary>
    /// <param name="p"></param>
    void Application_ProgressStart(Progress p) {
      // With a progress control, only the first ProgressStart initialises it, and later starts are
      // ignored until a root reset. Without a control, every start opens the progress dialog.
      if (_ProgressControl != null) {
        if (!_ProgressStarted) {
          _ProgressControl.Init(p);
          _ProgressStarted = true;
        }
      } else {
        GuiManager.Instance.ShowProgressDialog(this, p);
      }
    }


    /// <summary>
    /// Progress-Anzeige zurücksetzen
    /// </summary>
    /// <param name="p"></param>
    void Application_ProgressReset(Progress p) {
      // Only a reset of the root progress re-enables initialisation; nested resets keep the
      // current display.
      if (_ProgressControl != null && _ProgressStarted && p.IsRoot) {
        _ProgressStarted = false;
      }
    }

    /// <summary>
    /// Trennt Progress-Ereignisse
    /// </summary>
    void detachFromProgress() {
      // The flag is cleared so the next attach starts with a fresh Init.
      _ProgressStarted = false;
      GuiManager.Instance.IgnoreProgressEvents(_OldIgnoreProgressEvents);
      GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= Application_ProgressStart;
      GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= Application_ProgressReset;
    }
    #endregion

    internal int GetCalcCount() {
      return _CalcCount;
    }

    /// <summary>
    /// Verwendete Ressourcen freigeben
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistanceTableWizard));
      this.SuspendLayout();
      // 
      // panelStep
      // 
      this.panelStep.BackColor = System.Drawing.SystemColors.Control;
      resources.ApplyResources(this.panelStep, "panelStep");
      // 
      // DistanceTableWizard
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Logo = IconResources.graph_triangle_64;
      this.Name = "DistanceTableWizard";
      this.ShowInTaskbar = false;
      this.SideBarImage = WizardResources.wizard;
      this.SideBarLogo = IconResources.graph_triangle_64;
      this.LoadSteps += new System.EventHandler(this.DistanceTableWizard_LoadSteps);
      this.ResumeLayout(false);
    }
  }
}
