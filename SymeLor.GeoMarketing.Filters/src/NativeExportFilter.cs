namespace SymeLor.GeoMarketing.Filters {
    using System;
    using System.IO;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;
    using System.Text;
    using System.Collections.Generic;

    /// <summary>
    /// This export filter supports RGO native format. 
    /// </summary>
    public class NativeExportFilter : IExportFilter {
        /// <summary>a fixed identifier for RGO native exports</summary>
        const UInt32 RGL_MAGIC_BYTES = 0x1A4C4752;
        /// <summary>a fixed 32 bit identifier for metadata block</summary>
        const UInt32 METADATA_MAGIC_BYTES = 0x4154454D;
        /// <summary>a fixed identifier for meta data</summary>
        const UInt32 METABLOCK_MAGIC_BYTES = 0x4B4C424D;

        /// <summary>
        /// Standard extension is .lay
        /// </summary>
        public string FileFilter {
            get { return @"*.lay"; }
        }

        /// <summary>
        /// All layers can be exported.
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public bool CanExport(ILayer layer) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// All layers can be exported.
        /// </summary>
        /// <param name="mapLayer"></param>
        /// <returns></returns>
        public bool CanExport(IMapLayer mapLayer) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Are hierarchies supported?
        /// </summary>
        /// <returns></returns>
        public bool SupportsHierarchies {
            get {
                return true;
            }
		}

		/// <summary>
		/// This is the default export filter
		/// </summary>
		public bool IsDefault {
			get {
				return true;
			}
		}

		/// <summary>
		/// This export supports streams
		/// </summary>
		public bool SupportsStreams {
			get {
				return true;
			}
		}

		/// <summary>
		/// This export filter supports logical names
		/// </summary>
		public bool SupportsLogicalNames {
			get {
				return true;
			}
		}
			
        /// <summary>
        /// Exports to a file
        /// </summary>
        /// <param name="layer">layer to export from</param>
        /// <param name="filename">file to export to</param>
        /// <param name="backend">backend of the correct project</param>
        /// <param name="project">project of the layer</param>
        /// <param name="outerProgress">progress bar to report progress to</param>
        public void Export(ILayer layer, String filename, IBackend backend, IProject project,
                           Progress outerProgress, bool withOwners, string logicalName) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                throw new NotSupportedException();
            }

            try {
                using(FileStream stream = new FileStream(filename, FileMode.Create)) {
                    // The file is created or truncated here; if the inner export is cancelled, the
                    // partly written file is deleted and the cancellation is rethrown.
                    Export(layer, stream, backend, project, outerProgress, withOwners, logicalName);
                }
            }
            catch (TransactionCancelledException) {
                File.Delete(filename);
                throw;
            }
        }

        /// <summary>
        /// Exports to a stream.
        /// </summary>
        /// <param name="layer">layer to export from</param>
        /// <param name="stream">stream to export to</param>
        /// <param name="backend">backend of the correct project</param>
        /// <param name="outerProgress">progress bar to report progress to</param>
        public void Export(ILayer layer, Stream stream, IBackend backend, IProject project, Progress outerProgress,
                           bool withOwners, string logicalName) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                throw new NotSupportedException();
            }
			ExportLicensed(layer, stream, backend, project, outerProgress, withOwners, logicalName);
        }

        private void ExportLicensed(ILayer layer, Stream stream, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName) {

            long offsetPos = WriteHeader(stream, layer, ref logicalName);

            List<IProjectMember> exported = new List<IProjectMember>();
            using(var gz = new GZipWriteStream(stream)) {
                // Legacy: no metadata
                layer.Internal_ExportTo(gz, null, null, withOwners, logicalName, exported);
                layer.Project.ExportRelations(exported, gz);
                // The 0xFF byte terminates the compressed body after layer data and relations.
                gz.WriteByte(0xFF); // end of stream token
            }
            WriteMetadataBlock(stream, offsetPos, exported, project);
        }

        /// <summary>
        /// Writes the file header (producer, minimum version, type, logical name, the layer's
        /// metadata) and reserves the 12 bytes of the metadata block pointer; gives their position.
        /// </summary>
        private static long WriteHeader(Stream stream, ILayer layer, ref string logicalName) {
            // The close blocker keeps the caller's stream open when this writer is disposed, so
            // the compressed body can follow on the same stream.
            using(BinaryWriter wr = new BinaryWriter(new StreamCloseBlocker(stream))) {
                wr.Write(RGL_MAGIC_BYTES); // to identify RGO as the producer
                wr.Write(layer.GetMinimumVersion(true)); // minimum version for this file
                wr.Write((UInt16)0); // Zero terminated UTF Strings, 'RGL!', no host
                wr.Write((byte)layer.Type); // Type
                wr.Write(layer.Segmented);

                // A null logical name falls back to the layer name; longer names are cut to 64
                // characters, so the UTF-16 bytes never exceed 128.
                if (logicalName == null) {
                    logicalName = layer.Name;
                }
                if (logicalName.Length > 64) {
                    logicalName = logicalName.Substring(0, 64);
                }

                var name = Encoding.Unicode.GetBytes(logicalName);
                wr.Write(name);
                // Pads the name field to a fixed 130 bytes: up to 128 bytes of UTF-16 text plus a
                // two-byte zero terminator. A 10-character name gives 20 bytes followed by 110
                // zero bytes.
                for (int i = name.Length; i < 128 + 2; i++) {
                    wr.Write((byte)0); // name and zero terminator
                }

                // The 12 bytes are reserved for the metadata block pointer written at the end of
                // the header. Non-empty layer metadata adds its 4-byte magic plus its state size.
                var metaSize = 12;
                IMetadataDictionary metadata = (IMetadataDictionary)layer.Metadata;
                if (!metadata.Empty) {
                    metaSize += 4 + metadata.GetStateSize();
                }
                // 160 plus the header metadata size is written as the offset; with empty metadata
                // and the 12-byte reservation this is 172.
                wr.Write(160 + metaSize); // meta offset

                var box = new RGX_BoundingBox(layer.BoundingBox);
                box.WriteTo(wr);

                // The magic and layer metadata are written only when the layer metadata is
                // non-empty, matching the size added above.
                if (metaSize > 12) {
                    wr.Write(METADATA_MAGIC_BYTES);
                    metadata.WriteState(wr);
                }

                // The real value will be written after export
                long offsetPos = wr.BaseStream.Position;
                wr.Write(new byte[12]);
                wr.Flush();
                return offsetPos;
            }
        }

        private void WriteMetadataBlock(Stream stream, long offsetPos, List<IProjectMember> exported, IProject project) {
            // remove all without metadata
            for(int i = exported.Count - 1; i >= 0; i--) {
                if (!exported[i].HasMetadata) {
                    exported.RemoveAt(i);
                }
            }
            // Without any exported member carrying metadata, the reserved bytes stay zero and no
            // metadata block follows.
            if (exported.Count == 0) {
                return;
            }

            // go back to the offset position
            long afterPos = stream.Position;
            // Rewinding requires a seekable stream; the 12 reserved bytes receive the 4-byte magic
            // and the 8-byte position where the metadata block starts.
            stream.Position = offsetPos;

            // write now the correct value
            using(var wr = new BinaryWriter(new StreamCloseBlocker(stream))) {
                wr.Write(METABLOCK_MAGIC_BYTES);
                wr.Write(afterPos);
                wr.Flush();
            }

            // continue at old position
            stream.Position = afterPos;

            // now write the data
            using(var gz = new GZipWriteStream(stream)) {
                // Metadata for the remaining members is appended as a second compressed block
                // starting at the position stored above.
                project.WriteMetadataToStream(gz, exported);
            }
        }

        /// <summary>
        /// Exports to a file.
        /// </summary>
        /// <param name="mapLayer">layer to export from</param>
        /// <param name="filename">file to export to</param>
        /// <param name="backend">backend of the correct project</param>
        /// <param name="project">project of the map layer</param>
        /// <param name="outerProgress">progress bar to report progress to</param>
        public void Export(IMapLayer mapLayer, String filename, IBackend backend, IProject project, Progress outerProgress,
                           string logicalName) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                throw new NotSupportedException();
            }

            try {
                // A cancelled export removes the partial file before the exception propagates.
                using(FileStream stream = new FileStream(filename, FileMode.Create)) {
                    Export(mapLayer, stream, backend, project, outerProgress, logicalName);
                }
            }
            catch (TransactionCancelledException) {
                File.Delete(filename);
                throw;
            }
        }

        /// <summary>
        /// Exports to a stream.
        /// </summary>
        /// <param name="mapLayer">layer to export from</param>
        /// <param name="stream">stream to export to</param>
        /// <param name="backend">backend of the correct project</param>
        /// <param name="project">project of the map layer</param>
        /// <param name="outerProgress">progress bar to report progress to</param>
        public void Export(IMapLayer mapLayer, Stream stream, IBackend backend, IProject project, 
                           Progress outerProgress, string logicalName) {
			if (!FeatureManager.SupportsFeature("LayExport")) {
                throw new NotSupportedException();
            }
			ExportMapLayerLicensed(mapLayer, stream, backend, project, outerProgress, logicalName);
        }

        private void ExportMapLayerLicensed(IMapLayer mapLayer, Stream stream, IBackend backend, IProject project, Progress outerProgress, string logicalName) {

            // We ignore the maplayer and act as if the real layer was selected
            ILayer layer = mapLayer.Layer;
            long offsetPos = WriteHeader(stream, layer, ref logicalName);

            List<IProjectMember> exported = new List<IProjectMember>();
            using(var gz = new GZipWriteStream(stream)) {
                // Legacy: no metadata
                layer.Internal_ExportTo(gz, null, mapLayer, false, logicalName, exported);
                layer.Project.ExportRelations(exported, gz);
                gz.WriteByte(0xFF); // end of stream token
            }
            WriteMetadataBlock(stream, offsetPos, exported, project);
        }

        /// <summary>
        /// Name of the filter
        /// </summary>
        public string Name {
            get {
                return StringManager.GetString("Filter_Native");
            }
        }
    }
}
