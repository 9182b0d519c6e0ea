using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend {
	public partial class Layer : ProjectMember, SymeLor.GeoMarketing.Interfaces.ILayer, SymeLor.GeoMarketing.Interfaces.IProjectMember {
		public void Create2DHistogram(uint[,] classes, SymeLor.GeoMarketing.Interfaces.IColumn colX, SymeLor.GeoMarketing.Interfaces.IColumn colY, SymeLor.GeoMarketing.Interfaces.IMapLayer mapLayer, out decimal minValueX, out decimal minValueY, out decimal maxValueX, out decimal maxValueY) {
            if (_disposed) {
                throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            // Read-only work still runs inside a transaction; a failure rolls back before
            // rethrowing, and the finally then commits in both cases.
            Transaction transaction = this.StartAndGetTransaction(null);
            try {
                try {
					Column column = (Column)colX;
					Column column2 = (Column)colY;
                    this.ReadLock(transaction);
                    minValueX = column.Minimum;
                    minValueY = column2.Minimum;
                    maxValueX = column.Maximum;
                    maxValueY = column2.Maximum;
                    // Every class is reset first, so counts from an earlier call never carry over.
                    int length = classes.GetLength(0);
                    int length2 = classes.GetLength(1);
                    for (int i = 0; i < length; i++) {
                        for (int j = 0; j < length2; j++) {
                            classes[i, j] = 0u;
                        }
                    }
                    MapLayer mapLayer2 = (MapLayer)mapLayer;
                    if (mapLayer != null) {
                        // Seeds the running min with decimal.MaxValue and the max with
                        // decimal.MinValue, so the first visible non-null value replaces both;
                        // bounds then cover only visible objects instead of the whole column.
                        minValueX = new decimal(-1, -1, -1, false, 0);
                        minValueY = new decimal(-1, -1, -1, false, 0);
                        maxValueX = new decimal(-1, -1, -1, true, 0);
                        maxValueY = new decimal(-1, -1, -1, true, 0);
						int k = 0;
                        while (k < this.PhysicalObjectCount_Impl) {
                            if (!this.IsDeletedOrGrouped_Impl(k) && mapLayer2.IsObjectVisible_Impl(k)) {
                                if (!column.IsNullable_Impl || !column.IsNull_Impl(k)) {
                                    decimal valueAsDecimal = column.GetValueAsDecimal(k);
                                    minValueX = System.Math.Min(minValueX, valueAsDecimal);
                                    maxValueX = System.Math.Max(maxValueX, valueAsDecimal);
                                }
                                if (!column2.IsNullable_Impl || !column2.IsNull_Impl(k)) {
                                    decimal valueAsDecimal2 = column2.GetValueAsDecimal(k);
                                    minValueY = System.Math.Min(minValueY, valueAsDecimal2);
                                    maxValueY = System.Math.Max(maxValueY, valueAsDecimal2);
                                }
                            }
                            k++;
                        }
                        // If no visible object had a non-null X (or Y), min stays above max; the
                        // method returns with every class at zero and the out values left at those
                        // extremes.
                        if (minValueX > maxValueX) {
                            return;
                        }
                        if (minValueY > maxValueY) {
                            return;
                        }
                    }
                    // Bin width per axis, e.g. range 0..100 over 10 classes gives 10, so a value
                    // of 35 lands in class 3.
                    decimal d = (maxValueX - minValueX) / (decimal)length;
                    // All values equal gives zero width; widening the range by one on each side
                    // keeps the division valid, e.g. 5..5 with 4 classes becomes 4..6 with width
                    // 0.5.
                    if (d == 0m) {
                        d = 2.0m / (decimal)length;
                        minValueX -= 1.0m;
                        maxValueX += 1.0m;
                    }
                    decimal d2 = (maxValueY - minValueY) / (decimal)length2;
                    if (d2 == 0m) {
                        d2 = 2.0m / (decimal)length2;
                        minValueY -= 1.0m;
                        maxValueY += 1.0m;
                    }
                    for (int l = 0; l < this.PhysicalObjectCount_Impl; l++) {
                        if (!this.IsDeletedOrGrouped_Impl(l)) {
                            if (!column.IsNullable_Impl || !column.IsNull_Impl(l)) {
                                if (!column2.IsNullable_Impl || !column2.IsNull_Impl(l)) {
                                    if (mapLayer2 == null || mapLayer2.IsObjectVisible_Impl(l)) {
                                        decimal valueAsDecimal3 = column.GetValueAsDecimal(l);
                                        // Truncation toward zero puts the maximum itself at index
                                        // length, so the clamp below folds it into the last class;
                                        // values below min clamp to class 0.
                                        int num = (int)((valueAsDecimal3 - minValueX) / d);
                                        if (num < 0) {
                                            num = 0;
                                        }
                                        if (num >= length) {
                                            num = length - 1;
                                        }
                                        decimal valueAsDecimal4 = column2.GetValueAsDecimal(l);
                                        int num2 = (int)((valueAsDecimal4 - minValueY) / d2);
                                        if (num2 < 0) {
                                            num2 = 0;
                                        }
                                        if (num2 >= length2) {
                                            num2 = length2 - 1;
                                        }
                                        // The counter wraps instead of throwing if a single class
                                        // exceeds uint.MaxValue.
                                        unchecked {
                                            ref uint reference = ref classes[num, num2];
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
			// The first byte is the number of layer records, so at most 255; the first record is
			// the root layer and each later one hangs off a column popped from the stack.
			int num = stream.ReadByte();
			Layer layer = null;
			System.Collections.Generic.Stack<Column> stack = new System.Collections.Generic.Stack<Column>();
			for (int i = 0; i < num; i++) {
				if (progressCallback != null && progressCallback()) {
					throw new SymeLor.GeoMarketing.Shared.TransactionCancelledException();
				}
				byte[] array = new byte[4];
				Backend.ReadComplete(stream, array, 0, 4);
				int num2 = System.BitConverter.ToInt32(array, 0);
				// The low seven bits give the layer type; the high bit selects a length-prefixed
				// UTF-8 name instead of a fixed 130-byte UTF-16 field.
				byte b = (byte)stream.ReadByte();
				SymeLor.GeoMarketing.Shared.LayerType layerType = (SymeLor.GeoMarketing.Shared.LayerType)(b & 127);
				bool useUtf8 = b >= 128;
				string text;
				if (useUtf8) {
					Backend.ReadComplete(stream, array, 0, 4);
					int num3 = System.BitConverter.ToInt32(array, 0);
					Layer.CheckAvailableLength(stream, num3);
					byte[] array2 = new byte[num3];
					Backend.ReadComplete(stream, array2, 0, array2.Length);
					text = System.Text.Encoding.UTF8.GetString(array2);
				}
				else {
					byte[] array3 = new byte[130];
					Backend.ReadComplete(stream, array3, 0, 130);
					string text2 = System.Text.Encoding.Unicode.GetString(array3);
					// The fixed UTF-16 field is zero-padded, so the name ends at the first NUL.
					int num4 = text2.IndexOf('\0');
					if (num4 >= 0) {
						text2 = text2.Substring(0, num4);
					}
					text = text2;
				}
				byte[] array4 = new byte[8];
				Backend.ReadComplete(stream, array4, 0, 8);
				long num5 = System.BitConverter.ToInt64(array4, 0);
				// The stored block size includes the block header, which is not in the stream;
				// only the remainder is checked and imported.
				Layer.CheckAvailableLength(stream, num5 - sizeof(RGX_BlockHeader));
				int num6 = project.CreateMemberKey();
				// Old keys map to freshly created ones so that references read later in the stream
				// can be rewritten.
				keyRewriteTable[num2] = num6;
				long blockIndex = project.AllocateBlock(num6, num5);
				project.BlockImport(stream, blockIndex, num5 - sizeof(RGX_BlockHeader), SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, num6), useUtf8);
				if (i == 0) {
					Layer layer2 = project.AddLayer(text, layerType, num6, blockIndex, targetFolder, stream, keyRewriteTable, progressCallback, useUtf8, stack);
					// Members are registered under their original key, not the rewritten one.
					loadedMembers[SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, num2)] = layer2;
					layer = layer2;
				}
				else {
					// AddLayer pushes columns onto the shared stack; each nested record must match
					// the most recently pushed column, so record order in the stream is
					// significant.
					Column column = stack.Pop();
					Layer layer3 = project.AddLayer(text, layerType, num6, blockIndex, column, stream, keyRewriteTable, progressCallback, useUtf8, stack);
					loadedMembers[SymeLor.GeoMarketing.Shared.Tools.CreateResourceKey(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer, num2)] = layer3;
				}
			}
			// Runs only after every record is loaded, so alternative owner columns whose owner
			// layer appeared later are not removed too early; with zero records layer is still
			// null here.
			layer.CleanInvalidAlternativeOwnerColumns();
			layer.Save();
		}
		private static void CheckAvailableLength(System.IO.Stream stream, long length) {
			// A negative length is always rejected; the upper bound can only be checked on
			// seekable streams.
			if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position)) {
				throw new System.IO.InvalidDataException("Invalid length in project stream.");
			}
		}
		/// <summary>
		/// Removes alternative owner columns whose owner layer is missing, then recurses into the
		/// owner layer and all alternative owner layers.
		/// </summary>
		private void CleanInvalidAlternativeOwnerColumns() {
			this.LoadExtendedData(false);
			// Iterates over a copy because matching columns are removed from the list during the
			// loop.
			Column[] array = this._columns.ToArray();
			foreach (Column column in array) {
				if (column.IsAlternativeOwnerColumn && column.OwnerLayer == null) {
					this._columns.Remove(column);
					column.DeleteData();
					column.Dispose();
				}
			}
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
					ObjectOrderDictionary objectOrderDictionary = (ObjectOrderDictionary)exportedKeys;
					// Without a caller-supplied dictionary a temporary one is created and disposed
					// here; a supplied one is left to the caller.
					if (objectOrderDictionary == null) {
						objectOrderDictionary = new ObjectOrderDictionary(Backend.CacheManager);
						flag = true;
					}
					try {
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
