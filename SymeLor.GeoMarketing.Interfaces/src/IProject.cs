namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System;
	
	using SymeLor.GeoMarketing.Shared;


	/// <summary>
	/// Interface for handling projects. A project bundles a set of layers, layouts, slide shows, relations and maybe custom resources or templates. Projects can be opened and saved either as standalone files or within a legacy filesystem project folder ( which is now deprecated).
	/// 
	/// In addition to managing database contents, the class may handle calling specific <see cref="ILayerRenderer"/> objects to actually represent layer contents.
	/// </summary>
	public interface IProject : IDisposable
	{
		/// <summary>
		/// The backend this project belongs to.
		/// </summary>
		IBackend Backend { get; }

		string Name { get; }
		/// <summary>
		/// Looks up a member by its internal key; MemberByName looks it up by its user-visible name
		/// instead.
		/// </summary>
		IProjectMember this[string key] { get; }

		IProjectMember MemberByName(string name);

		ILayer CreateLayer(string friendlyName, LayerType type, IProjectFolder targetFolder);
		/// <summary>
		/// Unlike CreateLayer, this takes an explicit segmented flag, which is the same property
		/// ITemplateFile reports as PreviewSegmented.
		/// </summary>
		ILayer CreateEmptyLayer(string friendlyName, LayerType type, IProjectFolder targetFolder, bool segmented);
		ILayer GetLayer(string internalKey);

		/// <summary>
		/// Three overloads accept a template as a path, a catalogue entry or a raw stream; each can
		/// yield several layers, so the result is an array.
		/// </summary>
		ILayer[] ImportTemplate(string filename, Progress outerProgress, IProjectFolder targetFolder);
		ILayer[] ImportTemplate(ITemplateFile file, Progress outerProgress, IProjectFolder targetFolder);
		ILayer[] ImportTemplate(Stream stream, Progress outerProgress, IProjectFolder targetFolder);

		ILayout CreateLayout(string friendlyName, Size size, IProjectFolder targetFolder, int headerMargin, int footerMargin);
		ILayout CreateVirtualLayout(Size size, int headerMargin, int footerMargin);
		ILayout GetLayout(string internalKey);

		IProjectMemberCollection Layouts { get; }
		IProjectMemberCollection Layers { get; }
		IProjectMemberCollection Resources { get; }

		/// <summary>
		/// Shared resources can be taken from a file or from raw bytes, while exclusive resources
		/// only take raw bytes, optionally with a name.
		/// </summary>
		IEmbeddedResource AddSharedResource(string filename);
		IEmbeddedResource AddSharedResource(byte[] rawData);

		IEmbeddedResource AddExclusiveResource(byte[] rawData);

		IEmbeddedResource AddExclusiveResource(string name, byte[] rawData);

		IEmbeddedResource GetResource(string internalKey);
		/// <summary>
		/// Finds a resource by its content hash together with its byte size rather than by key.
		/// </summary>
		IEmbeddedResource GetResource(byte[] hash, int size);

		/// <summary>
		/// The symbol description is passed by ref, so binding or loading may rewrite the caller's
		/// copy of the struct.
		/// </summary>
		void BindSymbol(ref SymbolDescription sd);
		void LoadSymbol(ref SymbolDescription sd);
		/// <summary>
		/// Compares two symbol descriptions without binding them first; both are passed by ref, so
		/// no copy of either struct is made.
		/// </summary>
		bool SymbolEqualsWithoutBinding(ref SymbolDescription a, ref SymbolDescription b);
		
		/// <summary>
		/// The renderer type is a raw ushort code, and the renderer is created for the given owning
		/// layer.
		/// </summary>
		ILayerRenderer CreateLayerRenderer(ushort type, ILayer owner);
		void DeleteMember(string key);
		IProjectFolderTree GetProjectFolderTree(ProjectResourceType rt);
		void Save();

		/// <summary>
		/// Saves only those parts of the project that cannot be recovered (i.e. the current state of all layers and layouts). Other parts of the project (i.e. those parts stored in embedded resources) are not saved. This should be much faster than a full save operation.
		/// </summary>
		void AutoSaveForRecovery();

		/// <summary>
		/// A project contains transactions and UnrecoverableTime relates to the transaction that has last been committed. This information can be used to determine whether a certain transaction still needs to be saved or can be discarded.
		/// </summary>
		TimeSpan UnrecoverableTime { get; }

		/// <summary>
		/// Signals (should signal) currently running background processes that the project will be closed shortly, just to buy some time to get background processes to a proper termination.
		/// </summary>
		void BeginClosing();

		/// <summary>
		/// True if the project is currently closing or closed.
		/// </summary>
		bool Closing { get; }

		/// <summary>
		/// Close and ThrowAway are separate members next to Save, AutoSaveForRecovery and
		/// BeginClosing; keep their call order consistent with the Closing flag.
		/// </summary>
		void Close();
		void ThrowAway();
		event ChangeEventHandler Changed;

		/// <summary>
		/// Applies only to the transaction that is currently open, not to later ones.
		/// </summary>
		void DeactivateUndoForCurrentTransaction();

		/// <summary>
		/// Returns the loaded members keyed by string; the saveLayoutsToToc flag controls whether
		/// layouts read from the stream are also saved to the TOC.
		/// </summary>
		IDictionary<string, IProjectMember> LoadDataFromStream(Stream dataStream, ProgressUpdateCallback progressCallback, IProjectFolder targetFolder, bool saveLayoutsToToc);
		/// <summary>
		/// The layers pulled in by the layout are returned separately through the out parameter.
		/// </summary>
		ILayout ImportLayout(Stream stream, Progress outerProgress, IProjectFolder targetFolder, out ILayer[] importedLayers);
		ILayout ImportLayoutTemplate(string filename);

		ISlideShow CreateSlideShow(string friendlyName);
		ISlideShow GetSlideShow(string internalKey);
		IRelation GetRelation(string internalKey);

		IProjectMemberCollection SlideShows { get; }
		IProjectMemberCollection Geocoders { get; }
		IProjectMemberCollection IPGeocoders { get; }
		IProjectMemberCollection GoToIndices { get; }
		IProjectMemberCollection RoutingIndices { get; }
		IProjectMemberCollection RouteCouplingIndices { get; }
		IProjectMemberCollection Relations { get; }

		/// <summary>
		/// Returns a project instance rather than void, so callers should continue with the
		/// returned object.
		/// </summary>
		IProject Reorganize();

		void SaveAs(string filename);

		bool ReadOnly { get; }

		IDictionary<string, string> Metadata { get; }
		/// <summary>
		/// Writes metadata only for the members passed in; ReadMetadataFromStream takes a
		/// dictionary that maps stored keys back onto members.
		/// </summary>
		void WriteMetadataToStream(Stream s, ICollection<IProjectMember> members);
		void ReadMetadataFromStream(Stream s, IDictionary<string, IProjectMember> memberMatch);
		/// <summary>
		/// This overload returns the stored pairs as a dictionary instead of applying them to
		/// members.
		/// </summary>
		IDictionary<string, string> ReadMetadataFromStream(Stream s);

		/// <summary>
		/// CompressTo and LZMACompressTo both write the project to the given file name.
		/// </summary>
		void CompressTo(string filename);
		void LZMACompressTo(string filename);

		/// <summary>
		/// Receives the layers as an array of keys in the order wanted for the map.
		/// </summary>
		void SortLayersForMap(string[] layerKeys);
		/// <summary>
		/// Both overloads report the number of matched and unmatched source records through their
		/// out parameters.
		/// </summary>
		IGeocoder CreateGeocoder(string friendlyName, ILayer[] layers, ILayer cityLayer, string countryCode, IEnumerable<GeocoderSourceItem> dataSource, out int matches, out int mismatches);
		IGeocoder CreateGeocoder(string friendlyName, ILayer[] layers, ILayer cityLayer, string countryCode, string dbfPath, out int matches, out int mismatches);
		IIPGeocoder CreateIPGeocoder(string friendlyName, string v4Path, string v6Path);
		/// <summary>
		/// The express speed is a byte, so it is limited to the range 0 to 255.
		/// </summary>
		IRoutingIndex CreateRoutingIndex(string friendlyName, ILayer[] layers, byte expressSpeed);
		IGoToIndex CreateGoToIndex(string friendlyName, ILayer[] layers, string countryCode);
		IRouteCouplingIndex CreateRouteCouplingIndex(string friendlyName, ILayer[] layers, IRoutingIndex routingIndex, bool distributedValues);
		IRouteCouplingIndex CreateRouteCouplingIndex(string friendlyName, ILayer[] layers, IRoutingIndex routingIndex, bool distributedValues, IEnumerable<ObjectEdgeBinding> bindings);

		IRelation CreateGeoPositionRelation(string name, ILayer containingLayer, ILayer containedLayer);

		IRelation CreateNearestPointRelation(string name, ILayer fromLayer, ILayer toLayer);

		IRelation CreateHierarchyRelation(string name, ILayer ownerLayer, ILayer memberLayer);

		/// <summary>
		/// The prefixAllowed flag controls whether a prefix of a column value may count as a match.
		/// </summary>
		IRelation CreateColumnValueRelation(string name, IColumn fromColumn, IColumn toColumn, bool prefixAllowed);

		IRelation CreateCustomRelation(string name, ILayer fromLayer, ILayer toLayer);
		
		/// <summary>
		/// Builds a new relation from a chain of existing relations rather than from layers.
		/// </summary>
		IRelation CreateInferredRelation(string name, IRelation[] baseRelations);

		/// <summary>
		/// Check HasGuid before reading Guid; CreateGuid exists for projects that do not have one
		/// yet.
		/// </summary>
		bool HasGuid { get; }
		Guid Guid { get; }
		void CreateGuid();
		string CreateProjectStructureDescription();
		void UncacheCleanBlocks();
		void ExportRelations(List<IProjectMember> memberList, Stream stream);
		string DisplayName { get; }
	}

	
	/// <summary>
	/// A project file within a legacy filesystem folder. This interface is deprecated.
	/// </summary>
	public interface IProjectFSFile
	{
		string FileName { get; }
		string Path { get; }

		/// <summary>
		/// Opens the project stored in this file.
		/// </summary>
		IProject Open();
	}

	/// <summary>
	/// A project folder within a legacy filesystem folder. This interface is deprecated.
	/// </summary>
	public interface IProjectFSFolder
	{
		string Name { get; }
		string Path { get; }

		IProjectFSFolder[] Folders { get; }
		IProjectFSFile[] ProjectFiles { get; }

		IProjectFSFolder AddFolder(string name);
		IProject CreateProject(string filename);

		void Refresh();
	}


	/// <summary>
	/// A project subfolder within a legacy infobase. This interface is deprecated.
	/// </summary>
	public interface IProjectFolder
	{
		string Key { get; }
		string Name { get; set; }
		IProjectFolderCollection Folders { get; }
		/// <summary>
		/// Parent is settable, so assigning it moves the folder within the tree.
		/// </summary>
		IProjectFolder Parent { get; set; }
		IProjectFolder Search(string key);
		IProject Project { get; }

		event ChangeEventHandler Changed;
	}

	/// <summary>
	/// Enumeration of project subfolders within a legacy infobase. This interface is deprecated.
	/// </summary>
	public interface IProjectFolderCollection : IEnumerable
	{
		int Count { get; }
		IProjectFolder Add(string name);
		void Remove(string key);
		bool Exist(string name);
		int FolderIndex(string name);

		IProjectFolder this[int index] { get; }
	}


	/// <summary>
	/// Structured collection of folders. This interface is deprecated.
	/// </summary>
	public interface IProjectFolderTree
	{
		IProjectFolderCollection Folders { get; }
		IProjectFolder Search(string key);
		void DeleteFolder(string key);
		/// <summary>
		/// Tests whether the folder with testKey lies below the folder with parentKey.
		/// </summary>
		bool IsSubFolder(string testKey, string parentKey);

		IProjectFolder Folder { get; }
	}




	/// <summary>
	/// Common interface for all types of project members as there are layers, layouts, relations, geometa instruments, SlideShow objects or embedded resources.
	/// </summary>
	public interface IProjectMember
	{
		string Name { get; set; }
		string Key { get; }
		/// <summary>
		/// Unlike Key, the global key is computed relative to the given project.
		/// </summary>
		string GetGlobalKey(IProject forProject);
		bool Dirty { get; }
		void Save();

		IProjectFolder Folder { get; set; }

		bool IsReadOnly { get; }

		bool IsOpen { get; }
		/// <summary>
		/// OpenOnce and CloseOnce come in pairs; OpenInstances counts how many opens have not yet
		/// been closed.
		/// </summary>
		int OpenInstances { get; }
		void OpenOnce();
		void CloseOnce();
		IProject Project { get; }

		event UndoEventHandler Reverted;
		ProjectResourceType MemberType { get; }

		/// <summary>
		/// Changes are grouped between StartTransaction and either CommitTransaction or
		/// RollbackTransaction, and each committed group can then be undone or redone.
		/// </summary>
		void StartTransaction(string description);
		void ReadLock();
		void WriteLock();
		void CommitTransaction();
		void RollbackTransaction();
		void ClearUndoStack();
		bool CanUndo();
		long GetUndoTimestamp();
		string GetUndoLabel();
		/// <summary>
		/// Lists the members that an undo would revert, which can include members other than this
		/// one.
		/// </summary>
		string[] GetRevertedMembersOnUndo();
		void Undo();
		bool CanRedo();
		long GetRedoTimestamp();
		string GetRedoLabel();
		string[] GetRevertedMembersOnRedo();
		void Redo();

		/// <summary>
		/// Returns false when the user lock cannot be taken.
		/// </summary>
		bool UserLock();
		void UserUnlock();
		bool IsUserLockedForMe();
		bool IsUserLockedForOther();

		/// <summary>
		/// With forExport set, the result is the minimum version needed for an export rather than
		/// for saving.
		/// </summary>
		ushort GetMinimumVersion(bool forExport);

		bool Disposed { get; }

		void UpdateLanguage(string languageCode);

		IDictionary<string, string> Metadata { get;  }

		bool HasMetadata { get; }
	}

	/// <summary>
	/// Abstracted representation of enumerating the members of a project
	/// </summary>
	public interface IProjectMemberCollection : IEnumerable
	{
		int Count { get; }

		IProjectMember GetByKey(string key);
		IProjectMember GetByName(string name);

		IProjectMember this[string key] { get; }
	}

}
