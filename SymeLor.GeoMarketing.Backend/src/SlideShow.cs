/*
 * Represents a slide show as an ordered list of integer worksheet keys that is loaded lazily,
 * either from a binary block or from XML, the first time any member needs it, with
 * _extendedDataCached recording whether the list is loaded. Reads and changes run inside project
 * transactions under read or write locks. Changing SlideKeys fires a before-change event, stores a
 * memento for undo, replaces the list and marks the member dirty. Save writes the count and keys
 * into a project block, allocating or growing it as needed. Change handlers are kept separately
 * for each user through MultiUserManager and are called from FireChangeEvents.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public class SlideShow : ProjectMember, ISlideShow
	{
		/// <summary>
		/// A value of -1 marks an empty slot: the SlideKeys setter stores it for a null string, and
		/// the getter turns any negative value back into null.
		/// </summary>
		List<int>	_slides;	// Slide worksheet keys

		#region Creation
		// Note: the destructor will never be called as we do not make the class disposable!
		public SlideShow( Project p, int key, string name, ProjectFolder folder, long dataOffset, bool inXml)
			: base(p, Tools.CreateResourceKey( ProjectResourceType.SlideShow, key), name, folder, dataOffset, inXml)
		{
            // The member already exists in storage, so its list stays empty and unloaded until
            // LoadExtendedData reads it from _dataOffset.
            _slides = new List<int>();

			_extendedDataCached = false;
			_dirty = false;
		}

		public SlideShow( Project p, int key, string name, ProjectFolder folder)
			: base( p, Tools.CreateResourceKey( ProjectResourceType.SlideShow, key), name, folder, -1, false)
		{
            _slides = new List<int>();

			// A new member has no stored block (offset -1), so its empty list already counts as
			// loaded, and IsTemporary stays true until the first Save allocates a block.
			_extendedDataCached = true;
			_dirty = false;
		}
		#endregion

		#region Straightforward properties
        public override ProjectResourceType MemberType
        {
            get { return ProjectResourceType.SlideShow; }
        }

        public int SlideCount
		{
			get
			{
				if( _disposed)
					throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = StartAndGetTransaction( null);
				try
				{
					ReadLock( t);
					// The slides are loaded on first access while the read lock is held.
					if( !_extendedDataCached)
						LoadExtendedData();
					return _slides.Count;
				}
				catch
				{
					RollbackTransaction();
					throw;
				}
				finally
				{
					CommitTransaction();
				}
			}
		}

		public string[] SlideKeys
		{
			get
			{
				if( _disposed)
					throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = StartAndGetTransaction( null);
				try
				{
					ReadLock( t);
					if( !_extendedDataCached)
						LoadExtendedData();

					// Copy to string keys array
					string[] slideKeys = new string[_slides.Count];
					for( int i = 0; i < slideKeys.Length; ++ i)
					{
						if( _slides[i] < 0)
							slideKeys[i] = null;
						else
							slideKeys[i] = Tools.CreateResourceKey( ProjectResourceType.Worksheet, _slides[i]);
					}
					return slideKeys;
				}
				catch
				{
					RollbackTransaction();
					throw;
				}
				finally
				{
					CommitTransaction();
				}
			}

			set
			{
				if( _disposed)
					throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = StartAndGetTransaction( "TA_SetSlides");
				try
				{
					WriteLock( t);
					// This transaction is marked as undoable, and the old state is
					// announced to listeners.
					t.Undoable = true;

					// Load extended data to get the extended data real data size
					if( !_extendedDataCached)
						LoadExtendedData();

					// Store old slides in memento, then set new values 
					EventHub.FireEvent( t, this, EventHub.EventType.SlidesChanged, false);
					// The memento is taken before the list is cleared, so undo restores the
					// previous slides.
					t.SaveObjectMemento( this);
					_slides.Clear();
					// A null array leaves the slide show with no slides, and each null element
					// becomes the -1 empty marker.
					if( value != null)
					{
						foreach( string s in value)
						{
							if( s == null)
								_slides.Add( -1);
							else
								_slides.Add( Tools.GetIntKey( s));
						}
					}
					_dirty = true;
					EventHub.FireEvent( t, this, EventHub.EventType.SlidesChanged, true);
				}
				catch
				{
					RollbackTransaction();
					throw;
				}
				finally
				{
					CommitTransaction();
				}
			}	// set
		}

		public override unsafe void Save()
		{
			if( _disposed)
				throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
			Transaction t = StartAndGetTransaction( null);
			try
			{
				ReadLock(t);
				SaveMetadata();

				// This 'NoExtendedData' check must be here because the code below relies on extended data to have been loaded.
				if( !_extendedDataCached)
					return;

				// The project is raised to at least the version this member reports, which is
				// always 256.
				_project.ForceMinimumVersion( GetMinimumVersion(false));

				// Signal the project that the file could be saved
				_project.ReactToSave();

				// Save the extended data (the slide list)
				long totalSize = sizeof( RGX_BlockHeader) + sizeof(int) + 4L * _slides.Count;
				// A negative offset means no block exists yet; both allocation paths request 1024
				// spare bytes so that a few added slides fit without reallocating.
				if( _dataOffset < 0)
					_dataOffset = _project.AllocateBlock( Tools.GetIntKey( _key), totalSize + 1024);
				else if( _project.GetBlockSize( _dataOffset) < totalSize)
				{
					long newOffset = _project.ReallocateBlock( _dataOffset, totalSize + 1024, false);
					_dataOffset = newOffset;
				}

				// The layout written here (count, then each key) is the one LoadExtendedData reads
				// back in the same order.
				using( BinaryWriter bw = new BinaryWriter( new CacheBlockStream( _project, _dataOffset, _key, false, null)))
				{
					bw.Write( _slides.Count);
					foreach( int i in _slides)
						bw.Write( i);
				}

				// As we changed TOC stuff we need to save it (well, not the actual tOC but associated stuff).
				_project.SaveTOC();
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
			
			// Everything went well
			_dirty = false;
			
		}
		#endregion

		#region Conversion to XML
		/// <summary>
		/// Writes the key, then the slide list as XML, then the metadata state; Recover starts by
		/// reading the XML string, so the key must already have been read before Recover is called.
		/// </summary>
		public override void SaveRecoveryInformation( System.IO.BinaryWriter bw)
		{
			bw.Write( Key);
			XmlDocument xmlDoc = CreateXml();
			bw.Write( xmlDoc.OuterXml);
			_metadata.WriteState( bw);
		}

		public override void Recover( System.IO.BinaryReader br)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml( br.ReadString());
			InitFromXml( xmlDoc);
			_metadata.ReadState( br);

			// The recovered list is complete but not yet in the file, so it is marked dirty for
			// the next Save.
			_extendedDataCached = true;
			_dirty = true;
		}

		XmlDocument CreateXml()
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement root = xmlDoc.CreateElement( "slideShow");
			xmlDoc.AppendChild( root);

			foreach( int key in _slides)
			{
				XmlElement newNode = xmlDoc.CreateElement( "slide");
				newNode.SetAttribute( "worksheetKey", Tools.CreateResourceKey( ProjectResourceType.Worksheet, key));
				root.AppendChild( newNode);
			}

			return xmlDoc;
		}
        #endregion

		#region Public methods
		public bool IsTemporary
		{
			get
			{
				if( _disposed)
					throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// The member is temporary while it has no storage block, meaning it was created
				// but never saved, or its data was deleted.
				return _dataOffset < 0;
			}
		}

		/// <summary>
		/// Only valid for newly created members, this method
		/// reverts the creation of the new slide show.
		/// </summary>
		public override void Revert()
		{
			// Only a loaded member that was never saved is removed; members already stored are
			// left alone.
			if( !_disposed && _extendedDataCached)
			{
				if( IsTemporary)
					_project.DeleteMember( _key);
			}
		}
		#endregion

		#region Internal methods
		internal override void DeleteData( bool clearUndoStack)
		{
			if( _disposed)
				throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);
			
			// The metadata is cleared and the block freed; resetting the offset to -1 makes
			// IsTemporary true again and makes the next Save allocate a new block.
			_project.ClearMetadata( _key);

			if( _dataOffset >= 0)
			{
				_project.DeallocateBlock( _dataOffset);
				_dataOffset = -1;
			}
		}
		#endregion

		#region Undo
		private class Memento : IMemento
		{
			public int[] Slides;
			public KeyValuePair<string, string>[] Metadata;

			public int MemorySize
			{
				get
				{
					// This is an estimate: 16 bytes plus 4 for each slide and 32 for each metadata
					// entry; 5 slides and 2 entries give 16 + 20 + 64 = 100.
					return 16 + 4 * Slides.Length +
						32 * Metadata.Length;
				}
			}
		}

		public override IMemento CreateMemento()
		{
			// ToArray gives the memento its own array, so later edits to _slides do not change the
			// saved state.
			return new Memento()
			{
				Slides = _slides.ToArray(),
				Metadata = _metadata.GetSnapshot()
			};
		}

		/// <summary>
		/// The list contents are replaced in place; this method fires no event and does not set
		/// _dirty.
		/// </summary>
		public override void RestoreState( IMemento memento)
		{
			Memento m = (Memento)memento;
			_slides.Clear();
			_slides.AddRange( m.Slides);
			_metadata.RestoreState( m.Metadata);
		}
		#endregion

		#region Sub-block management
		public override long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}
		#endregion

		protected override void FireUndoStackChanged()
		{
			// Undo correctly implemented
		}

		#region Events
		public event ChangeEventHandler Changed
		{
			add
			{
				if( _disposed)
					throw new ObjectDisposedException( MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// The handler is stored in the object kept for the current user under this project
				// and key, and that object is created on the first subscription.
				SlideShowUserData u = (SlideShowUserData)MultiUserManager.GetUserObject( _project.ID, _key);
				if( u == null)
				{
					u = new SlideShowUserData();
					MultiUserManager.SetUserObject( _project.ID, _key, u);
				}
				if( u.ChangedDelegate == null)
					u.ChangedDelegate = value;
				else
					u.ChangedDelegate += value;
			}

			remove
			{
				if( _disposed)
					return;

				SlideShowUserData u = (SlideShowUserData)MultiUserManager.GetUserObject( _project.ID, _key);
				if( ( u == null) || ( u.ChangedDelegate == null))
					return;
				u.ChangedDelegate -= value;
			}
		}

		public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
		{
			if (_disposed)
				return;

			Dictionary<string, object> allUsers = MultiUserManager.GetObjectForAllUsers(_project.ID, _key);
			if (allUsers.Count > 0)
			{
				SlideShowUserData activeUser = (SlideShowUserData)MultiUserManager.GetUserObject(_project.ID, _key);

				// The keys of changes are combined into one set of flags; if the table is empty,
				// the result stays 0 and no handler is called.
				SlideShowChangeTypes types = 0;
				foreach (SlideShowChangeTypes key in changes.Keys)
					types = types | key;
				if (types != 0)
				{
					foreach (SlideShowUserData u in allUsers.Values)
					{
						// With onlyActiveUser set, only the current user's handler runs; the third
						// argument tells each handler whether it belongs to the active user.
						if (!onlyActiveUser || (u == activeUser))
						{
							if (u.ChangedDelegate != null)
								u.ChangedDelegate(this, (int)types, (u == activeUser), null);
						}
					} // foreach allUsers
				} // if types != 0
			} // if allUsersCount > 0
		}
		#endregion

		#region Extended data loading
		public override void LoadNow()
		{
			if( !_extendedDataCached)
				LoadExtendedData();
		}

		public void LoadExtendedData()
		{
			// The cached flag is checked again inside the lock, so concurrent callers load the
			// list only once.
			ThreadSync.Enter( this);
			try
			{
				if( !_extendedDataCached)
				{
					// StoredInXml decides whether the block is read as an XML document or as a
					// binary count followed by keys.
					if( StoredInXml)
					{
						XmlDocument doc = _project.LoadXmlBlock( _dataOffset, _key);
						InitFromXml( doc);
					}
					else
					{
						using( BinaryReader br = new BinaryReader( new CacheBlockStream( _project, _dataOffset, _key, true, null)))
						{
							int nbSlides = br.ReadInt32();
							_slides.Clear();
							for( int i = 0; i < nbSlides; ++ i)
								_slides.Add( br.ReadInt32());
						}
					}
					_extendedDataCached = true;
				}
			}
			finally
			{
				ThreadSync.Exit( this);
			}
		}

		void InitFromXml( XmlDocument doc)
		{
			_slides.Clear();
			// The path matches the layout built by CreateXml: a slideShow root holding one slide
			// element per key.
			XmlNodeList nodes = doc.SelectNodes( "slideShow/slide");
			foreach( XmlElement el in nodes)
				_slides.Add( Tools.GetIntKey( el.GetAttribute( "worksheetKey")));
		}
		#endregion // Extended data loading

		internal void DuplicateTo( Project newProject)
		{
			newProject.ForceMinimumVersion( GetMinimumVersion(false));
			// The extended data is loaded first, then the in-memory list is passed as it stands.
			if( !_extendedDataCached)
				LoadExtendedData();
			newProject.AddSlideShow( _key, _name, _slides);
		}

		internal void SetAndSaveSlides( List<int> slides)
		{
			// The caller's list is copied, and the member is marked loaded so that Save writes the
			// list instead of returning early.
			_slides = new List<int>( slides);
			_extendedDataCached = true;
			Save();
		}

		/// <summary>
		/// Gets the minimum version required to save this member in the context specified.
		/// </summary>
		/// <param name="forExport">Whether we are exporting the project members or saving the project normally.</param>
		/// <returns>The minimum version required to save this member</returns>
		public override ushort GetMinimumVersion(bool forExport)
		{
			// The same value is returned whether or not the member is being exported.
			return 256;
		}
	}

	/// <summary>
	/// Holds one user's Changed handlers for one slide show; MultiUserManager keys it by project ID
	/// and member key.
	/// </summary>
	class SlideShowUserData
	{
		public ChangeEventHandler ChangedDelegate;
	}
}
