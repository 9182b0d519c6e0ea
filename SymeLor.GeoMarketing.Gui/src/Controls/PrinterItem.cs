/*
 * Shows one installed printer as a combo-box entry, with its caption, status line and icon taken
 * from a WMI Win32_Printer query. The constructor makes PrinterSettings for the name, then runs
 * the query either inline or on a BackgroundWorker, as an app config flag decides. The query fills
 * the network, default, share, server, status and error fields. Text, SubText and Image read those
 * fields each time they are asked, so until an asynchronous query finishes they reflect the
 * initial values: idle, no error, local, not default.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Management;

namespace SymeLor.GeoMarketing.Gui.Controls {
	class PrinterItem  : ExtendedImageComboBoxItem {

		/// <summary>
		/// Starting values, shown until a query succeeds; a query that fails partway leaves the
		/// rest unchanged.
		/// </summary>
		PrinterError _DetectedErrorState = PrinterError.NoError;
		PrinterStatus _Status = PrinterStatus.Idle;
		/// <summary>
		/// Created on the first asynchronous update and reused for later ones.
		/// </summary>
		BackgroundWorker _InitWorker;
		string _Name;
		PrinterSettings _Settings;
		bool _IsNetwork;
		bool _IsDefault;
		string _ShareName;
		string _ServerName;

		public PrinterSettings PrinterSettings {
			get { return _Settings; }
			set { _Settings = value; }
		}

		public bool IsDefault { get { return _IsDefault; } }

		public string PrinterName { get { return _Name; } }

		public PrinterItem(string name) {
			_Name = name;
			UpdatePrinterSettings(SymeLor.GeoMarketing.Shared.AppConfig.PrinterReadAsynchronous);
		}

		private void InitializeSettings() {
			try {
				// Backslashes are doubled before quotes are escaped, so the backslash added before
				// a quote is not doubled; for example \\srv\P'1 becomes \\\\srv\\P\'1 inside the
				// WQL literal.
				string queryString =
					string.Format("SELECT * from Win32_Printer WHERE Name = '{0}'", _Name.Replace("\\","\\\\").Replace("'", "\\'") );
				using (ManagementObjectSearcher query = new ManagementObjectSearcher(queryString))
				using (ManagementObjectCollection coll = query.Get())
				foreach (ManagementObject printer in coll) {
				// Each returned object is disposed, and the break means only the first match is
				// read.
				using (printer) {
					PropertyData propVal = printer.Properties["Network"];
					if (null != propVal.Value)
						_IsNetwork = (bool)propVal.Value;
					propVal = printer.Properties["PrinterStatus"];
					if (null != propVal.Value)
						_Status = (PrinterStatus)(UInt16)propVal.Value;
					propVal = printer.Properties["ShareName"];
					if (null != propVal.Value)
						_ShareName = (string)propVal.Value;
					propVal = printer.Properties["ServerName"];
					if (null != propVal.Value)
						_ServerName = (string)propVal.Value;
					propVal = printer.Properties["DetectedErrorState"];
					if (null != propVal.Value)
						_DetectedErrorState = (PrinterError)(UInt16)propVal.Value;
					propVal = printer.Properties["Default"];
					if (null != propVal.Value)
						_IsDefault = (bool)propVal.Value;
					break;
				}
				}
			}
			catch { }
		}

		public void UpdatePrinterSettings(bool async) {
			try {
				// Settings are made only when none exist, so a value assigned through
				// PrinterSettings is kept on later updates.
				if (_Settings == null) {
					_Settings = new PrinterSettings();
					_Settings.PrinterName = _Name;
				}
				if (async) {
					if (_InitWorker == null) {
						_InitWorker = new BackgroundWorker();
						_InitWorker.DoWork += new DoWorkEventHandler(Handle_InitWorker_DoWork);
					}
					// A request made while a query is still running is dropped, not queued.
					if (!_InitWorker.IsBusy)
						_InitWorker.RunWorkerAsync();
				}
				else
					InitializeSettings();
			}
			catch { }
		}

		/// <summary>
		/// Runs on a worker thread; no completion handler is attached, so nothing signals when the
		/// fields change.
		/// </summary>
		void Handle_InitWorker_DoWork(object sender, DoWorkEventArgs e) {
			InitializeSettings();
		}

		public override string Text { 
			get {
                // The share caption is used only when both share and server names were found;
                // otherwise the raw printer name is shown.
                if (_IsNetwork && _ShareName != null && _ServerName != null)
                    return GuiManager.StringTable.Get("PrinterShareName", _ShareName, _ServerName);
				return _Name; 
			} 
			// Ignored, because the caption is always derived from the printer fields.
			set { }
		}

		public override string SubText { 
			get { return GetDescription(); } 
			set { }
		}

		private string GetDescription() {
			string result = "";
			// Either NoError or the value 0 means no error, so the status is described instead; a
			// status or error value that no case below matches yields an empty string.
			if (_DetectedErrorState == PrinterError.NoError || _DetectedErrorState == 0) {
				switch (_Status) {
				case PrinterStatus.Idle:
					result += GuiManager.StringTable.Get("PrinterStateIdle");
					break;
				case PrinterStatus.Offline:
					result += GuiManager.StringTable.Get("PrinterStateOffline");
					break;
				case PrinterStatus.Other:
					result += GuiManager.StringTable.Get("PrinterStateOther");
					break;
				case PrinterStatus.Printing:
					result += GuiManager.StringTable.Get("PrinterStatePrinting");
					break;
				case PrinterStatus.Stopped:
					result += GuiManager.StringTable.Get("PrinterStateStopped");
					break;
				case PrinterStatus.Unknown:
					result += GuiManager.StringTable.Get("PrinterStateUnknown");
					break;
				case PrinterStatus.WarmingUp:
					result += GuiManager.StringTable.Get("PrinterStateWarmingUp");
					break;
				}
			}
			else {
				switch (_DetectedErrorState) {
				case PrinterError.DoorOpen:
					result += GuiManager.StringTable.Get("PrinterErrorDoorOpen");
					break;
				case PrinterError.Jammed:
					result += GuiManager.StringTable.Get("PrinterErrorJammed");
					break;
				case PrinterError.LowPaper:
					result += GuiManager.StringTable.Get("PrinterErrorLowPaper");
					break;
				case PrinterError.LowToner:
					result += GuiManager.StringTable.Get("PrinterErrorLowToner");
					break;
				case PrinterError.NoPaper:
					result += GuiManager.StringTable.Get("PrinterErrorNoPaper");
					break;
				case PrinterError.NoToner:
					result += GuiManager.StringTable.Get("PrinterErrorNoToner");
					break;
				case PrinterError.Offline:
					result += GuiManager.StringTable.Get("PrinterErrorOffline");
					break;
				case PrinterError.Other:
					result += GuiManager.StringTable.Get("PrinterErrorOther");
					break;
				case PrinterError.OutputBinFull:
					result += GuiManager.StringTable.Get("PrinterErrorOuputBinFull");
					break;
				case PrinterError.ServiceRequest:
					result += GuiManager.StringTable.Get("PrinterErrorServiceRequest");
					break;
				case PrinterError.Unknown:
					result += GuiManager.StringTable.Get("PrinterErrorUnknown");
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Picks one of four icons from the network and default flags; the setter is ignored.
		/// </summary>
		public override System.Drawing.Image Image {
			get {
				if (_IsNetwork) {
					if (_IsDefault)
						return IconResources.printer_network_default_24;
					else
						return IconResources.printer_network_24;
				}
				else {
					if (_IsDefault)
						return IconResources.printer_default_24;
					else
						return IconResources.printer_24;
				}
			}
			set {}
		}
	}
}
