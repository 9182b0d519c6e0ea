/*
 * A layout section holds a page size with header and footer margins, a master page and a page
 * list. It offers operations to insert, delete, split or duplicate pages and to shift or stretch
 * elements by key, where arrangeImmediately chooses whether pages are rearranged at once.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Collections.Generic;
	using System.Drawing;

	using SymeLor.GeoMarketing.Shared;

	public interface ISection
	{
		Size Size { get; set; }
		int HeaderMargin { get; set; }
		int FooterMargin { get; set; }

		IList<IPage> GetPages();
		void ArrangeElementsInSectionOnPages();
		int[] RemoveEmptyPages();
		IPage MasterPage { get; }

		IPage InsertPage(int index);
		bool CanDeletePage(int index);
		bool CanInsertPage(int index);
		void DeletePage(int index);
		ISection Split(int pageIndex);
		ISection DuplicateTo(ILayout ilayout, int index);
		void ShiftElements(int[] keys, Vector v, bool arrangeImmediately);
		void StretchElements(int[] keys, Vector v, StretchType st, bool proportional, bool arrangeImmediately);

		/// <summary>
		/// Sets size and both margins in one call, where the three separate setters would each take
		/// effect alone.
		/// </summary>
		void SetSizeAndMargins(Size size, int headerMargin, int footerMargin);
		void RotateFormat();

		int[] GetExternalReferencingKeys();
	}
}
