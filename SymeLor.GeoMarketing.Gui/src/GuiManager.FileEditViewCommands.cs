/*
 * Carries out the File, Edit, Map, View, Options and Data Table menu commands of the GUI manager.
 * Each command first finds what it acts on: the active layout, layer table, table designer, map,
 * info browser or focused clipboard handler, or a resource looked up by key. It then drives the
 * project API, a dialog or a setting, and returns early when no target exists. Copy and paste of
 * resources share one clipboard format: a resource type tag plus the exported bytes. Several
 * commands bracket their work, so load/close, GUI disable/enable and stream close run in finally
 * blocks.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using LayoutLengthUnit = SymeLor.GeoMarketing.Api.LayoutLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.Gui;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class GuiManager : IGuiManager, IGuiContext
	{
		#region Project Commands

		#region mcFile

		/// <summary>
		/// Exports the layout with the given key to a template file chosen in the export dialog,
		/// then remembers that file as the default template for the layout's orientation. The
		/// layout is loaded before its first page is read, and the finally block closes it on every
		/// path after that, including cancel and the early return. A key that is missing or not a
		/// layout does nothing.
		/// </summary>
		internal void mcFileExportDefaultLayoutTemplate(string ResourceKey)
		{
			ProjectResource Resource = _Application.Project.GetResource(ResourceKey);
			if (Resource != null && Resource is Layout)
			{
				Layout Layout = (Layout)Resource;
				Layout.Project.LoadResource(Layout);
				try
				{
					// The portrait template is the starting suggestion. A first page whose section
					// is wider than tall, for example 297 wide by 210 high, switches the
					// suggestion to the landscape template.
					string LayoutTemplate = RegioApplication.Settings.PortraitLayoutTemplate;
					SymeLor.GeoMarketing.Api.Page FirstPage = Layout.GetFirstPage();

					if (FirstPage.Section.Size.Height < FirstPage.Section.Size.Width)
					{
						LayoutTemplate = RegioApplication.Settings.LandscapeLayoutTemplate;
					}

					frmExportLayout ExportLayout = new frmExportLayout();
					ExportLayout.InitDefaultLayoutTemplate(Resource.Name, LayoutTemplate);
					if (ExportLayout.ShowDialog(_mainForm) == DialogResult.OK)
					{
						String FileName = ExportLayout.Filename;
						String Layoutname = ExportLayout.Layoutname;

						// When the access check fails the command stops before File.Create, so an
						// existing file at that path is not truncated.
						if (!GuiTools.CheckFileAccessRW(FileName))
						{
							return;
						}

						using (System.IO.FileStream Strm = System.IO.File.Create(FileName))
						{
							try
							{
								// The settings below are updated only if ExportLayout returns
								// without throwing, so a failed export leaves the remembered
								// templates unchanged.
								RegioApplication.Project.ExportLayout(Layout, Strm, true, true, Layoutname);

								// Uses the same orientation test as at the start, so the file
								// becomes the default for the orientation it was suggested for.
								if (FirstPage.Section.Size.Height < FirstPage.Section.Size.Width)
								{
									RegioApplication.Settings.LandscapeLayoutTemplate = FileName;
								}
								else
								{
									RegioApplication.Settings.PortraitLayoutTemplate = FileName;
								}
							}
							catch (Exception exc)
							{
								GuiTools.HandleUnexpectedException(this, exc);
								Strm.Close();
							}
						}
					}
				}
				finally
				{
					Layout.Project.CloseResource(Layout);
				}
			}
		}

		/// <summary>
		/// Serializes a layer, as a template in the default layer export format, or a layout into
		/// bytes. The bytes go into a clipboard object tagged with the resource type, which
		/// mcFilePasteResourceFromClipboard reads back. Other resource types and unknown keys do
		/// nothing.
		/// </summary>
		internal void mcFileCopyResourceToClipboard(string ResourceKey)
		{
			ProjectResource Resource = _Application.Project.GetResource(ResourceKey);
			if (Resource != null && Resource is Layer)
			{
				LayerExportFormat ExportFormat = _Application.GetDefaultLayerExportFormat();
				// Without a default export format no layer copy is made and no message is shown.
				if (ExportFormat == null)
					return;

				ProjectResourceClipboardObject ClipboardObject = new ProjectResourceClipboardObject(ProjectResourceType.Layer);
				MemoryStream MemoryStream = new MemoryStream();
				try
				{
					// The clipboard is replaced only when the export reports success; a false
					// return leaves the previous clipboard content in place.
					if (_Application.Project.ExportLayerAsTemplate((Layer)Resource, MemoryStream, ExportFormat, true, Resource.Name))
					{
						// ToArray copies only the written data, not the rest of the internal buffer.
						ClipboardObject.Data = MemoryStream.ToArray();
						Clipboard.SetDataObject(ClipboardObject);
					}
				}
				catch (Exception exc)
				{
					// Layer export errors go to a dedicated handler, while layout export errors
					// below go to the generic unexpected-exception handler.
					HandleException_ExportLayerAsTemplate(exc);
				}
				finally
				{
					MemoryStream.Close();
				}
			}
			else if (Resource != null && Resource is Layout)
			{
				ProjectResourceClipboardObject ClipboardObject = new ProjectResourceClipboardObject(ProjectResourceType.Layout);
				MemoryStream MemoryStream = new MemoryStream();
				try
				{
					// Passes false for both flags, where the file export in
					// mcFileExportDefaultLayoutTemplate passes true for both.
					if (_Application.Project.ExportLayout((Layout)Resource, MemoryStream, false, false, Resource.Name))
					{
						ClipboardObject.Data = MemoryStream.ToArray();
						Clipboard.SetDataObject(ClipboardObject);
					}
				}
				catch (Exception exc)
				{
					GuiTools.HandleUnexpectedException(this, exc);
				}
				finally
				{
					MemoryStream.Close();
				}
			}
		}

		/// <summary>
		/// Reverses the clipboard copy: it reads the stored bytes and imports them into the folder
		/// with the given key. The layer template check comes first. When neither kind is on the
		/// clipboard, nothing happens.
		/// </summary>
		internal void mcFilePasteResourceFromClipboard(string FolderKey)
		{
			if (IsLayerTemplateInClipboard())
			{
				ProjectResourceClipboardObject ClipboardObject =
					(ProjectResourceClipboardObject)Clipboard.GetDataObject().GetData(typeof(ProjectResourceClipboardObject));
				// Each paste path looks up the target folder under the folder root of its own
				// resource type.
				ProjectFolder ProjectFolder = _Application.Project.ProjectFolderRoot(ProjectResourceType.Layer).Search(FolderKey);

				// This MemoryStream constructor uses the clipboard byte array as its backing store
				// rather than copying it.
				MemoryStream MemoryStream = new MemoryStream(ClipboardObject.Data);
				try
				{
					_Application.Project.ImportTemplate(MemoryStream, ProjectFolder, null);
				}
				catch (Exception exc)
				{
					GuiTools.HandleUnexpectedException(this, exc);
				}
				finally
				{
					MemoryStream.Close();
				}
			}
			else if (IsLayoutInClipboard())
			{
				ProjectResourceClipboardObject ClipboardObject =
					(ProjectResourceClipboardObject)Clipboard.GetDataObject().GetData(typeof(ProjectResourceClipboardObject));
				ProjectFolder ProjectFolder = _Application.Project.ProjectFolderRoot(ProjectResourceType.Layout).Search(FolderKey);

				MemoryStream MemoryStream = new MemoryStream(ClipboardObject.Data);
				try
				{
					_Application.Project.ImportLayout(MemoryStream, ProjectFolder);
				}
				catch (Exception)
				{
					// A failed layout import shows only a fixed message; the exception details are
					// not shown, unlike the layer path above.
					GuiMessages.ShowError(GuiStrings.ErrMsg_ImportTemplateFailed);
				}
				finally
				{
					MemoryStream.Close();
				}
			}
		}

		/// <summary>
		/// Lets the user edit a copy of the project's slideshow list in a modal dialog. The dialog
		/// result is not checked, so the list as it stands when the dialog closes is always written
		/// back to the project.
		/// </summary>
		internal void mcFileSlideshow()
		{
			frmSlideshow SFrm = new frmSlideshow(this);

			SFrm.Slideshows = new ArrayList(_Application.Project.GetSlideshows());

			SFrm.ShowDialog(_mainForm);
			// ArrayList.ToArray with an element type builds a typed array and throws if any entry
			// is not a SlideshowDescription.
			_Application.Project.SetSlideshows((SlideshowDescription[])SFrm.Slideshows.ToArray(typeof(SlideshowDescription)));
		}

		internal void mcFileTransferLayerData()
		{
			// Check whether at least two Layers are actually existing
			int layerCount = 0;
			// Router layers are not counted, nor point layers, which the wizard offers neither as
			// source nor as target. Counting stops at two, since two are enough to allow a transfer.
			foreach (Layer layer in _Application.Project.Layers)
			{
				// For example, a project with a router layer, a point layer and one layer of
				// another type counts one, so the hint below is shown and the wizard does not
				// open.
				if (layer.Type != LayerType.Router && layer.Type != LayerType.Point)
				{
					++layerCount;

					// Less than two layers are already enough at this point...
					if (layerCount == 2)
						break;
				}
			}

			// Show an info message in case of not enough layers
			if (layerCount < 2)
			{
				GuiMessages.ShowHint(StringTable.Get("NotEnoughLayersForTransfer"));
				return;
			}

			SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard WizFrm =
				new SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard();

			// The wizard runs modally and its result is ignored. It is disposed as soon as it
			// closes.
			WizFrm.ShowDialog(_mainForm);

			WizFrm.Dispose();
		}

		/// <summary>
		/// Saves the project under a name chosen in a save dialog and returns OK on success or
		/// Cancel otherwise. Choosing the current file name is a plain Save. An unsaved new project
		/// is saved in place. A project loaded from a file is saved as a copy, then closed and
		/// reopened from the new file.
		/// </summary>
		internal DialogResult mcFileSaveAs()
		{
			SaveFileDialog dlg = new SaveFileDialog();

			dlg.Filter = StringTable.Get("DlgFilter_NewRegioProjects", RegioApplication.Name);
			dlg.Title = StringTable.Get("DlgCaption_SaveProjectAs");
			dlg.CheckFileExists = false;
			dlg.AddExtension = true;
			dlg.DefaultExt = StringTable.Get("DlgExtension_SymelorProject"); ;
			dlg.SupportMultiDottedExtensions = true;
			dlg.CheckPathExists = true;
			dlg.OverwritePrompt = true;
			dlg.ValidateNames = true;
			// Suggests a fresh project name under the configured project path, split into the
			// dialog's folder and file name.
			string copyFileName = GuiTools.CreateNameForNewProject(RegioApplication.Settings.ProjectPath);
			dlg.FileName = System.IO.Path.GetFileName(copyFileName);
			dlg.InitialDirectory = System.IO.Path.GetDirectoryName(copyFileName);

			if (dlg.ShowDialog(_mainForm) == DialogResult.OK)
			{
				try
				{
					// With this setting on, the chosen folder becomes the project path used for
					// the next suggestion.
					if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUProject)
					{
						GuiComponentAccessor.Instance.RegioApplication.Settings.ProjectPath = Path.GetDirectoryName(dlg.FileName);
					}

					string _tmpfilename = dlg.FileName;

					// Appends the project extension when it is missing, comparing in lower case.
					// For example, a file name ending in .txt gets the project extension appended
					// after it instead of having it replaced.
					if (Path.GetExtension(_tmpfilename).ToLower(CultureInfo.InvariantCulture) != "." + StringTable.Get("DlgExtension_SymelorProject"))
					{
						_tmpfilename = _tmpfilename + "." + StringTable.Get("DlgExtension_SymelorProject");
					}

					// The names are compared case-insensitively via ToUpper, so choosing the open
					// file's own name only saves it, with no copy and no reopen.
					if (_Application.Project.FileName != null && _tmpfilename.ToUpper().Equals(_Application.Project.FileName.ToUpper()))
					{
						_Application.Project.Save();

						return DialogResult.OK;
					}

					// workspace is lost after save as. save it - and restore it after save to the new name
					WorkspaceItem[] Workspace = this.Workspace;

					FileInfo FileInfo = new FileInfo(_tmpfilename);
					if (FileInfo.Exists)
					{
						// A write-protected target is refused before anything is saved. The
						// dialog's overwrite prompt has already confirmed replacing a writable
						// file.
						if ((FileInfo.Attributes & System.IO.FileAttributes.ReadOnly) != 0)
						{
							GuiMessages.ShowError(StringTable.Get("Msg_CannotOverwriteWriteProtectedFile", _tmpfilename));
							return DialogResult.Cancel;
						}

						FileInfo = null;
					}


					// opened project is not a project in a file but a created new project?
					if (_Application.Project.FileName == null)
					{
						// A project with no file yet is saved in place and stays open, so the
						// window title and the recent-file list are updated here instead of
						// through a reopen.
						_Application.Project.SaveAs(_tmpfilename);
						_mainForm.Text = Shared.Tools.ExtractFileName(_Application.Project.FileName);
						_Application.AddToRecentProjectFiles(_tmpfilename);
					}
					else
					{
						// opened Project is loaded from an existing file. The copy carries the windows open now,
						// which the reopen below restores when the settings restore the workspace, and the stored selections.
						SaveSessionToProject();
						_mainForm.InfoBrowser.SaveStoredSelectionsToProject();
						// A false return from SaveAs yields Cancel with the original project still
						// open. On success, the close and reopen make the application continue on
						// the new file.
						if (_Application.Project.SaveAs(_tmpfilename))
						{
							_Application.CloseProject();
							_Application.OpenProject(_tmpfilename);
							// When the settings restore the workspace on open, the reopen brings
							// it back. Otherwise the workspace captured before saving is
							// reassigned.
							if (!_Application.Settings.RestoreWorkspace)
							{
								//SaveAs with close and reopen of recent Project deletes the workspace
								//Restore it.
								this.Workspace = Workspace;
							}
						}
						else
							return DialogResult.Cancel;
					}
				}
				catch (ProjectFileException ex)
				{
					// A sharing violation is recognized by comparing the exception message with
					// this key text, and it produces a hint instead of an error.
					if (ex.Message == "Err_ProjectFileException_SharingViolation")
					{
						GuiMessages.ShowHint(StringTable.Get("SaveFileAs_FileIsOpen"));
						return DialogResult.Cancel;
					}
				}
				catch (Exception e)
				{
					// Any other failure shows the exception's own message and reports Cancel.
					GuiMessages.ShowError(e.Message);
					return DialogResult.Cancel;
				}

				return DialogResult.OK;
			}

			return DialogResult.Cancel;
		}

		/// <summary>
		/// Reorganizes the saved project file. The GUI is disabled for the whole operation and
		/// re-enabled in the finally block on every path. A project without a file name only gets a
		/// hint. Application exceptions are mapped by reason to a sharing message, an open-resource
		/// message or a general failure message.
		/// </summary>
		internal void mcFileReorg()
		{
			try
			{
				GUIEnabled = false; // prevent from crashed functions that try to use deleted objects
				if (_Application.Project.FileName != null)
				{
					_Application.Project.Reorganize();
				}
				else
				{
					GuiMessages.ShowHint(StringTable.Get("CantReorgUnsafedProject"));
				}
			}
			catch (RegioApplicationException ex)
			{
				if (ex.Reason == ExceptionReason.CantOpenSharing)
				{
					GuiMessages.ShowError(StringTable.Get("Msg_ReorgFailed_ProjectNotExclusiveOpen"));
				}
				else
					if (ex.Reason == ExceptionReason.ResourceOpen)
					{
						GuiMessages.ShowError(StringTable.Get("Msg_ReorgFailed_ResourceIsOpen"));
					}
					else
					{
						GuiMessages.ShowError(StringTable.Get("Msg_ReorgFailed"));
					}
			}
			catch
			{
				GuiMessages.ShowError(StringTable.Get("Msg_ReorgFailed"));
				return;
			}
			finally
			{
				GUIEnabled = true;
			}
		}

		internal void mcFileDuplicateLayout()
		{
			// Duplicates the active layout through DuplicateLayout by its key; without an active
			// layout nothing happens.
			Layout ActiveLayout = GetActiveLayout();
			if (ActiveLayout != null)
			{
				DuplicateLayout(ActiveLayout.Key);
			}
		}

		/// <summary>
		/// Shows the active layout, or else the active layer table, in the print preview as the
		/// program's printer prints it.
		/// </summary>
		private void mcFilePrintPreview()
		{
			// Without a valid printer the documents have no pages to preview: the program's printer check says so instead.
			if (!CheckPrinter())
				return;
			frmPrintPreview preview = new frmPrintPreview();
			Layout layout = GetActiveLayout();
			Layer layer = GetActiveLayerTable();
			// An active layout takes precedence over an active layer table when both exist.
			if (layout != null)
				preview.SetPrintDocument(layout.CreatePrintDocument(true));
			else if (layer != null)
			{
				LayerTablePrintDocument document = new LayerTablePrintDocument(layer, _Application.PrintDocument);
				document.Initialize(true);
				preview.SetPrintDocument(document);
			}
			else
				return;
			preview.ShowDialog(_mainForm);
			preview.Dispose();
		}

		/// <summary>
		/// Prints the layouts the user ticks, each turned as chosen, on the default printer, one
		/// print document serving all of them as the layout generator prints its layouts.
		/// </summary>
		private void mcFilePrintMultipleLayouts()
		{
			// The dialog offers every layout of the project. Its Keys and PrintAsPortrait arrays
			// are read with the same index, one entry per layout to print.
			frmPrintSelected dlg = new frmPrintSelected(_Application.Project.Layouts);
			if (dlg.ShowDialog(_mainForm) != DialogResult.OK)
				return;
			// Without a valid printer the print controller throws: the program's printer check says so instead.
			if (!CheckPrinter())
				return;
			System.Drawing.Printing.PrintDocument document = null;
			try
			{
				for (int i = 0; i < dlg.Keys.Length; i++)
				{
					Layout layout = (Layout)_Application.Project.GetResource(dlg.Keys[i]);
					// Each layout is loaded only while it prints, and the inner finally closes it
					// even when printing throws.
					_Application.Project.LoadResource(layout);
					try
					{
						// The first layout creates the shared print document. Every later layout
						// builds its own LayoutPrintDocument on top of that same document.
						if (document == null)
							document = layout.CreatePrintDocument(false);
						// Sets both page settings so the orientation applies to this layout. For
						// example, PrintAsPortrait[i] false gives Landscape true.
						document.DefaultPageSettings.Landscape = !dlg.PrintAsPortrait[i];
						document.PrinterSettings.DefaultPageSettings.Landscape = !dlg.PrintAsPortrait[i];
						LayoutPrintDocument lpd = layout.CreatePrintDocument(document, false);
						lpd.Print();
						lpd.Dispose();
					}
					finally
					{
						_Application.Project.CloseResource(layout);
					}
				}
			}
			catch
			{
				// Any failure ends the loop, so layouts already printed stay printed and the rest
				// are skipped, with one general error message.
				GuiMessages.ShowError(StringTable.Get("Msg_ErrPrintMultipleLayouts"));
			}
			finally
			{
				if (document != null)
					document.Dispose();
				dlg.Dispose();
			}
		}

		/// <summary>
		/// Requires an activated map. The wizard is disposed by the using block, and the export
		/// runs only after the user confirms with OK.
		/// </summary>
		private void mcFileWebApplication()
		{
			if (GuiComponentAccessor.Instance.ActivatedMap == null)
				return;
			using (Wizards.WebApplication.WebApplicationWizard wizard = new Wizards.WebApplication.WebApplicationWizard())
			{
				if (wizard.ShowDialog(_mainForm) != DialogResult.OK)
					return;
				try
				{
					wizard.Export();
				}
				catch (Exception e)
				{
					GuiTools.HandleUnexpectedException(this, e);
				}
			}
		}

		/// <summary>
		/// Renders the active page of the active layout to a PNG file in the temp folder at 150
		/// dpi, then sends that file as a mail attachment through Mapi. Without an active layout
		/// control or page, nothing happens.
		/// </summary>
		private void mcFileSendMapAsMail()
		{
			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl == null)
				return;

			Page Page = LayoutControl.ActivePage;
			if (Page == null)
				return;

			// Uses one fixed file name in the temp folder; FileMode.Create overwrites the file
			// from any earlier send.
			string TmpMapFileName = System.IO.Path.GetTempPath() + @"map.png";
			FileStream TmpFileStream = null;
			try
			{
				TmpFileStream = new FileStream(TmpMapFileName, FileMode.Create, FileAccess.Write);

				// Size in pixels is the section size at the 150 dpi passed to SaveToPng. For
				// example, a section 210 mm wide gives 1240 pixels.
				int PixelWidth = (int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(Page.Section.Width), 150);
				int PixelHeight = (int)UnitConverter.MmToPixel(UnitConverter.LayoutUnitsToMm(Page.Section.Height), 150);
				// The map-only map is cleared for the render and put back afterwards. Bitmap
				// creation failures are caught inside, so the restore also runs in that case.
				IMap tmpMapOnlyMap = Page.Section.Layout.InternalLayout.MapOnlyMap;

				if (tmpMapOnlyMap != null)
					Page.Section.Layout.InternalLayout.MapOnlyMap = null;

				try
				{
					Page.SaveToPng(TmpFileStream, PixelWidth, PixelHeight, 150.0F, 150.0F, true);
				}
				catch (BitmapCreationFailedException)
				{
					GuiMessages.ShowError(GuiStrings.ErrMsg_BitmapCreationFailed);
				}

				if (tmpMapOnlyMap != null)
					Page.Section.Layout.InternalLayout.MapOnlyMap = tmpMapOnlyMap;

				// The stream is closed before mailing so the attachment file is complete; the
				// finally block closes it again, which a FileStream allows.
				TmpFileStream.Close();
			}
			catch (Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
				// After an unexpected error the mail step below is skipped entirely.
				return;
			}
			finally
			{
				if (TmpFileStream != null)
				{
					try
					{
						TmpFileStream.Close();
					}
					finally
					{
						TmpFileStream = null;
					}
				}
			}
			// Logs on with the main window's handle, attaches the PNG and sends it with the layout
			// name and a mail text built from the long application name. A false result from Send
			// only shows a hint.
			Mapi Mapi = new Mapi();
			try
			{
				Mapi.Logon(GuiComponentAccessor.Instance.MdiParent.Handle);
				Mapi.Reset();
				Mapi.Attach(TmpMapFileName);
				bool result = Mapi.Send(LayoutControl.ApiLayout.Name,
					StringTable.Get("MailText", Skin.Instance.LongApplicationName), false);
				Mapi.Logoff();

				if (!result)
					GuiMessages.ShowHint(StringTable.Get("MapNotSent"));
			}
			catch (Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
			}
			finally
			{
				Mapi = null;
			}
		}

		internal void mcFileProjectProperties()
		{
		}

		#endregion

		#region Edit

		/// <summary>
		/// Undoes the last step of the undo resource. If the undo reverts layer members, the user
		/// is first offered to save the affected layer structures. Cancel aborts the undo, Yes
		/// saves the ticked documents, and No proceeds without saving. In full screen mode, an undo
		/// labelled as adding a map and layer is skipped.
		/// </summary>
		internal void mcEditUndo()
		{
			ProjectResource ProjectResource = GetUndoResource();
			if (ProjectResource != null)
			{
				if (FullScreenManager.IsFullScreenActive && (ProjectResource.UndoLabelTA() == "TA_Layout_AddMapAndLayer"))
				{
					// Abort an "addMapAndLayer" undo procedure when full screen mode is active
					// in order to avoid crashes due to changed page background.
					return;
				}

				string[] revertedMembers = ProjectResource.GetRevertedMembersOnUndo();
				if (revertedMembers != null && revertedMembers.Length > 0)
				{
					System.Collections.ArrayList layerStructures = new System.Collections.ArrayList();

					// Collect layer structures for the reverted members
					List<Layer[]> completeLayerStructures = _Application.Project.CreateLayerStructuresWithAlternatives();

					for (int i = 0; i < completeLayerStructures.Count; i++)
					{
						Layer[] layerStruct = completeLayerStructures[i];

						// A structure is offered when its first layer's key is among the reverted
						// members, and its other layers come along. For example, reverted members
						// {A} with structures [A, A2] and [B] offer only [A, A2].
						if (Array.IndexOf<string>(revertedMembers, layerStruct[0].Key) >= 0)
						{
							layerStructures.Add(layerStruct);
						}
					}

					// ask if these projectResources should be saved before this function is left.
					Layer[][] strct = new Layer[layerStructures.Count][];
					for (int i = 0; i < layerStructures.Count; ++i)
						strct[i] = (Layer[])layerStructures[i];

					using (frmSaveDocuments dlg = new frmSaveDocuments())
					{
						// Only layer structures are offered; the layout list is empty.
						dlg.Init(new Layout[0], strct);
						dlg.StartPosition = FormStartPosition.CenterParent;
						DialogResult res = dlg.ShowDialog(_mainForm);

						if (res == DialogResult.Cancel)
						{
							return;
						}
						else if (res == DialogResult.Yes)
						{
							// save the selected documents...
							for (int i = 0; i < dlg.DocumentsToSave.Length; ++i)
							{
								dlg.DocumentsToSave[i].Save();
							}
						}
					}
				}

				ProjectResource.Undo();

				// Refreshes the GUI state after the undo so commands and views match the reverted
				// project.
				CurrentStateChanged();
			}
		}

		/// <summary>
		/// Mirrors mcEditUndo for redo, with the same save prompt for reverted layer structures but
		/// without the full screen check.
		/// </summary>
		internal void mcEditRedo()
		{
			ProjectResource ProjectResource = GetRedoResource();
			if (ProjectResource != null)
			{
				string[] revertedMembers = ProjectResource.GetRevertedMembersOnRedo();
				if (revertedMembers != null && revertedMembers.Length > 0)
				{
					System.Collections.ArrayList layerStructures = new System.Collections.ArrayList();

					// Collect layer structures for the reverted members
					List<Layer[]> completeLayerStructures = _Application.Project.CreateLayerStructuresWithAlternatives();

					for (int i = 0; i < completeLayerStructures.Count; i++)
					{
						Layer[] layerStruct = completeLayerStructures[i];

						if (Array.IndexOf<string>(revertedMembers, layerStruct[0].Key) >= 0)
						{
							layerStructures.Add(layerStruct);
						}
					}

					// ask if these projectResources should be saved before this function is left.
					Layer[][] strct = new Layer[layerStructures.Count][];
					for (int i = 0; i < layerStructures.Count; ++i)
						strct[i] = (Layer[])layerStructures[i];

					using (frmSaveDocuments dlg = new frmSaveDocuments())
					{
						dlg.Init(new Layout[0], strct);
						dlg.StartPosition = FormStartPosition.CenterParent;
						DialogResult res = dlg.ShowDialog(_mainForm);

						if (res == DialogResult.Cancel)
						{
							return;
						}
						else if (res == DialogResult.Yes)
						{
							// save the selected documents...
							for (int i = 0; i < dlg.DocumentsToSave.Length; ++i)
							{
								dlg.DocumentsToSave[i].Save();
							}
						}
					}
				}

				ProjectResource.Redo();

				CurrentStateChanged();
			}
		}

		/// <summary>
		/// Routes Cut to the first target found, in a fixed order: focused clipboard handler, layer
		/// table, table designer, then layout control. Copy and paste below use the same order.
		/// </summary>
		internal void mcEditCut()
		{
			IClipboardHandler focusedClipboardHandler = GuiTools.GetFocusedClipboardHandler();
			if (focusedClipboardHandler != null)
			{
				focusedClipboardHandler.ClipboardCut();
				return;
			}

			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.ClipboardCut();
				return;
			}

			TableDesign TableDesigner = GetActiveTableDesigner();
			if (TableDesigner != null)
			{
				TableDesigner.ClipboardCut();
				return;
			}

			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.ClipboardCut();
				return;
			}
		}

		internal void mcEditCopy()
		{
			IClipboardHandler focusedClipboardHandler = GuiTools.GetFocusedClipboardHandler();
			if (focusedClipboardHandler != null)
			{
				focusedClipboardHandler.ClipboardCopy();
				return;
			}

			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.ClipboardCopy();
				return;
			}

			TableDesign TableDesigner = GetActiveTableDesigner();
			if (TableDesigner != null)
			{
				TableDesigner.ClipboardCopy();
				return;
			}

			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.ClipboardCopy();
				return;
			}
		}

		internal void mcEditPaste()
		{
			IClipboardHandler focusedClipboardHandler = GuiTools.GetFocusedClipboardHandler();
			if (focusedClipboardHandler != null)
			{
				focusedClipboardHandler.ClipboardPaste();
				return;
			}

			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.ClipboardPaste();
				return;
			}

			TableDesign TableDesigner = GetActiveTableDesigner();
			if (TableDesigner != null)
			{
				TableDesigner.ClipboardPaste();
				return;

			}

			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.ClipboardPaste();
				return;
			}
		}

		/// <summary>
		/// Stores the attributes of the currently selected layout objects and switches the click
		/// mode, so later clicks apply those attributes.
		/// </summary>
		private void mcEditPasteFormat()
		{
			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.SaveAttributesOfSelectedObjects();
				LayoutControl.ClickType = LayoutClickType.PasteFormat;
			}
		}

		/// <summary>
		/// Selects everything in the first target found: the active map's work layer, then the
		/// active layer table, then the layout elements.
		/// </summary>
		internal void mcEditSelectAll()
		{
			Map ActiveMap = GetActiveMap();
			if (ActiveMap != null && ActiveMap.WorkLayer != null)
			{
				ActiveMap.WorkLayer.Layer.SelectAll(true);
				return;
			}

			Layer Layer = GetActiveLayerTable();
			if (Layer != null)
			{
				Layer.SelectAll(true);
				return;
			}

			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.SelectAllElements(true);
			}
		}

		/// <summary>
		/// Inverts the selection only for a map work layer or a layer table; layouts are left
		/// unchanged.
		/// </summary>
		internal void mcEditSelectReverse()
		{
			Map ActiveMap = GetActiveMap();
			Layer Layer = GetActiveLayerTable();
			if (ActiveMap != null && ActiveMap.WorkLayer != null)
			{
				ActiveMap.WorkLayer.Layer.ToggleSelection();
				return;
			}

			if (Layer != null)
			{
				Layer.ToggleSelection();
				return;
			}
		}

		/// <summary>
		/// Sorts the active table with no column and the SelectedChangeType mode.
		/// </summary>
		internal void mcEditSelectedToTop()
		{
			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.Layer.SortTable(null, ColumnSortMode.SelectedChangeType);
			}
		}

		internal void mcEditSelectUpToFirst()
		{
			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.SelectUpToFirst();
			}
		}

		internal void mcEditSelectDownToLast()
		{
			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			if (LayerTableControl != null)
			{
				LayerTableControl.SelectDownToLast();
			}
		}

		/// <summary>
		/// Mirrors mcEditSelectAll with false, clearing the selection of the first target found.
		/// </summary>
		internal void mcEditSelectReset()
		{
			Map ActiveMap = GetActiveMap();
			if (ActiveMap != null && ActiveMap.WorkLayer != null)
			{
				ActiveMap.WorkLayer.Layer.SelectAll(false);
				return;
			}

			Layer Layer = GetActiveLayerTable();
			if (Layer != null)
			{
				Layer.SelectAll(false);
				return;
			}

			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.SelectAllElements(false);
			}
		}

		internal void mcEditGroup()
		{
			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				// Tables cannot be grouped. When only tables are selected, the command stops after
				// the hint. When tables are mixed with other objects, the hint is shown and the
				// rest are grouped.
				CanGroupResult canGroupResult = LayoutControl.CanGroupSelectedObjects();

				if (canGroupResult == CanGroupResult.CanNotGroupTables)
				{
					GuiMessages.ShowHint(StringTable.Get("CannotGroupTableSkipped"));
					return;
				}
				else if (canGroupResult == CanGroupResult.CanGroupButTableSkipped)
				{
					GuiMessages.ShowHint(StringTable.Get("CanGroupButTableSkipped"));
				}

				LayoutControl.GroupSelectedObjects();
			}
		}

		internal void mcEditUngroup()
		{
			LayoutControl LayoutControl = GetActiveLayoutControl();
			if (LayoutControl != null)
			{
				LayoutControl.UnGroupSelectedObjects();
			}
		}

		internal void mcEditDelete()
		{
			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			// While the grid is editing a cell this branch is skipped, so the Delete key does not
			// remove table rows during cell editing.
			if (LayerTableControl != null && !LayerTableControl.GridControl.EditMode)
			{
				if (LayerTableControl.Layer.IsAnySelected())
				{
					if (GuiTools.ContinueDeletingLayerObjects())
					{
						// Selected rows are deleted only after the user confirms.
						LayerTableControl.Layer.DeleteObjects(-2);
					}
				}
			}
			else
			{
				TableDesign TableDesigner = GetActiveTableDesigner();
				if (TableDesigner != null)
				{
					TableDesigner.Delete();
				}
				else
				{
					LayoutControl LayoutControl = GetActiveLayoutControl();

					if (LayoutControl != null)
					{
						// In a layout, an active map with a work layer takes priority: its
						// selected objects are deleted after confirmation, and layout elements are
						// deleted only when no such map is active.
						if (LayoutControl.ActiveMap != null && LayoutControl.ActiveMap.WorkLayer != null)
						{
							if (LayoutControl.ActiveMap.WorkLayer.Layer.IsAnySelected())
							{
								if (GuiTools.ContinueDeletingLayerObjects())
								{
									LayoutControl.ActiveMap.WorkLayer.Layer.DeleteObjects(-2);
								}
							}
						}
						else
						{
							LayoutControl.DeleteSelectedElements();
						}
					}
				}
			}
		}

		internal void mcEditFind()
		{
			LayerTableControl LayerTableControl = GetActiveLayerTableControl();
			Map Map = GetActiveMap();
			SelectedLayerObjectsViewer LayerObjectsViewer = GetActiveInfoBrowser();

			// Searches in the first target found: the info browser, then the layer table, then the
			// active map together with its layout control.
			if (LayerObjectsViewer != null)
			{
				SearchManager AddressSearch =
					SearchManager.GetManager(true);

				AddressSearch.Search(LayerObjectsViewer, _mainForm);
			}
			else if (LayerTableControl != null)
			{
				SearchManager AddressSearch =
					SearchManager.GetManager(true);

				AddressSearch.Search(LayerTableControl, _mainForm);
			}
			else if (Map != null)
			{
				SearchManager AddressSearch =
					SearchManager.GetManager(true);

				AddressSearch.Search(Map, GetActiveLayoutControl(), _mainForm);
			}
		}

		#endregion

		#region Map

		/// <summary>
		/// Sets the info browser's click mode from the toolbar key. The drive distance and drive
		/// time keys are ignored when no router is present. Keys for the condition and settings
		/// dialogs leave the click mode unchanged. The distance-or-time window is then kept in step
		/// with the resulting mode.
		/// </summary>
		internal void mcMapInfo(string toolKey)
		{
			switch (toolKey)
			{
				case "MapInfosByClick":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosByClick;
					break;

				case "MapInfosByCircle":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosByCircle;
					break;

				case "MapInfosByPolygon":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosByPolygon;
					break;

				case "MapInfosInsideRegion":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosInsideRegion;
					break;

				case "MapInfosInsideRadius":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosInsideRadius;
					break;

				case "MapInfosInsideBuffer":
					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosInsideBuffer;
					break;


				case "MapInfosInDriveDistance":
					if (_Application.IsRouterPresent == false)
						break;

					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosWithinDriveDistance;
					break;

				case "MapInfosInDriveTime":
					if (_Application.IsRouterPresent == false)
						break;

					_mainForm.InfoBrowser.ClickType =
						InfoBrowserClickType.InfosWithinDriveTime;
					break;
				case "MapInfosByCondition":
					_mainForm.InfoBrowser.ShowSelectionDialog(true);
					break;
				case "MapInfosSettings":
					_mainForm.InfoBrowser.ShowSettingsDialog();
					break;
			}

			// Tests the current click mode, which may be left over from an earlier call. For
			// example, pressing the condition key while the radius mode is set reopens the
			// distance window.
			if (_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance
				|| _mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveTime
				|| _mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosInsideRadius
				|| _mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosInsideBuffer)
			{
				// The previous window is closed and disposed first, so at most one
				// distance-or-time window exists.
				if (_DistanceOrTimeForm != null)
				{
					_DistanceOrTimeForm.Close();
					_DistanceOrTimeForm.Dispose();
					_DistanceOrTimeForm = null;
				}
				// The constructor flag is true only for drive distance. The radius and buffer
				// modes then set their flags explicitly, while drive time keeps what the
				// constructor sets.
				_DistanceOrTimeForm = new frmDistanceOrTime(
					_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance);
				if (_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosInsideRadius)
				{
					_DistanceOrTimeForm.IsBuffer = false;
					_DistanceOrTimeForm.IsDistance = false;
					_DistanceOrTimeForm.IsRadius = true;
				}
				else if (_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosInsideBuffer)
				{
					_DistanceOrTimeForm.IsRadius = false;
					_DistanceOrTimeForm.IsDistance = false;
					_DistanceOrTimeForm.IsBuffer = true;
				}
				// Shown modeless and owned by the MDI parent, so it stays open while the user
				// clicks in the map.
				_DistanceOrTimeForm.Show(GuiComponentAccessor.Instance.MdiParent);
			}
			else if (_DistanceOrTimeForm != null)
			{
				_DistanceOrTimeForm.Close();
				_DistanceOrTimeForm.Dispose();
				_DistanceOrTimeForm = null;
			}
		}

		#endregion

		#region View

		internal void mcViewMapOverview()
		{
			// Toggles the overview's visibility in the navigation; the layer control, project
			// explorer and template commands below do the same for their elements.
			GuiComponentAccessor.Instance.Navigation.ToggleElementVisibility(NavigationElementType.Overview);
		}

		internal void mcViewLayercontrol()
		{
			GuiComponentAccessor.Instance.Navigation.ToggleElementVisibility(NavigationElementType.MapControl);
		}

		internal void mcViewProjectExplorer()
		{
			GuiComponentAccessor.Instance.Navigation.ToggleElementVisibility(NavigationElementType.ProjectExplorer);
		}

		internal void mcViewTemplates()
		{
			GuiComponentAccessor.Instance.Navigation.ToggleElementVisibility(NavigationElementType.TemplateExplorer);
		}

		internal void mcViewInfoBrowser()
		{
			// Reads the info browser's current docking visibility and sets the opposite.
			bool visible = _mainForm.IsDockableComponentVisible(DockableComponent.InfoBrowser);
			_mainForm.SetDockableComponentVisible(DockableComponent.InfoBrowser, !visible);
		}

		#endregion

		#region Options

		internal void mcToggleSnapOnElement()
		{
			// Flips the snap setting; the grid snap below works the same way.
			_Application.Settings.SnapOnLayoutElements = !_Application.Settings.SnapOnLayoutElements;
		}

		internal void mcToggleSnapOnGrid()
		{
			_Application.Settings.SnapOnGrid = !_Application.Settings.SnapOnGrid;
		}

		#endregion

		#region Data Table

		internal void mcDataTableDesign()
		{
			// Acts only when the active MDI child is a layer form. Its design view follows the
			// toolbar's design-mode state, the pending link count is shown only while design view
			// is on, and the toolbar is then refreshed.
			if ((_mainForm.ActiveMdiChild != null) && (_mainForm.ActiveMdiChild is frmLayer))
			{
				((frmLayer)_mainForm.ActiveMdiChild).DesignViewEnabled = this._Toolbar.GetTableDesignModeActive();
				if (((frmLayer)_mainForm.ActiveMdiChild).DesignViewEnabled)
				{
					this._Toolbar.UpdatePendingLinks(((frmLayer)_mainForm.ActiveMdiChild).TableDesign.PendingLinkCount);
				}
				this._Toolbar.ShowDataTableDesign();
				UpdateToolbarState();
			}
		}

		#endregion

		#endregion

	}
}
