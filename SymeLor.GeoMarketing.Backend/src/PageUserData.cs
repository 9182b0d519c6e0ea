/*
 * Collects the areas of a page that need redrawing as at most three rectangles between calls.
 * AddRedrawRectangle drops invalid or already covered rectangles, merges a new one into those it
 * overlaps, and otherwise appends it. Reaching four triggers CombineBoxes, which merges the pair
 * that adds the least area. ResetRectangles empties the list by zeroing the count.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	internal class PageUserData
	{
		/// <summary>
		/// Four slots: three held between calls, the fourth briefly used by the append that
		/// triggers CombineBoxes.
		/// </summary>
		internal GeoMarketing.Shared.RECTANGLE[] RedrawRectangles = new GeoMarketing.Shared.RECTANGLE[4];
		public int RedrawRectangleCount;
		public GeoMarketing.Interfaces.RedrawNeededHandler RedrawDelegate = null;
		public GeoMarketing.Interfaces.ChangeEventHandler ChangedDelegate = null;
		public PageUserData()
		{
			ResetRectangles();
		}

		public void ResetRectangles()
		{
			// Old entries stay in the array but are ignored beyond the count.
			RedrawRectangleCount = 0;
		}

		public void AddRedrawRectangle(GeoMarketing.Shared.RECTANGLE rect)
		{
			// A valid rectangle has Left no greater than Right and Top no less than Bottom.
			if (rect.Left > rect.Right || rect.Top < rect.Bottom)
			{
				return;
			}
			int overlapmask = 0;
			int i;
			for (i = 0; i < RedrawRectangleCount; ++i)
			{
				// If combining leaves the existing rectangle unchanged, it already covers rect and
				// nothing is added.
				if (RedrawRectangles[i].CombineL(rect) == RedrawRectangles[i])
				{
					return;
				}
				else if (RedrawRectangles[i].OverlapsL(rect))
				{
					// Bit i marks overlap with slot i; with at most three slots here, only bits
					// 0x1, 0x2 and 0x4 can be set.
					overlapmask |= (0x01 << i);
				}
			}
			
			// Overlapped slots are merged with rect into the lowest of them, and the merged-away
			// slots are dropped, e.g. with three slots and overlaps with 0 and 1, slot 2 moves
			// into slot 1 and two remain.
			if ((overlapmask & 0x1) != 0)
			{
				if ((overlapmask & 0x2) != 0)
				{
					if ((overlapmask & 0x4) != 0)
					{
						RedrawRectangles[0] = RedrawRectangles[0].CombineL(RedrawRectangles[1].CombineL(RedrawRectangles[2].CombineL(rect)));
						RedrawRectangleCount = 1;
					}
					else
					{
						RedrawRectangles[0] = RedrawRectangles[0].CombineL(RedrawRectangles[1].CombineL(rect));
						RedrawRectangles[1] = RedrawRectangles[2];
						--RedrawRectangleCount;
					}
				}
				else
				{
					if ((overlapmask & 0x4) != 0)
					{
						RedrawRectangles[0] = RedrawRectangles[0].CombineL(RedrawRectangles[2].CombineL(rect));
						RedrawRectangleCount = 2;
					}
					else
					{
						RedrawRectangles[0] = RedrawRectangles[0].CombineL(rect);
					}
				}
			}
			else if ((overlapmask & 0x2) != 0)
			{
				if ((overlapmask & 0x4) != 0)
				{
					RedrawRectangles[1] = RedrawRectangles[1].CombineL(RedrawRectangles[2].CombineL(rect));
					RedrawRectangleCount = 2;
				}
				else
				{
					RedrawRectangles[1] = RedrawRectangles[1].CombineL(rect);
				}
			}
			else if ((overlapmask & 0x4) != 0)
			{
				RedrawRectangles[2] = RedrawRectangles[2].CombineL(rect);
			}
			else
			{
				RedrawRectangles[RedrawRectangleCount++] = rect;
				if (RedrawRectangleCount == 4)  // CombineBoxes when list gets full
				{
					CombineBoxes();
				}
			}
		}

		private void CombineBoxes()
		{
			if (RedrawRectangleCount <= 1)
			{
				return;
			}
			else
			{
				int recta = -1;
				int rectb = -1;
				long combineinfo = Int64.MaxValue;
				RECTANGLE combinedRect = new RECTANGLE();
				long[] rectangleSizes = new long[RedrawRectangleCount];
				for (int i = 0; i < RedrawRectangleCount; ++i)
				{
					// Sizes use long and count each extent inclusively, e.g. AbsWidth 9 and
					// AbsHeight 9 give 100.
					rectangleSizes[i] = (long)(RedrawRectangles[i].AbsWidth + 1) * (RedrawRectangles[i].AbsHeight + 1);
				}

				for (int i = 0; i < RedrawRectangleCount - 1; ++i)
				{
					for (int j = i + 1; j < RedrawRectangleCount; ++j)
					{
						RECTANGLE intersection = RedrawRectangles[i].CombineL(RedrawRectangles[j]);
						long combinedSize = (long)(intersection.AbsWidth + 1) * (intersection.AbsHeight + 1);
						// Cost is combined size minus both sizes: two 100-size boxes combining to
						// 200 cost 0, to 250 cost 50; overlapping boxes can cost below 0, and ties
						// keep the first pair.
						if ((combinedSize - rectangleSizes[i] - rectangleSizes[j]) < combineinfo)
						{
							combineinfo = (combinedSize - rectangleSizes[i] - rectangleSizes[j]);
							recta = i;
							rectb = j;
							combinedRect = intersection;
						}
					}
				}
				RedrawRectangles[recta] = combinedRect;
				// The last slot fills the gap left at rectb, keeping slots dense.
				RedrawRectangles[rectb] = RedrawRectangles[RedrawRectangleCount - 1];
				--RedrawRectangleCount;
			}
		}
	}
}
