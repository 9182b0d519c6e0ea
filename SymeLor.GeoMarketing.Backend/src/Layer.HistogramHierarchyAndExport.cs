/*
 * Builds a two-dimensional count histogram of two columns' values over a layer's live objects,
 * rebuilds a layer and its child layers from a serialized stream, prunes alternative-owner columns
 * that lost their owner, and routes layer export by layer type. The histogram and export methods
 * run inside a transaction from StartAndGetTransaction, take a read lock, roll back on an
 * exception and commit in a finally block. Loading assigns fresh member keys recorded in
 * keyRewriteTable, imports each block, attaches later layers to columns popped from a shared
 * stack, then cleans and saves the root layer.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend {
	public partial class Layer : ProjectMember, SymeLor.GeoMarketing.Interfaces.ILayer, SymeLor.GeoMarketing.Interfaces.IProjectMember {
		/// <summary>
		/// Both dimensions of classes must be non-zero, since the class widths divide by them. The
		/// out bounds are the value ranges the classes were spread over, widened by one on each
		/// side when a range is empty.
		/// </summary>
		public void Create2DHistogram(uint[,] classes, SymeLor.GeoMarketing.Interfaces.IColumn colX, SymeLor.GeoMarketing.Interfaces.IColumn colY, SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, out decimal minValueX, out decimal minValueY, out decimal maxValueX, out decimal maxValueY) {
            if (_disposed) {
                throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            // CommitTransaction in the finally block runs on every exit, including the early
            // returns and after the rollback in the catch block.
            Transaction transaction = this.StartAndGetTransaction(null);
            try {
                try {
					Column columnX = (Column)colX;
					Column columnY = (Column)colY;
                    this.ReadLock(transaction);
                    // Without a map layer these column-wide bounds are used as they stand; with
                    // one they are replaced by the bounds of the visible objects only.
                    minValueX = columnX.Minimum;
                    minValueY = columnY.Minimum;
                    maxValueX = columnX.Maximum;
                    maxValueY = columnY.Maximum;
                    int classCountX = classes.GetLength(0);
                    int classCountY = classes.GetLength(1);
                    for (int i = 0; i < classCountX; i++) {
                        for (int j = 0; j < classCountY; j++) {
                            // Clearing first means an early return still leaves a valid all-zero
                            // histogram.
                            classes[i, j] = 0u;
                        }
                    }
                    MapLayer mapLayer2 = (MapLayer)mapLayer;
                    if (mapLayer != null) {
                        // These are decimal.MaxValue for the minimums and decimal.MinValue for the
                        // maximums, so the first real value replaces each of them.
                        minValueX = new decimal(-1, -1, -1, false, 0);
                        minValueY = new decimal(-1, -1, -1, false, 0);
                        maxValueX = new decimal(-1, -1, -1, true, 0);
                        maxValueY = new decimal(-1, -1, -1, true, 0);
						int k = 0;
                        while (k < this.PhysicalObjectCount_Impl) {
                            // Each column is scanned on its own here, so an object whose Y is null
                            // still contributes its X value to the X bounds.
                            if (!this.IsDeletedOrGrouped_Impl(k) && mapLayer2.IsObjectVisible_Impl(k)) {
                                if (!columnX.IsNullable_Impl || !columnX.IsNull_Impl(k)) {
                                    decimal valueAsDecimal = columnX.GetValueAsDecimal(k);
                                    minValueX = System.Math.Min(minValueX, valueAsDecimal);
                                    maxValueX = System.Math.Max(maxValueX, valueAsDecimal);
                                }
                                if (!columnY.IsNullable_Impl || !columnY.IsNull_Impl(k)) {
                                    decimal valueAsDecimal2 = columnY.GetValueAsDecimal(k);
                                    minValueY = System.Math.Min(minValueY, valueAsDecimal2);
                                    maxValueY = System.Math.Max(maxValueY, valueAsDecimal2);
                                }
                            }
                            k++;
                        }
                        // Min greater than max means no visible object had a non-null value; the
                        // histogram stays empty and the out bounds keep the sentinel values.
                        if (minValueX > maxValueX) {
                            return;
                        }
                        if (minValueY > maxValueY) {
                            return;
                        }
                    }
                    // For min 0, max 10 and 5 classes the width is 2, so value 3 lands in class 1
                    // and value 10 gives 5, clamped to class 4.
                    decimal classWidthX = (maxValueX - minValueX) / (decimal)classCountX;
                    if (classWidthX == 0m) {
                        // An empty range is widened to two units around the single value: with min
                        // = max = 7 and 4 classes, the range becomes 6 to 8 with width 0.5, and 7
                        // falls in class 2.
                        classWidthX = 2.0m / (decimal)classCountX;
                        minValueX -= 1.0m;
                        maxValueX += 1.0m;
                    }
                    decimal classWidthY = (maxValueY - minValueY) / (decimal)classCountY;
                    if (classWidthY == 0m) {
                        classWidthY = 2.0m / (decimal)classCountY;
                        minValueY -= 1.0m;
                        maxValueY += 1.0m;
                    }
                    for (int l = 0; l < this.PhysicalObjectCount_Impl; l++) {
                        if (!this.IsDeletedOrGrouped_Impl(l)) {
                            if (!columnX.IsNullable_Impl || !columnX.IsNull_Impl(l)) {
                                if (!columnY.IsNullable_Impl || !columnY.IsNull_Impl(l)) {
                                    // Only objects with non-null values in both columns are
                                    // counted, and only visible ones when a map layer is given.
                                    if (mapLayer2 == null || mapLayer2.IsObjectVisible_Impl(l)) {
                                        decimal valueX = columnX.GetValueAsDecimal(l);
                                        // Truncation toward zero puts the maximum itself at index
                                        // classCountX, so the clamp below folds it into the last class;
                                        // values below min clamp to class 0.
                                        int classX = (int)((valueX - minValueX) / classWidthX);
                                        if (classX < 0) {
                                            classX = 0;
                                        }
                                        if (classX >= classCountX) {
                                            classX = classCountX - 1;
                                        }
                                        decimal valueY = columnY.GetValueAsDecimal(l);
                                        int classY = (int)((valueY - minValueY) / classWidthY);
                                        if (classY < 0) {
                                            classY = 0;
                                        }
                                        if (classY >= classCountY) {
                                            classY = classCountY - 1;
                                        }
                                        // The increment is unchecked, so a count already at
                                        // uint.MaxValue wraps to zero instead of throwing.
                                        unchecked {
                                            ref uint reference = ref classes[classX, classY];
                                            uint num3 = reference;
                                            reference = num3 + 1u;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } catch {
                    this.RollbackTransaction();
                    throw;
                }
            } finally {
                this.CommitTransaction();
            }
        }
		internal unsafe static void LoadHierarchyFromStream(System.Collections.Generic.Dictionary<string, IProjectMember> loadedMembers, System.IO.Stream stream, ProgressUpdateCallback progressCallback, IProjectFolder targetFolder, Project project, System.Collections.Generic.Dictionary<int, int> keyRewriteTable) {
			// The record count is a single byte, so one stream holds at most 255 layer records;
			// the first record is the root layer.
			int recordCount = stream.ReadByte();
			Layer layer = null;
			System.Collections.Generic.Stack<Column> stack = new System.Collections.Generic.Stack<Column>();
			for (int i = 0; i < recordCount; i++) {
				if (progressCallback != null && progressCallback()) {
					throw new SymeLor.GeoMarketing.Shared.TransactionCancelledException();
				}
				byte[] array = new byte[4];
				Backend.ReadComplete(stream, array, 0, 4);
				// BitConverter reads in the machine's byte order.
				int oldKey = System.BitConverter.ToInt32(array, 0);
				byte b = (byte)stream.ReadByte();
				// The low seven bits hold the layer type and the high bit selects the name format
				// and is also passed on as useUtf8 for the block import and layer creation.
				SymeLor.GeoMarketing.Shared.LayerType layerType = (SymeLor.GeoMarketing.Shared.LayerType)(b & 127);
				bool useUtf8 = b >= 128;
				string text;
				if (useUtf8) {
					Backend.ReadComplete(stream, array, 0, 4);
					int nameLength = System.BitConverter.ToInt32(array, 0);
					Layer.CheckAvailableLength(stream, nameLength);
					byte[] nameBytes = new byte[nameLength];
					Backend.ReadComplete(stream, nameBytes, 0, nameBytes.Length);
					text = System.Text.Encoding.UTF8.GetString(nameBytes);
				}
				else {
					// The legacy name is a fixed 130-byte UTF-16 field, 65 characters, cut at the
					// first NUL character.
					byte[] nameField = new byte[130];
					Backend.ReadComplete(stream, nameField, 0, 130);
					string paddedName = System.Text.Encoding.Unicode.GetString(nameField);
					int nulIndex = paddedName.IndexOf('\0');
					if (nulIndex >= 0) {
						paddedName = paddedName.Substring(0, nulIndex);
					}
					text = paddedName;
				}
				byte[] sizeBytes = new byte[8];
				Backend.ReadComplete(stream, sizeBytes, 0, 8);
				long blockSize = System.BitConverter.ToInt64(sizeBytes, 0);
				// The stored block size includes an RGX_BlockHeader that is not in the stream, so
				// only the remainder is checked and imported; sizeof on that struct is why the
				// method is unsafe.
				Layer.CheckAvailableLength(stream, blockSize - sizeof(RGX_BlockHeader));
				int newKey = project.CreateMemberKey();
				// Later layers in the stream are remapped through this table; a repeated old key
				// keeps only the last new key.
				keyRewriteTable[oldKey] = newKey;
				long blockIndex = project.AllocateBlock(newKey, blockSize);
				project.BlockImport(stream, blockIndex, blockSize - sizeof(RGX_BlockHeader), SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, newKey), useUtf8);
				if (i == 0) {
					Layer rootLayer = project.AddLayer(text, layerType, newKey, blockIndex, targetFolder, stream, keyRewriteTable, progressCallback, useUtf8, stack);
					// The loaded member is registered under its old key so references from the
					// stream still find it.
					loadedMembers[SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, oldKey)] = rootLayer;
					layer = rootLayer;
				}
				else {
					// Each AddLayer call receives the stack, and every record after the first
					// takes its owning column from the top, so records must follow the order in
					// which columns are left on the stack; Pop throws InvalidOperationException if
					// it is empty.
					Column column = stack.Pop();
					Layer childLayer = project.AddLayer(text, layerType, newKey, blockIndex, column, stream, keyRewriteTable, progressCallback, useUtf8, stack);
					loadedMembers[SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, oldKey)] = childLayer;
				}
			}
			// Cleaning starts at the root and walks owner and alternative owner layers before the
			// root is saved.
			layer.CleanInvalidAlternativeOwnerColumns();
			layer.Save();
		}
		private static void CheckAvailableLength(System.IO.Stream stream, long length) {
			// Negative lengths are always rejected; the remaining-bytes bound applies only to
			// seekable streams, for example Length 100 at Position 90 rejects a length of 20.
			if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position)) {
				throw new System.IO.InvalidDataException("Invalid length in project stream.");
			}
		}
		private void CleanInvalidAlternativeOwnerColumns() {
			this.LoadExtendedData(false);
			// Iterating a snapshot lets the loop remove entries from _columns.
			Column[] array = this._columns.ToArray();
			foreach (Column column in array) {
				// An alternative-owner column with no owning layer is removed, its stored data
				// deleted and the column disposed.
				if (column.IsAlternativeOwnerColumn && column.OwnerLayer == null) {
					this._columns.Remove(column);
					column.DeleteData();
					column.Dispose();
				}
			}
			// The cleanup then repeats on the owner layer and on every alternative owner layer.
			if (this.OwnerLayer != null) {
				((Layer)this.OwnerLayer).CleanInvalidAlternativeOwnerColumns();
			}
			foreach (Layer item in (System.Collections.IEnumerable)this.AlternativeOwnerLayers) {
				item.CleanInvalidAlternativeOwnerColumns();
			}
		}
		public void Internal_ExportTo(System.IO.Stream destination, object exportedKeys, SymeLor.GeoMarketing.Interfaces.IMapLayer formatFrom, bool withOwners, string logicalName, System.Collections.Generic.List<SymeLor.GeoMarketing.Interfaces.IProjectMember> exportedMembers) {
			if (this._disposed) {
				throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction transaction = this.StartAndGetTransaction(null);
			try {
				try {
					this.ReadLock(transaction);
					if (!this._extendedDataCached) {
						this.LoadExtendedData();
					}
					bool flag = false;
					// The caller passes its own ObjectOrderDictionary as object; only a dictionary
					// created here is disposed here, so a caller's dictionary stays usable across
					// several exports.
					ObjectOrderDictionary objectOrderDictionary = (ObjectOrderDictionary)exportedKeys;
					if (objectOrderDictionary == null) {
						objectOrderDictionary = new ObjectOrderDictionary(Backend.CacheManager);
						flag = true;
					}
					try {
						// Object layers use the object export and every other layer type uses the
						// geo export; formatFrom must be a MapLayer or null for the cast to
						// succeed.
						if (this._layerType == SymeLor.GeoMarketing.Shared.LayerType.ObjectLayer) {
							this.ExportObjectLayer_Impl(destination, objectOrderDictionary, (MapLayer)formatFrom, withOwners, logicalName, exportedMembers, transaction);
						}
						else {
							this.ExportGeoLayer_Impl(destination, objectOrderDictionary, (MapLayer)formatFrom, withOwners, logicalName, exportedMembers, transaction);
						}
					}
					finally {
						if (flag) {
							objectOrderDictionary.Dispose();
						}
					}
				}
				catch {
					this.RollbackTransaction();
					throw;
				}
			}
			finally {
				this.CommitTransaction();
			}
		}
	}
}
