/*
 * Holds renderer settings as serializable field bags: a column, category or value lists, brush,
 * pen and symbol descriptions, and legend options. Each constructor fills every array with an
 * empty one and sets the legend defaults. Each DeepClone builds a fresh instance and copies every
 * field into it. Clones turn null arrays into empty arrays and null titles into empty strings.
 * Pens are copied element by element through PenDescription.Clone, while the other arrays get
 * Array.Clone, a shallow copy that shares the same elements when they are reference types.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces {
	[Serializable()]
	public class CategoryRendererData {
		public int ColumnID;
		public BoundInclusionMode BoundInclusionMode;
		public CategoryRange[] Categories;
		public BrushDescription[] Brushes;
		public PenDescription[] Pens;
		public SymbolDescription[] Symbols;
		
		public string LegendTitle;
		public string LegendSubtitle;
		public bool AdjustLegendAutomatically;
		public bool ShowLegendObjectCounts;
		public int LegendColumns;
		public string[] CategoryCaptions;
		public bool DrawObjects;
		public bool DrawTransparent;
		public bool UseIndividualLineWidths;
		public SizeStagger SizeStagger;

		/// <summary>
		/// ColumnID starts at -1 and LegendColumns at 1; arrays start empty rather than null.
		/// </summary>
		public CategoryRendererData() {
			AdjustLegendAutomatically = true;
			BoundInclusionMode = BoundInclusionMode.LessEqThan;
			Brushes = new BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			ColumnID = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			Pens = new PenDescription[0];
			ShowLegendObjectCounts = false;
			Symbols = new SymbolDescription[0];
			LegendColumns = 1;
			DrawObjects = true;
			DrawTransparent = false;
			UseIndividualLineWidths = false;
			SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Because the clone starts from constructor defaults, a field added to this class keeps
		/// its default in clones unless it is also copied here.
		/// </summary>
		public CategoryRendererData DeepClone() {
			CategoryRendererData res = new CategoryRendererData();
			res.AdjustLegendAutomatically = AdjustLegendAutomatically;
			res.BoundInclusionMode = BoundInclusionMode;
			if (Brushes == null) {
				res.Brushes = new BrushDescription[0];
			} else {
				// Array.Clone copies only the array itself; if BrushDescription is a reference
				// type, the elements are shared with the source.
				res.Brushes = (BrushDescription[])Brushes.Clone();
			}
			if (Categories == null) {
				res.Categories = new CategoryRange[0];
			} else {
				res.Categories = (CategoryRange[])Categories.Clone();
			}
			if (CategoryCaptions == null) {
				res.CategoryCaptions = new string[0];
			} else {
				res.CategoryCaptions = (string[])CategoryCaptions.Clone();
			}
			res.ColumnID = ColumnID;
			res.LegendSubtitle = (LegendSubtitle == null ? "" : LegendSubtitle);
			res.LegendTitle = (LegendTitle == null ? "" : LegendTitle);
			if (Pens == null) {
				res.Pens = new PenDescription[0];
			} else {
				// Pens get a new array filled with each element's own Clone result, unlike the
				// other arrays, which are cloned whole.
				res.Pens = new PenDescription[Pens.Length];
				for (int i = 0; i < Pens.Length; i++) {
					res.Pens[i] = Pens[i].Clone();
				}
			}
			res.ShowLegendObjectCounts = ShowLegendObjectCounts;
			if (Symbols == null) {
				res.Symbols = new SymbolDescription[0];
			} else {
				res.Symbols = (SymbolDescription[])Symbols.Clone();
			}
			res.LegendColumns = LegendColumns;
			res.DrawObjects = DrawObjects;
			res.DrawTransparent = DrawTransparent;
			res.UseIndividualLineWidths = UseIndividualLineWidths;
			// SizeStagger is assigned directly rather than cloned.
			res.SizeStagger = SizeStagger;
			return res;
		}
	}

	[Serializable()]
	public class ValueBasedRendererData {
		public int ColumnID;
		public object[] Values;
		public BrushDescription[] Brushes;
		public PenDescription[] Pens;
		public SymbolDescription[] Symbols;

		public string LegendTitle;
		public string LegendSubtitle;
		public bool AdjustLegendAutomatically;
		public bool ShowLegendObjectCounts;
		public int LegendColumns;
		public bool UseIndividualLineWidths;
		public SizeStagger SizeStagger;

		/// <summary>
		/// Uses the same defaults as CategoryRendererData for the fields the two classes share.
		/// </summary>
		public ValueBasedRendererData() {
			Values = new object[0];
			Brushes = new BrushDescription[0];
			Pens = new PenDescription[0];
			Symbols = new SymbolDescription[0];
			ColumnID = -1;
			LegendSubtitle = "";
			LegendTitle = "";
			LegendColumns = 1;
			UseIndividualLineWidths = false;
			AdjustLegendAutomatically = true;
			ShowLegendObjectCounts = false;
			SizeStagger = new SizeStagger();
		}

		/// <summary>
		/// Applies the same null-to-empty and cloning rules as CategoryRendererData.DeepClone.
		/// </summary>
		public ValueBasedRendererData DeepClone() {
			ValueBasedRendererData res = new ValueBasedRendererData();
			// Values is copied shallowly, so the new array refers to the same value objects.
			res.Values = (Values == null ? new object[0] : (object[])Values.Clone());
			if (Brushes == null) {
				res.Brushes = new BrushDescription[0];
			} else {
				res.Brushes = (BrushDescription[])Brushes.Clone();
			}
			if (Pens == null) {
				res.Pens = new PenDescription[0];
			} else {
				res.Pens = new PenDescription[Pens.Length];
				for (int i = 0; i < Pens.Length; i++) {
					res.Pens[i] = Pens[i].Clone();
				}
			}
			if (Symbols == null) {
				res.Symbols = new SymbolDescription[0];
			} else {
				res.Symbols = (SymbolDescription[])Symbols.Clone();
			}
			res.ColumnID = ColumnID;
			res.LegendSubtitle = (LegendSubtitle == null ? "" : LegendSubtitle);
			res.LegendTitle = (LegendTitle == null ? "" : LegendTitle);
			res.LegendColumns = LegendColumns;
			res.UseIndividualLineWidths = UseIndividualLineWidths;
			res.AdjustLegendAutomatically = AdjustLegendAutomatically;
			res.ShowLegendObjectCounts = ShowLegendObjectCounts;
			res.SizeStagger = SizeStagger;
			return res;
		}
	}
}
