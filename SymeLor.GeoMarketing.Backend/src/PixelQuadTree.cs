/*
 * Keeps a set of pixel areas as a region quadtree whose nodes are fixed-size records in a
 * temporary project of the shared cache manager, addressed by index so that a node's byte offset
 * is its index times the record size. Add splits each inclusive rectangle down the quads of the
 * whole Int32 plane until a piece equals a quad exactly, and that node is then marked full.
 * Overlaps walks the same quads and stops at the first full node, or at an existing node whose
 * bounds the clipped query matches. Nodes are appended in creation order and never freed one by
 * one: Clear restarts the numbering and Dispose closes the project.
 */
using System;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    #region PixelQuadTree

    internal class PixelQuadTree : IDisposable
    {
        /// <summary>
        /// Each instance creates its own temporary project, so it must be disposed to close it;
        /// UInt32.MaxValue in _root marks an empty tree.
        /// </summary>
        public PixelQuadTree()
        {
            _root = UInt32.MaxValue;
            _cacheManager = Backend.CacheManager;
            _projectID = _cacheManager.CreateTempProject();
            _nextFreeIndex = 0;
            _disposed = false;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _cacheManager.CloseProject(_projectID);
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the project only if Dispose was never called.
        /// </summary>
        ~PixelQuadTree()
        {
            if (!_disposed)
                Dispose();
        }

        /// <summary>
        /// Storage is not released; old records are overwritten as CreateNode hands out indices
        /// from zero again.
        /// </summary>
        public void Clear()
        {
            _root = UInt32.MaxValue;
            _nextFreeIndex = 0;
        }

        public void Add(RECTANGLE rect)
        {
            // Coordinates are inclusive, so Left == Right is a one-pixel-wide rectangle; inverted
            // rectangles are ignored.
            if (rect.Left > rect.Right || rect.Top > rect.Bottom)
                return;

            if (_root == UInt32.MaxValue)
            {
                _root = CreateNode();
            }

            // The root node stands for the entire Int32 plane.
            Add(rect, _root, new RECTANGLE(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue));
        }

        unsafe UInt32 CreateNode()
        {
            QuadTreeNode newNode = new QuadTreeNode {UpperLeft = UInt32.MaxValue, UpperRight = UInt32.MaxValue, LowerLeft = UInt32.MaxValue, LowerRight = UInt32.MaxValue};

            // The record is written at once, so the index has data behind it before any later
            // ReadTo of it.
            _cacheManager.WriteFrom(_projectID, (ulong) sizeof (QuadTreeNode)*_nextFreeIndex, &newNode, (uint) sizeof (QuadTreeNode));

            return _nextFreeIndex++;
        }

        unsafe void Add(RECTANGLE rect, UInt32 nodeIndex, RECTANGLE bounds)
        {
            QuadTreeNode node = new QuadTreeNode();
            _cacheManager.ReadTo(_projectID, (ulong) sizeof (QuadTreeNode)*nodeIndex, &node, (uint) sizeof (QuadTreeNode));

            // A full node already covers its whole quad, so any piece inside it adds nothing.
            if (node.UpperLeft == nodeIndex)
                return;

            // Only UpperLeft is overwritten; the other child indices stay, but they are never
            // consulted again because the full check runs first in both walks.
            if (rect == bounds)
            {
                node.UpperLeft = nodeIndex;
                _cacheManager.WriteFrom(_projectID, (ulong) sizeof (QuadTreeNode)*nodeIndex, &node, (uint) sizeof (QuadTreeNode));
                return;
            }

            bool needWrite = false;
            // The midpoint is the floor of the mean: for a negative sum, the extra -1 turns C#
            // truncation into rounding down. For the root, MinValue + MaxValue = -1, so midX =
            // (-2)/2 = -1, and the halves are MinValue..-1 and 0..MaxValue.
            int midX = (bounds.Left + bounds.Right);
            if (midX < 0)
                midX = (midX - 1)/2;
            else
                midX = midX/2;

            int midY = (bounds.Top + bounds.Bottom);
            if (midY < 0)
                midY = (midY - 1)/2;
            else
                midY = midY/2;

            // A rectangle that straddles the midpoint visits both halves, each with only its
            // clipped part. So every piece shrinks with its quad until it equals one, at the
            // latest at a single pixel.
            if (rect.Left <= midX)
            {
                if (rect.Top <= midY)
                {
                    if (node.UpperLeft == UInt32.MaxValue)
                    {
                        node.UpperLeft = CreateNode();
                        needWrite = true;
                    }

                    RECTANGLE rectUpperLeft = new RECTANGLE(bounds.Left, bounds.Top, midX, midY);
                    Add(rect.IntersectP(rectUpperLeft), node.UpperLeft, rectUpperLeft);
                }

                if (rect.Bottom > midY)
                {
                    if (node.LowerLeft == UInt32.MaxValue)
                    {
                        node.LowerLeft = CreateNode();
                        needWrite = true;
                    }

                    RECTANGLE rectLowerLeft = new RECTANGLE(bounds.Left, midY + 1, midX, bounds.Bottom);
                    Add(rect.IntersectP(rectLowerLeft), node.LowerLeft, rectLowerLeft);
                }
            }

            if (rect.Right > midX)
            {
                if (rect.Top <= midY)
                {
                    if (node.UpperRight == UInt32.MaxValue)
                    {
                        node.UpperRight = CreateNode();
                        needWrite = true;
                    }

                    RECTANGLE rectUpperRight = new RECTANGLE(midX + 1, bounds.Top, bounds.Right, midY);
                    Add(rect.IntersectP(rectUpperRight), node.UpperRight, rectUpperRight);
                }

                if (rect.Bottom > midY)
                {
                    if (node.LowerRight == UInt32.MaxValue)
                    {
                        node.LowerRight = CreateNode();
                        needWrite = true;
                    }

                    RECTANGLE rectLowerRight = new RECTANGLE(midX + 1, midY + 1, bounds.Right, bounds.Bottom);
                    Add(rect.IntersectP(rectLowerRight), node.LowerRight, rectLowerRight);
                }
            }

            // The node is written back only when a child index was added; the children have their
            // own records, and a full mark was written already.
            if (needWrite)
                _cacheManager.WriteFrom(_projectID, (ulong) sizeof (QuadTreeNode)*nodeIndex, &node, (uint) sizeof (QuadTreeNode));
        }


        public bool Overlaps(RECTANGLE rect)
        {
            if (rect.Left > rect.Right || rect.Top > rect.Bottom)
                return false;

            if (_root == UInt32.MaxValue)
                return false;

            return Overlaps(rect, _root, new RECTANGLE(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue));
        }

        unsafe bool Overlaps(RECTANGLE rect, UInt32 nodeIndex, RECTANGLE bounds)
        {
            QuadTreeNode node = new QuadTreeNode();
            _cacheManager.ReadTo(_projectID, (ulong) sizeof (QuadTreeNode)*nodeIndex, &node, (uint) sizeof (QuadTreeNode));

            // A full node covers every pixel in its bounds, so any non-empty clipped query hits
            // it.
            if (node.UpperLeft == nodeIndex)
                return true;

            // A node exists only because Add routed some piece into this quad, so a query covering
            // the whole quad must meet that piece.
            if (rect == bounds)
                return true;

            int midX = (bounds.Left + bounds.Right);
            if (midX < 0)
                midX = (midX - 1)/2;
            else
                midX = midX/2;

            int midY = (bounds.Top + bounds.Bottom);
            if (midY < 0)
                midY = (midY - 1)/2;
            else
                midY = midY/2;

            if (rect.Left <= midX)
            {
                // Missing children are empty quads and are skipped, and the search returns at the
                // first hit.
                if (rect.Top <= midY && node.UpperLeft != UInt32.MaxValue)
                {
                    RECTANGLE rectUpperLeft = new RECTANGLE(bounds.Left, bounds.Top, midX, midY);
                    if (Overlaps(rect.IntersectP(rectUpperLeft), node.UpperLeft, rectUpperLeft))
                        return true;
                }

                if (rect.Bottom > midY && node.LowerLeft != UInt32.MaxValue)
                {
                    RECTANGLE rectLowerLeft = new RECTANGLE(bounds.Left, midY + 1, midX, bounds.Bottom);
                    if (Overlaps(rect.IntersectP(rectLowerLeft), node.LowerLeft, rectLowerLeft))
                        return true;
                }
            }

            if (rect.Right > midX)
            {
                if (rect.Top <= midY && node.UpperRight != UInt32.MaxValue)
                {
                    RECTANGLE rectUpperRight = new RECTANGLE(midX + 1, bounds.Top, bounds.Right, midY);
                    if (Overlaps(rect.IntersectP(rectUpperRight), node.UpperRight, rectUpperRight))
                        return true;
                }

                if (rect.Bottom > midY && node.LowerRight != UInt32.MaxValue)
                {
                    RECTANGLE rectLowerRight = new RECTANGLE(midX + 1, midY + 1, bounds.Right, bounds.Bottom);
                    if (Overlaps(rect.IntersectP(rectLowerRight), node.LowerRight, rectLowerRight))
                        return true;
                }
            }

            return false;
        }

        private UInt32 _root;
        private readonly CacheManager _cacheManager;
        private readonly int _projectID;
        /// <summary>
        /// Number of records in use, and therefore the index the next CreateNode returns.
        /// </summary>
        private UInt32 _nextFreeIndex;
        private bool _disposed;

        /// <summary>
        /// Record layout stored in the cache project; its size is the stride between node indices.
        /// </summary>
        private struct QuadTreeNode
        {
            // a child index is UInt32.MaxValue for empty quads; a fully covered node has UpperLeft set to its own index
            public UInt32 UpperLeft;
            public UInt32 UpperRight;
            public UInt32 LowerLeft;
            public UInt32 LowerRight;
        };
    }

    #endregion
}
