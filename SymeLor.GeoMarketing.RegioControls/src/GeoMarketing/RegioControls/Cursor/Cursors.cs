/*
 * Loads a fixed set of Windows Forms cursors from .cur resources embedded in the assembly and
 * releases them again. Load fills every public field and must run before any field is read, since
 * the fields are null until then. Dispose releases each field in turn and expects Load to have
 * completed. In this document MyResources creates the single shared instance, calls Load on first
 * use and calls Dispose once its load count returns to zero.
 */
using System.Windows.Forms;

using Shared = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls.Cursor
{
    using Cursor = System.Windows.Forms.Cursor;

    /// <summary>
    /// Not IDisposable, so its Dispose runs only on explicit calls such as the one in
    /// MyResources.Unload.
    /// </summary>
    internal class Cursors
    {
        /// <summary>
        /// Each public field is assigned only in Load, and Dispose dereferences it without a null
        /// test.
        /// </summary>
        public Cursor Zoom;
        public Cursor Pan;
        public Cursor AddRectangle;
        public Cursor AddMap;
        public Cursor AddPolygon;
        public Cursor AddPolyline;
        public Cursor AddSimpleLine;
        public Cursor AddText;
        public Cursor AddImage;
        public Cursor AddEllipse;
        public Cursor AddRoundRect;
        public Cursor CanMove;
        public Cursor Move;
        public Cursor Stretch;
        public Cursor AddPointToPoly;
        public Cursor DelPointFromPoly;
        public Cursor ShiftPointInPoly;
        public Cursor Pipette;
        public Cursor AddToOwner;
        public Cursor ReArrange;
        public Cursor Drag;
        public Cursor DragPlus;
        public Cursor DragMinus;
        public Cursor MoveLabel;
        public Cursor RotateLabel;
        public Cursor EditLegendText;
        public Cursor AddGeoPoint;
        public Cursor ShowDistance;
        public Cursor No;
        public Cursor PasteFormat;

        /// <summary>
        /// The Cursor(Type, string) constructor reads a manifest resource named from the type's
        /// namespace plus the given file name, so "Zoom.cur" resolves to
        /// SymeLor.GeoMarketing.RegioControls.Cursor.Zoom.cur. Renaming the namespace or a resource
        /// file breaks the lookup. A missing resource throws from that constructor and leaves the
        /// later fields unassigned.
        /// </summary>
        public void Load()
        {
            Zoom = new Cursor(this.GetType(), "Zoom.cur");
            Pan = new Cursor(this.GetType(), "Pan.cur");
            AddRectangle = new Cursor(this.GetType(), "AddRectangle.cur");
            AddMap = new Cursor(this.GetType(), "AddMap.cur");
            AddPolygon = new Cursor(this.GetType(), "AddPolygon.cur");
            AddPolyline = new Cursor(this.GetType(), "AddPolyline.cur");
            AddSimpleLine = new Cursor(this.GetType(), "AddSimpleLine.cur");
            AddText = new Cursor(this.GetType(), "AddText.cur");
            AddImage = new Cursor(this.GetType(), "AddImage.cur");
            AddEllipse = new Cursor(this.GetType(), "AddEllipse.cur");
            AddRoundRect = new Cursor(this.GetType(), "AddRoundRect.cur");
            CanMove = new Cursor(this.GetType(), "CanMove.cur");
            Move = new Cursor(this.GetType(), "Move.cur");
            Stretch = new Cursor(this.GetType(), "Stretch.cur");
            AddPointToPoly = new Cursor(this.GetType(), "AddPointToPoly.cur");
            DelPointFromPoly = new Cursor(this.GetType(), "DelPointFromPoly.cur");
            ShiftPointInPoly = new Cursor(this.GetType(), "ShiftPointInPoly.cur");
            Pipette = new Cursor(this.GetType(), "Pipette.cur");
            AddToOwner = new Cursor(this.GetType(), "AddToOwner.cur");
            ReArrange = new Cursor(this.GetType(), "ReArrange.cur");
            Drag = new Cursor(this.GetType(), "Drag.cur");
            DragPlus = new Cursor(this.GetType(), "DragPlus.cur");
            DragMinus = new Cursor(this.GetType(), "DragMinus.cur");
            MoveLabel = new Cursor(this.GetType(), "MoveLabel.cur");
            RotateLabel = new Cursor(this.GetType(), "RotateLabel.cur");
            EditLegendText = new Cursor(this.GetType(), "EditLegendText.cur");
            AddGeoPoint = new Cursor(this.GetType(), "AddGeoPoint.cur");
            ShowDistance = new Cursor(this.GetType(), "ShowDistance.cur");
            No = new Cursor(this.GetType(), "No.cur");
            PasteFormat = new Cursor(this.GetType(), "PasteFormat.cur");
        }

        /// <summary>
        /// Disposes in the same order as Load assigns. An unassigned field throws
        /// NullReferenceException, and the cursors after it stay undisposed.
        /// </summary>
        public void Dispose()
        {
            Zoom.Dispose();
            Pan.Dispose();
            AddRectangle.Dispose();
            AddMap.Dispose();
            AddPolygon.Dispose();
            AddPolyline.Dispose();
            AddSimpleLine.Dispose();
            AddText.Dispose();
            AddImage.Dispose();
            AddEllipse.Dispose();
            AddRoundRect.Dispose();
            CanMove.Dispose();
            Move.Dispose();
            Stretch.Dispose();
            AddPointToPoly.Dispose();
            DelPointFromPoly.Dispose();
            ShiftPointInPoly.Dispose();
            Pipette.Dispose();
            AddToOwner.Dispose();
            ReArrange.Dispose();
            Drag.Dispose();
            DragPlus.Dispose();
            DragMinus.Dispose();
            MoveLabel.Dispose();
            RotateLabel.Dispose();
            EditLegendText.Dispose();
            AddGeoPoint.Dispose();
            ShowDistance.Dispose();
            No.Dispose();
            PasteFormat.Dispose();
        }
    }
}
