namespace SymeLor.GeoMarketing.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;
	
	/// <summary>
	/// Reads the native layer format: a magic number and version, a type byte at offset 8, a
	/// segmented flag at 9, a UTF-16 name at 10, a header-end offset at 140, bounds from 144, then
	/// optional META and MBLK sections before the compressed project data.
	/// </summary>
	public class NativeImportFilter : IImportFilter
	{
		public NativeImportFilter()
		{
		}

        /// <summary>
        /// Returns the filter for all files supporting the import
        /// </summary>
        public string FileFilter
        {
            get { return "*.lay"; }
        }

		/// <summary>
		/// Returns the name of a layer within a lay file
		/// </summary>
		/// <param name="filename">The lay file</param>
		/// <returns>The name of the layer</returns>
		public string GetName(string filename)
		{
			if (!File.Exists(filename))
				return null;

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// The name field spans offsets 10 to 139, 130 bytes or 65 UTF-16 characters,
				// ending at the first zero character or filling the whole field.
				fs.Position = 10;

				byte[] chunk = new byte[130];
				fs.Read(chunk, 0, 130);

				for (int i = 0; i < 65; i++)
				{
					// Only an aligned pair of zero bytes ends the name, so a zero high byte inside
					// an ASCII character does not cut it short. For example, a terminator at i = 4
					// keeps 8 bytes, four characters.
					if (chunk[2 * i] == 0 && chunk[2 * i + 1] == 0)
					{
						byte[] nameChunk = new byte[2 * i];
						Array.Copy(chunk, 0, nameChunk, 0, nameChunk.Length);
						chunk = nameChunk;
						break;
					}
				}

				return System.Text.Encoding.Unicode.GetString(chunk);
			}
		}

		/// <summary>
		/// Returns the metadata saved in the given file.
		/// </summary>
		/// <param name="filename">The name of the lay file.</param>
		/// <returns>A dictionary containing the metadata</returns>
		public IDictionary<string, string> GetMetadataPreview(string filename)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				throw new System.NotSupportedException();
			return GetMetadataPreviewLicensed(filename);
		}

		private IDictionary<string, string> GetMetadataPreviewLicensed(string filename)
		{
			if (!File.Exists(filename))
				return null;

			Dictionary<string, string> result = new Dictionary<string, string>();

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// Offset 140 holds the header end as an Int32. The section scan stops there.
				fs.Position = 140;
				using (BinaryReader reader = new BinaryReader(fs))
				{
					int offset = reader.ReadInt32();

					// These two reads skip the first 16 bytes of the bounding box, which starts at
					// 144, so the section tags after it line up.
					reader.ReadInt64();	// RGX Boundingbox MinX
					reader.ReadInt64();	// RGX Boundingbox MinY
					
					// Any unknown tag is passed over 4 bytes at a time until the header end.
					while (fs.Position < offset)
					{
						uint section = reader.ReadUInt32();

						switch (section)
						{
							case METADATA_MAGIC_BYTES:
								int count = reader.ReadInt32();
								for(int i=0; i<count; ++i)
								{
									byte[] strdata = ReadLengthPrefixed(reader, fs);
									string key = Encoding.UTF8.GetString(strdata);
									
									strdata = ReadLengthPrefixed(reader, fs);
									string val = Encoding.UTF8.GetString(strdata);
									
									result[key] = val;
								}
								// The first META section ends the preview. A key that appears
								// twice keeps its last value.
								return result;

							case METABLOCK_MAGIC_BYTES:
								// The MBLK payload is an Int64 offset, so it must be consumed to
								// reach the next tag.
								reader.ReadInt64(); // ignore block offset
								break;
						
							default:
								break;
						}
					} // while
				} // using reader
			} // using fs
			return result;
		} // GetMetadataPreview
		
		
		public string[] GetTouchedFiles(string filename)
		{
			return new string[] {filename};
		}
		
		/// <summary>
		/// Returns whether the layer is segmented or not.
		/// </summary>
		public bool PreviewSegmented(string filename)
		{
			if (!File.Exists(filename))
				return false;

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// Offset 9 is the segmented flag. Any nonzero byte counts as segmented, and a read
				// past the end returns -1, which is also true.
				fs.Position = 9;

				int segmented = fs.ReadByte();
				return segmented != 0;
			}
		}

		/// <summary>
		/// Returns the display name of the import filter
		/// </summary>
		public string Name
		{
			get
			{
				return StringManager.GetString("Filter_Native");
			}
		}

		public bool SupportsStreams
		{
			get
			{
				return true;
			}
		}

		public LayerType PreviewType(string filename)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				throw new System.NotSupportedException();
			return PreviewTypeLicensed(filename);
		}

		private LayerType PreviewTypeLicensed(string filename)
		{
			if (!File.Exists(filename))
				return (LayerType) (-1);

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				fs.Position = 8;

				// Offset 8 holds the layer type byte. A missing file gives -1 instead.
				return (LayerType) fs.ReadByte();
			}
		}

		/// <summary>
		/// Returns the LayerBounds of a native layer file.
		/// </summary>
		/// <param name="filename">The lay file.</param>
		/// <returns>Bounding Box of all objects in this file.</returns>
		public BoundingBox GetBoundingBox(string filename)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				throw new System.NotSupportedException();

			if (!File.Exists(filename))
				return BoundingBox.CreateEmptyBoundingBox();

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				fs.Position = 144;

				using (BinaryReader reader = new BinaryReader(fs))
				{
					RGX_BoundingBox rgxBB = RGX_BoundingBox.ReadFrom(reader);
					return rgxBB.ToBoundingBox();
				}
			}
		}

		public bool IsIncomplete(string filename)
		{
			return false;
		}
		
		/// <summary>
		/// Returns whether the given file can be opened.
		/// </summary>
		/// <param name="filename">Filename of the file to import.</param>
		/// <returns>True if the file can be imported, false otherwise.</returns>
		public bool CanImport(string filename)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				return false;
			
			if (!filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".LAY"))
				return false;

			if (!File.Exists(filename))
				return false;

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				return CanImport(fs);
			}
		}

		public bool CanImport(Stream stream)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				return false;
			return CanImportLicensed(stream);
		}

		private bool CanImportLicensed(Stream stream)
		{
			
			// Six bytes cover the 4-byte magic number and the 2-byte version. Any older version
			// passes this check.
			if (stream.Length < 6)
				return false;
	
			// StreamCloseBlocker keeps the caller's stream open when the reader is disposed.
			using (BinaryReader reader = new BinaryReader(new StreamCloseBlocker(stream)))
			{
				uint magic = reader.ReadUInt32();
				if (magic != RGL_MAGIC_BYTES)
					return false;
				
				ushort version = reader.ReadUInt16();
				if (version > HIGHEST_VERSION_SUPPORTED)
					return false;
	
				return true;
			}
		}


		/// <summary>
		/// Imports a whole data set.
		/// </summary>
		/// <param name="backend">The backend that has loaded this filter.</param>
		/// <param name="project">The parent project.</param>
		/// <param name="filename">The filename of the dataset.</param>
		/// <param name="outerProgress">The progress tracker to update while importing.</param>
		/// <returns>The layer that was contained in that file. It has not been added to the project yet.</returns>
		public ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				throw new System.NotSupportedException();

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				return Import(backend, project, fs, outerProgress, targetFolder);
			}
		}

		public ILayer[] Import(IBackend backend, IProject project, Stream fs, Progress outerProgress, IProjectFolder targetFolder)
		{
			if (!FeatureManager.SupportsFeature("LayImport"))
				throw new System.NotSupportedException();
			return ImportLicensed(backend, project, fs, outerProgress, targetFolder);
		}

		private ILayer[] ImportLicensed(IBackend backend, IProject project, Stream fs, Progress outerProgress, IProjectFolder targetFolder)
		{

			long startPos = fs.Position;
			// CanImport moves the stream forward, so the position is restored before the header is
			// parsed.
			if(!CanImportLicensed(fs))
				return new ILayer[0];
				
			fs.Position = startPos;
			
			
			// read filename for progress feedback
			string actFileName = null;
			long metaSectionPos = -1;
			using (BinaryReader reader = new BinaryReader(new StreamCloseBlocker(fs)))
			{
				// Skips the magic number, version, reserved bytes, type and segmented flag, 10
				// bytes, to reach the name at offset 10.
				reader.ReadUInt64();
				reader.ReadByte();
				reader.ReadByte();
				byte[] chunk = reader.ReadBytes(130);
				for (int i = 0; i < 65; i++)
				{
					if (chunk[2 * i] == 0 && chunk[2 * i + 1] == 0)
					{
						byte[] nameChunk = new byte[2 * i];
						Array.Copy(chunk, 0, nameChunk, 0, nameChunk.Length);
						chunk = nameChunk;
						break;
					}
				}
				actFileName = System.Text.Encoding.Unicode.GetString(chunk);
				
				int headerEnd = reader.ReadInt32();
				reader.ReadInt64();	// RGX Boundingbox MinX
				reader.ReadInt64();	// RGX Boundingbox MinY
				
				while (fs.Position < headerEnd)
				{
					uint section = reader.ReadUInt32();
					
					switch (section)
					{
						case METADATA_MAGIC_BYTES:
							{
								int count = reader.ReadInt32();
								// Each entry is a key and a value, so 2*count strings are skipped.
								for(int i=0; i<2*count; ++i)
								{
									ReadLengthPrefixed(reader, fs);
								}
								break;
							}
					
						case METABLOCK_MAGIC_BYTES:
							metaSectionPos = reader.ReadInt64();
							break;
					}
					
					// The scan stops at the first MBLK offset. Only a positive offset counts as a
					// metadata block.
					if (metaSectionPos>0)
						break;
				} // while
				
				// The compressed project data starts exactly at the header end.
				fs.Position = headerEnd;
			} // using reader

			// Progress is measured in bytes of the stream and truncated to int.
			Progress progress = outerProgress == null
									? new Progress("Progress_Import", 0, (int) fs.Length, 0, true)
									: outerProgress.CreateChild("Progress_Import", 0, (int) fs.Length, true);
			progress.SetFormatArgs(actFileName);
			progress.IsLast = true;

			EventProgressParam progressParam = project.Backend.CreateProgress(progress);
			
			progressParam.FireStart();

			try
			{
				using (FileProgressUpdater fileProgressUpdater = new FileProgressUpdater(fs, progressParam))
				{
					List<ILayer> layers = new List<ILayer>();
					IDictionary<string, IProjectMember> members = null;
					using (GZipReadStream s = new GZipReadStream(fs))
					{
						members = project.LoadDataFromStream(s, new ProgressUpdateCallback(fileProgressUpdater.Update), targetFolder, true);
						// Only top-level layers are returned. Layers that belong to another layer
						// come in through their parent.
						foreach (IProjectMember loaded in members.Values)
							if(loaded is ILayer && ((ILayer) loaded).MemberLayer == null)
								layers.Add((ILayer) loaded);
					}

					if (metaSectionPos > 0)
					{
						// The metadata block is a second compressed stream at its own offset and
						// needs the loaded members to attach to.
						fs.Position = metaSectionPos;
						using (GZipReadStream s = new GZipReadStream(fs))
						{
							project.ReadMetadataFromStream(s, members);
						}
					}
					else
					{
						// no metadata section, so fill in some defaults...
						foreach(ILayer l in layers) {
							l.AutoFillMetadata();
						}
					}
					
					return layers.ToArray();
				}
			}
			finally
			{
				// The progress is reset even when loading throws.
				progressParam.FireReset();
			}
		}
		
		private static byte[] ReadLengthPrefixed(BinaryReader reader, Stream stream)
		{
			int len = reader.ReadInt32();
			// A negative length or one running past the end of the stream throws instead of
			// allocating a buffer.
			if (len < 0 || len > stream.Length - stream.Position)
				throw new InvalidDataException("Invalid string length in layer file.");
			return reader.ReadBytes(len);
		}
		
		private const uint RGL_MAGIC_BYTES = 0x1A4C4752;	// RGL\0x1A
		
		private const uint METADATA_MAGIC_BYTES = 0x4154454D;	// META
		private const uint METABLOCK_MAGIC_BYTES = 0x4B4C424D;	// MBLK
		
		private const ushort HIGHEST_VERSION_SUPPORTED = 0x0C01;
	}
}
