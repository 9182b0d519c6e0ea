/*
 * Tests rules of Shared outside geometry. Progress objects link parent and child levels, and
 * cancelling spreads across them. The feature and licence checks refuse here, gzip sections follow
 * each other in one stream and read back one by one, and resource and folder keys carry type and
 * number. Also checked are dropped folders, spreadsheet-style column codes, stretching and
 * shifting of layout boxes within a limit, message parameter packing, alignment byte codes,
 * PlzCityCombi equality and ProjectFileException messages.
 */
using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.SharedCore
{
    /// <summary>
    /// The non-geometric rules of Shared that the jobs rest on: progress levels and cancelling,
    /// the licence check, the gzip sections of native layers and autosave files, member keys of
    /// the project file, column codes of formulas and stretching layout elements.
    /// </summary>
    public class SharedCoreTests
    {
        [Fact]
        public void Progress_ChildrenFormLevelsAndCancelAllReachesEveryLevel()
        {
            Progress root = new Progress("Progress_ImportTemplates", 1, 3, 1, true);
            Progress child = root.CreateChild("Progress_Import", 0, 10);
            // Made with false, the grandchild cannot be cancelled, while the child made without
            // the flag can.
            Progress grandChild = child.CreateChild("Progress_Read", 0, 5, false);

            Assert.True(root.IsRoot && !child.IsRoot);
            // Levels count from 0 at the root.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { root.Level, child.Level, grandChild.Level });
            // MaxLevelCount is the deepest level in the chain: 2 with a grandchild, 1 with only a
            // child.
            Assert.Equal(2, grandChild.MaxLevelCount);
            Assert.Same(child, root.Child);
            Assert.Same(root, child.Parent);
            Assert.True(child.CanCancel);
            Assert.False(grandChild.CanCancel);

            // CancelAll from the deepest level marks every level up to the root, the uncancellable
            // one included.
            grandChild.CancelAll();
            Assert.True(root.Cancelled && child.Cancelled && grandChild.Cancelled);
        }

        [Fact]
        public void Progress_CancelledParentCancelsItsChildren()
        {
            Progress root = new Progress("Progress_CalcRoutes", 0, 4);
            Progress child = root.CreateChild("Progress_Route", 0, 4);
            Assert.Equal(1, root.MaxLevelCount);
            Assert.False(child.Cancelled);
            // Cancelling the parent is seen by the child, which was not set itself.
            root.Cancelled = true;
            Assert.True(child.Cancelled);
        }

        [Fact]
        public void FeatureManager_RefusesEveryFeature()
        {
            // Every feature is refused, Any included, and neither a null path nor an empty file
            // gives a valid licence.
            Assert.False(FeatureManager.SupportsFeature(FeatureNames.District));
            Assert.False(FeatureManager.SupportsFeature(FeatureNames.Any));
            LicenseData license = LicenseManager.CheckLicense(null);
            Assert.NotEqual(LicenseStatus.Known_Valid, license.Status);
            string file = Path.GetTempFileName();
            Assert.NotEqual(LicenseStatus.Known_Valid, LicenseManager.CheckLicense(file).Status);
            File.Delete(file);
        }

        [Fact]
        public void GZipSections_FollowEachOtherInOneStreamAndReadBack()
        {
            MemoryStream stream = new MemoryStream();
            // StreamCloseBlocker keeps the writer's dispose from closing the memory stream, as
            // CanWrite shows.
            using (BinaryWriter writer = new BinaryWriter(new StreamCloseBlocker(stream)))
                writer.Write(42);
            Assert.True(stream.CanWrite);
            // The first section starts at position 4, right after the four bytes of the int 42.
            using (GZipWriteStream gz = new GZipWriteStream(stream))
                gz.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // The second section starts where disposing the first left the position.
            long second = stream.Position;
            using (GZipWriteStream gz = new GZipWriteStream(stream))
                gz.WriteByte(0xFF);

            // Reading from position 4 decompresses only the first section's three bytes.
            stream.Position = 4;
            byte[] first = new byte[3];
            using (GZipReadStream gz = new GZipReadStream(stream))
                Assert.Equal(3, gz.Read(first, 0, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, first);
            stream.Position = second;
            using (GZipReadStream gz = new GZipReadStream(stream))
                Assert.Equal(0xFF, gz.ReadByte());
        }

        [Fact]
        public void ResourceKeys_CarryTypeAndNumber()
        {
            // A key carries its type and number, and both read back.
            string layer = Tools.CreateResourceKey(ProjectResourceType.Layer, 17);
            Assert.Equal(ProjectResourceType.Layer, Tools.GetResourceTypeOfKey(layer));
            Assert.Equal(17, Tools.GetIntKey(layer));
            Assert.StartsWith(Tools.GetKeyPrefix(ProjectResourceType.Layer), layer);
            // The same number under another type gives a different key.
            Assert.NotEqual(layer, Tools.CreateResourceKey(ProjectResourceType.Layout, 17));

            // A folder key reports type Folder and keeps the type of its contents apart; its
            // negative number is kept.
            string folder = Tools.CreateFolderKey(ProjectResourceType.Layout, -5);
            Assert.Equal(ProjectResourceType.Folder, Tools.GetResourceTypeOfKey(folder));
            Assert.Equal(ProjectResourceType.Layout, Tools.GetResourceTypeOfFolderKey(folder));
            Assert.Equal(-5, Tools.GetIntKey(folder));
            // A root folder key carries the number 0.
            Assert.Equal(0, Tools.GetIntKey(Tools.CreateRootFolderKey(ProjectResourceType.Layer)));
            // A key that is not a folder's has the folder type Unknown.
            Assert.Equal(ProjectResourceType.Unknown, Tools.GetResourceTypeOfFolderKey(layer));
        }

        [Fact]
        public void DroppedFolder_StandsForItsFilesAndNamesTheProjectFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drop-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.lay"), "a");
            string folder;
            // A dropped folder yields the files inside it, and the out value names the folder.
            string[] files = Tools.GetDroppedFiles(new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.FileDrop, new[] { dir }), out folder);
            Assert.Equal(new[] { Path.Combine(dir, "a.lay") }, files);
            Assert.Equal(Path.GetFileName(dir), folder);
            // A drop without files gives an empty array and a null folder name.
            Assert.Empty(Tools.GetDroppedFiles(new System.Windows.Forms.DataObject(), out folder));
            Assert.Null(folder);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ColumnCodes_RunLikeSpreadsheetColumns()
        {
            Assert.Equal("A", Tools.ColumnIndexToCode(0));
            Assert.Equal("Z", Tools.ColumnIndexToCode(25));
            // The codes count in base 26 with no zero digit: 26 is 1 * 26 + 0, which gives "A"
            // then "A".
            Assert.Equal("AA", Tools.ColumnIndexToCode(26));
            for (int i = 0; i < 800; i += 7)
                Assert.Equal(i, Tools.ColumnCodeToIndex(Tools.ColumnIndexToCode(i)));
            // A code with a digit in it gives -1.
            Assert.Equal(-1, Tools.ColumnCodeToIndex("A1"));
        }

        [Fact]
        public void StretchPolygon_MovesTheHandleAndKeepsTheOppositeSide()
        {
            // Layout orientation: Top is the larger y. The upper right handle goes 50 right, 50 up.
            RECTANGLE box = new RECTANGLE(0, 100, 100, 0);
            Point[] points = Tools.RectangleToPolygon(box);
            // Moving the upper right handle by (50,50) takes right and top from 100 to 150, while
            // left and bottom stay at 0.
            Tools.StretchPolygon(StretchType.TopRight, new Vector(50, 50), points, box, false);
            Assert.Equal(new RECTANGLE(0, 150, 150, 0), Tools.CalcBoxL(points));

            points = Tools.RectangleToPolygon(box);
            // With the flag set, doubling the width from 100 to 200 also doubles the height, split
            // evenly: top goes to 150 and bottom to -50.
            Tools.StretchPolygon(StretchType.Right, new Vector(100, 0), points, box, true);
            Assert.Equal(new RECTANGLE(0, 150, 200, -50), Tools.CalcBoxL(points));
        }

        [Fact]
        public void StretchLimits_KeepTheMovedSideInsideTheLimit()
        {
            VectorF min, max;
            // The lower left corner may move until it meets the limit's far edges: left 10 goes
            // -10 to 0 or +90 to 100, and bottom 20 goes -20 to 0 or +80 to 100.
            Tools.GetStretchLimits(new RectF(10, 90, 50, 20), new RectF(0, 100, 100, 0), StretchType.BottomLeft, false, out min, out max);
            Assert.Equal(new[] { -10f, 90f, -20f, 80f }, new[] { min.x, max.x, min.y, max.y });
            // Shifting moves the whole box, so each way is bounded by the nearer side: left 10
            // gives -10, right 50 gives +50, bottom 20 gives -20 and top 90 gives +10.
            Tools.GetShiftLimits(new RectF(10, 90, 50, 20), new RectF(0, 100, 100, 0), out min, out max);
            Assert.Equal(new[] { -10f, 50f, -20f, 10f }, new[] { min.x, max.x, min.y, max.y });
        }

        [Fact]
        public void HuffFunctionsOfTheWizardAreThoseOfTheCalculation()
        {
            // Each pair of names compares equal.
            Assert.Equal(HuffFunctions.LinearDecreasing, HuffFunctions.Linear);
            Assert.Equal(HuffFunctions.ExponentialSquareDecreasing, HuffFunctions.SigmoidFunction);
            Assert.Equal(CalculationMethods.FixSharePotential, CalculationMethods.FixShare);
        }

        [Fact]
        public void MessageParameters_KeepTheSignOfCoordinates()
        {
            Point p = new Point(-3, 700);
            // Packing and unpacking keep the negative x, and HiWord reads 0xFF88 as signed, 65416
            // - 65536 = -120.
            Assert.Equal(p, WinTools.LParamToPoint(WinTools.PointToLParam(p)));
            Assert.Equal(-120, WinTools.HiWord(unchecked((int)0xFF880000)));
            // Red lands in the lowest byte.
            Assert.Equal(0x0000FF, WinTools.GetRGB(Color.Red));
        }

        [Fact]
        public void Alignments_SurviveTheByteCodeOfLabelRecords()
        {
            // Every ContentAlignment value comes back from its byte code.
            foreach (ContentAlignment a in Enum.GetValues(typeof(ContentAlignment)))
                Assert.Equal(a, Tools.FromByteCode(Tools.ToByteCode(a)));
        }

        [Fact]
        public void PlzCityCombis_AreEqualByTheirIndices()
        {
            // Equality goes by the three numbers only, so another name and a Quality do not
            // matter, while the second number changing from -1 to 2 does.
            PlzCityCombi a = new PlzCityCombi(4, -1, 9, "Ulm", "89073");
            PlzCityCombi b = new PlzCityCombi(4, -1, 9, "Ulm (Donau)", "89073") { Quality = 80 };
            Assert.Equal(a, b);
            Assert.NotEqual(a, new PlzCityCombi(4, 2, 9, "Ulm", "89073"));
        }

        [Fact]
        public void ProjectFileException_NamesItsReasonForTheStringTable()
        {
            // The message is the string-table key built from the reason's name.
            Assert.Equal("Err_ProjectFileException_SharingViolation", new ProjectFileException("a.rgx", ProjectFileExceptionReason.SharingViolation).Message);
            Assert.Equal(ProjectFileExceptionReason.VersionTooHigh, new ProjectFileException("a.rgx", 4, 5).Reason);
        }
    }
}
