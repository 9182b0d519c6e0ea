using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Static handler. Outside ShowDialog mode, each session writes a summary file named by a new
	/// Guid under UserDirectory\ErrLog. The file is deleted at exit unless ShowDialogAndLog handled
	/// an exception.
	/// </summary>
	internal class ExceptionManager
	{
		#region Felder
		private static FileStream _fsErrorLogSummary = null;
		private static StreamWriter _swErrorLogSummary = null;
		private static bool _deleteLogFileOnExit = true;
		#endregion


		#region Methoden
		/// <summary>
		/// Is called when RegioMaps starts.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				// A repeated call keeps the writer that is already open.
				if (_swErrorLogSummary != null)
					return;
				// In ShowDialog mode no file is opened, and writeToErrorLogSummary then writes
				// nothing.
				if (GuiManager.RegioApplication.Settings.ExceptionBehaviour == ExceptionBehaviour.ShowDialog)
					return;

				string errorLogDrive = SymeLor.GeoMarketing.Api.RegioApplication.UserDirectory + "\\ErrLog\\";
				Directory.CreateDirectory(errorLogDrive);

				// A fresh Guid per session keeps FileMode.Create from overwriting another
				// session's file.
				string errorLogFileName = errorLogDrive + Guid.NewGuid().ToString() + ".sta";
				
				_fsErrorLogSummary = new FileStream(errorLogFileName, FileMode.Create, FileAccess.Write);
				_swErrorLogSummary = new StreamWriter(_fsErrorLogSummary);
			}
			catch
			{
				// If opening fails, Finish closes and deletes whatever was created, and logging
				// stays off.
				Finish();
			}
		}


		/// <summary>
		/// Is called when RegioMaps ends.
		/// </summary>
		public static void Finish()
		{
			try
			{
				if (_fsErrorLogSummary == null)
					return;

				// The name is captured here because the stream field is nulled before the delete
				// below.
				string errorLogFileName = _fsErrorLogSummary.Name;

				if (_swErrorLogSummary != null)
				{
					// The loaded assembly list is written only into files that are kept.
					if (!_deleteLogFileOnExit)
						writeLoadedDllsToErrorLogSummary();

					// The writer is closed before the stream so that its buffered text is flushed
					// into the file.
					_swErrorLogSummary.Close();
					_swErrorLogSummary.Dispose();
					_swErrorLogSummary = null;
				}
				if (_fsErrorLogSummary != null)
				{
					_fsErrorLogSummary.Close();
					_fsErrorLogSummary.Dispose();
					_fsErrorLogSummary = null;
				}

				if (_deleteLogFileOnExit)
					File.Delete(errorLogFileName);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Evaluates Exception for RegioApplication and displays a dialog if user wants that.    
		/// </summary>
		public static void HandleException(object sender, Exception ex, string description, MethodLogger methodLogger)
		{
			// TransactionCancelledException will not be shown, it is an intern
			// exception to cancel a transaction:
			if (ex is TransactionCancelledException)
				return;

			// Any failure while reporting is swallowed, so handling an error never throws back to
			// the caller.
			try
			{
				bool isOutOfMemoryException = (ex is OutOfMemoryException);

				switch (GuiManager.RegioApplication.Settings.ExceptionBehaviour)
				{
					case ExceptionBehaviour.ShowDialog:
						// ShowDialog mode shows the dialog text only and logs nothing.
						showErrorDialog(appendLoadedDllsText(createErrorText(sender, ex, description, methodLogger)).ToString(), isOutOfMemoryException);
						break;
					// The log receives the error text and the project structure; the assembly list
					// is added at Finish.
					case ExceptionBehaviour.ShowDialogAndLog:
						// like ShowDialog, but also write to error log file
						StringBuilder sbErrorText = createErrorText(sender, ex, description, methodLogger);
						//   finally write to error log file
						writeToErrorLogSummary(sbErrorText.ToString());
						// add project structure description to normal error text
						writeToErrorLogSummary(createProjectStructureText().ToString());
						// create dialog text string and show dialog
						showErrorDialog(appendLoadedDllsText(sbErrorText).ToString(), isOutOfMemoryException);
						// do not delete log file:
						_deleteLogFileOnExit = false;
						break;
					case ExceptionBehaviour.SuppressBehaviour:
						break;
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Funktion bekommt von der Fehlerdialog die Mailmeldung, und versendet sie an
		/// den Support.
		/// true erfolgreich
		/// false gescheitert.
		/// </summary>
		public static bool SendMail(string text, bool sendAutomatically, bool addProjectStructureText)
		{
			if (addProjectStructureText) 
				text += createProjectStructureText().ToString();

			// Unlike the other public methods, this one lets Mapi exceptions propagate to the
			// caller.
			Mapi myMapi = new Mapi();
			myMapi.Logon(GuiManager.Instance.MainForm.Handle);
			
			myMapi.Reset();

			myMapi.AddRecip("developers@vendor.example", null, false);
			bool retVal = myMapi.Send(GuiStrings.ErrorProtocol, text, sendAutomatically);

			myMapi.Logoff();

			return retVal;
		}
		
		/// <summary>
		/// Saves error report to file 
		/// </summary>
		public static void SaveErrorReport(string errorText, string fileName)
		{
			FileStream fs = null;
			StreamWriter sw = null;

			try
			{
				// FileMode.Create replaces an existing file. Failures below propagate to the
				// caller.
				fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				sw = new StreamWriter(fs);

				// Copying line by line turns every line ending into the StreamWriter's NewLine.
				StringReader sr = new StringReader(errorText);
				string line = sr.ReadLine();
				while (line != null)
				{
					sw.WriteLine(line);
					line = sr.ReadLine();
				}
				
				// write ProjectStructureText:
				StringBuilder psBuilder = createProjectStructureText();
				sr = new StringReader(psBuilder.ToString());
				line = sr.ReadLine();
				while (line != null)
				{
					sw.WriteLine(line);
					line = sr.ReadLine();
				}
				sw.Flush();
			}
			catch
			{
				throw;
			}
			finally
			{
				try
				{
					if (sw != null)
					{
						sw.Close();
						sw.Dispose();
					}
					if (fs != null)
					{
						fs.Close();
						fs.Dispose();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Delegat um Fehler Dialog Report zu speichern 
		/// </summary>
		public delegate void SaveErrorReportDelegate(string errorText, string fileName);
		/// <summary>
		/// Delegat die Mail zu senden
		/// </summary>
		public delegate bool SendMailDelegate(string text, bool sendAutomatically, bool addProjectStructureText);

		private static void showErrorDialog(string errorText, bool isOutOfMemoryException)
		{
			// The dialog receives save and send as delegates instead of calling this class
			// directly.
			frmUnexpectedException fue = 
					new frmUnexpectedException(
					new SaveErrorReportDelegate(SaveErrorReport),
					new SendMailDelegate(SendMail), 
					errorText,
					isOutOfMemoryException);
			// ShowDialog does not dispose the form, hence the explicit Dispose.
			fue.ShowDialog(GuiManager.Instance.MainForm);
			fue.Dispose();
		}

		/// <summary>
		/// Write to err.sta file
		/// </summary>
		private static void writeToErrorLogSummary(string errorText)
		{
			try
			{
				if (_swErrorLogSummary == null)
					return;

				StringReader sr = new StringReader(errorText);
				string line = sr.ReadLine();
				while (line != null)
				{
					_swErrorLogSummary.WriteLine(line);
					line = sr.ReadLine();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// creates and returns standard error text
		/// </summary>
		private static StringBuilder createErrorText(object sender, Exception exception, string description, MethodLogger methodLogger)
		{
			StringBuilder sbErrorText = new StringBuilder();

			sbErrorText.AppendLine();

			sbErrorText.AppendLine(DateTime.Now.ToLongDateString());
			sbErrorText.AppendLine(Skin.Instance.LongApplicationName);

			sbErrorText.AppendLine();

			// sender must not be null; otherwise this throws, and HandleException swallows the
			// exception.
			sbErrorText.AppendLine(sender.ToString());

			sbErrorText.AppendLine();

			if (!string.IsNullOrEmpty(description))
			{
				sbErrorText.AppendLine(description);
				sbErrorText.AppendLine();
			}

			//
			// exception
			//
			sbErrorText.AppendLine(exception.Message);

			sbErrorText.AppendLine();

			sbErrorText.AppendLine(exception.StackTrace);

			// inner exception:
			Exception innerException;
			// Inner exceptions are appended from the outermost to the innermost.
			for (innerException = exception.InnerException;
				 innerException != null;
				 innerException = innerException.InnerException)
			{
				sbErrorText.AppendLine();

				sbErrorText.AppendLine(innerException.Message);

				sbErrorText.AppendLine();

				sbErrorText.AppendLine(innerException.StackTrace);
			}

			//	
			// methodlog
			//
			if (methodLogger != null)
			{
				sbErrorText.AppendLine();
				sbErrorText.AppendLine(GuiStrings.MethodLogResultHeader);
				sbErrorText.AppendLine(methodLogger.LogResult);
				sbErrorText.AppendLine();
			}
            
			sbErrorText.AppendLine();
               
			return sbErrorText;
		}

		/// <summary>
		/// creates and returns project structure text
		/// </summary>
		private static StringBuilder createProjectStructureText()
		{
			StringBuilder sbErrorText = new StringBuilder();
			// With no project, the builder is returned empty, so callers append nothing.
			if(GuiManager.RegioApplication.Project!=null)
			{			
				//
				// project structure
				// 
				string structureData = GuiManager.RegioApplication.Project.GetStructureData();

				sbErrorText.AppendLine();

				sbErrorText.AppendLine("*******************************************************************");
				sbErrorText.AppendLine(GuiStrings.ProjectStructureDescription);
				sbErrorText.AppendLine("--- PROJECT STRUCTURE ---");
				sbErrorText.AppendLine(structureData);
				sbErrorText.AppendLine("--- END STRUCTURE ---");
				sbErrorText.AppendLine("*******************************************************************");
			}
			return sbErrorText;
		}


		/// <summary>
		/// Append loaded dlls to error log
		/// </summary>
		private static void writeLoadedDllsToErrorLogSummary()
		{
			try
			{
				AppDomain ad = AppDomain.CurrentDomain;

				_swErrorLogSummary.WriteLine();
				_swErrorLogSummary.WriteLine("******* " + GuiStrings.LoadedDLLs + " ********************************");
				foreach (Assembly ass in ad.GetAssemblies())
				{
					_swErrorLogSummary.WriteLine(ass.FullName);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Append loaded dlls str to given stringbuilder
		/// </summary>
		private static StringBuilder appendLoadedDllsText(StringBuilder sbErrorText)
		{
			AppDomain ad = AppDomain.CurrentDomain;

			sbErrorText.AppendLine();
			sbErrorText.AppendLine("******* " + GuiStrings.LoadedDLLs + " ********************************");
			foreach (Assembly ass in ad.GetAssemblies())
			{
				sbErrorText.AppendLine(ass.FullName);
			}

			return sbErrorText;
		}
		#endregion
	}
}
