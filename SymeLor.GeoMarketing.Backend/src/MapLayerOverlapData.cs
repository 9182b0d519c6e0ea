/*
 * Holds a map layer's free labels and drawn indices, and combines them from several sources with
 * Merge, which appends only the entries not already present. Serialize writes a binary layout and
 * Deserialize reads it back in the same order. That layout is a label count, then for each label
 * its font index, anchor count, X/Y pairs and text, then an index count followed by the indices. A
 * null array is written as count 0, and any count of 0 or less is read back as null. FreeLabel
 * compares by value, and its constructors build the anchor path along which Draw renders the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    public class MapLayerOverlapData
    {
        public FreeLabel[] FreeLabels;
        public int[] DrawnIndices;

        internal void Merge(MapLayerOverlapData mlod)
        {
            // If this side is null, the other instance's array is taken by reference and not
            // copied.
            if (this.FreeLabels == null)
                this.FreeLabels = mlod.FreeLabels;
            else if(mlod.FreeLabels != null)
            {
                List<FreeLabel> freeLabelList = new List<FreeLabel>(this.FreeLabels);
                foreach (FreeLabel freeLabel in mlod.FreeLabels)
                {
                    // Contains uses FreeLabel's IEquatable Equals, so labels with equal text, font
                    // and anchors count as duplicates even when their anchor arrays are different
                    // objects.
                    if (!freeLabelList.Contains(freeLabel))
                        freeLabelList.Add(freeLabel);
                }
                this.FreeLabels = freeLabelList.ToArray();
            }

            if (this.DrawnIndices == null)
                this.DrawnIndices = mlod.DrawnIndices;
            else if(mlod.DrawnIndices != null)
            {
                // The original order is kept and new values are appended; for example {1,2} merged
                // with {2,3} gives {1,2,3}.
                List<int> drwnIndList = new List<int>(this.DrawnIndices);
                foreach (int i in mlod.DrawnIndices)
                {
                    if (!drwnIndList.Contains(i))
                        drwnIndList.Add(i);
                }
                this.DrawnIndices = drwnIndList.ToArray();
            }
        }


        public void Serialize(BinaryWriter bw)
        {
            if (this.FreeLabels != null)
            {
                // Each count is written as an Int32 ahead of its items so that Deserialize knows
                // how many to read.
                bw.Write(this.FreeLabels.Length);
                foreach (FreeLabel fl in this.FreeLabels)
                {
                    bw.Write(fl.FontIndex);
                    bw.Write(fl.LayoutAnchors.Length);
                    foreach (Point p in fl.LayoutAnchors)
                    {
                        bw.Write(p.X);
                        bw.Write(p.Y);
                    }
                    bw.Write(fl.Text);
                }
            }
            else
                bw.Write(0);

            if (this.DrawnIndices != null)
            {
                bw.Write(this.DrawnIndices.Length);
                foreach (int i in this.DrawnIndices)
                    bw.Write(i);
            }
            else
                bw.Write(0);
        }

        public static MapLayerOverlapData Deserialize(BinaryReader br)
        {
            MapLayerOverlapData retVal = new MapLayerOverlapData();

            int count = br.ReadInt32();
            // A leading int.MinValue makes Deserialize return null instead of an object; Serialize
            // itself never writes this value.
            if (count == int.MinValue)
                return null;

            if (count <= 0)
                retVal.FreeLabels = null;
            else
            {
                retVal.FreeLabels = new FreeLabel[count];
                for (int i = 0; i < count; i++)
                {
                    // FreeLabel is a struct, so the array elements already exist and their fields
                    // can be assigned in place.
                    retVal.FreeLabels[i].FontIndex = br.ReadInt32();
                    retVal.FreeLabels[i].LayoutAnchors = new Point[br.ReadInt32()];
                    for (int j = 0; j < retVal.FreeLabels[i].LayoutAnchors.Length; j++)
                    {
                        retVal.FreeLabels[i].LayoutAnchors[j].X = br.ReadInt32();
                        retVal.FreeLabels[i].LayoutAnchors[j].Y = br.ReadInt32();
                    }
                    // ReadString reads the length-prefixed form written by
                    // BinaryWriter.Write(string).
                    retVal.FreeLabels[i].Text = br.ReadString();
                }
            }

            count = br.ReadInt32();

            // The index count is read right after the last label, so the two sections must stay in
            // the same order as in Serialize.
            if (count <= 0)
                retVal.DrawnIndices = null;
            else
            {
                retVal.DrawnIndices = new int[count];
                for (int i = 0; i < count; i++)
                    retVal.DrawnIndices[i] = br.ReadInt32();
            }

            return retVal;
        }

        public struct FreeLabel: IEquatable<FreeLabel>
        {
            public string Text;
            public int FontIndex;
            public Point[] LayoutAnchors;

            public FreeLabel(string text, int fontIndex, System.Drawing.Point[] layoutAnchors)
            {
                this.Text = text;
                this.FontIndex = fontIndex;
                this.LayoutAnchors = layoutAnchors;
                // CleanAnchors runs only when two neighbouring anchors are equal; arrays with zero
                // or one anchor skip the loop.
                for (int i = 1; i < LayoutAnchors.Length; i++)
                {
                    if (LayoutAnchors[i] == LayoutAnchors[i-1])
                    {
                        CleanAnchors();
                        break;
                    }
                }
            }

            private void CleanAnchors()
            {
                List<Point> cleanAnchors = new List<Point>();
                // Removes only neighbouring repeats: {(0,0),(0,0),(5,5)} becomes {(0,0),(5,5)},
                // while {(0,0),(5,5),(0,0)} is kept as it is.
                cleanAnchors.Add(LayoutAnchors[0]);
                for (int i = 1; i < LayoutAnchors.Length; i++)
                {
                    if (LayoutAnchors[i] != LayoutAnchors[i - 1])
                        cleanAnchors.Add(LayoutAnchors[i]);
                }
                LayoutAnchors = cleanAnchors.ToArray();
            }

            public FreeLabel(char[] text, int fontIndex, System.Drawing.Point layoutStart, System.Drawing.Point layoutEnd, System.Drawing.Point[] layoutAnchors, float[] angles)
            {
                this.Text = new String(text);
                this.FontIndex = fontIndex;
                // Puts the inner anchors between the start and end points; for example, two inner
                // anchors give a path of four points.
                LayoutAnchors = new Point[layoutAnchors.Length +2];
                LayoutAnchors[0] = layoutStart;
                LayoutAnchors[LayoutAnchors.Length - 1] = layoutEnd;
                Array.Copy(layoutAnchors, 0, LayoutAnchors, 1, layoutAnchors.Length);
            }

            public void Draw(DrawManager dm, DrawManagerBuffer dmBuffer)
            {
                dm.DrawTextAlongLayoutPath(this.Text, this.FontIndex, this.LayoutAnchors, dmBuffer);
            }

            public bool Equals(MapLayerOverlapData.FreeLabel fl)
            {
                // Compares text, font index and each anchor's coordinates in order; the first
                // difference returns false.
                if (this.Text != fl.Text)
                    return false;
                if (this.FontIndex != fl.FontIndex)
                    return false;
                if (this.LayoutAnchors.Length != fl.LayoutAnchors.Length)
                    return false;
                for (int i = 0; i < this.LayoutAnchors.Length; i++)
                {
                    if (this.LayoutAnchors[i].X != fl.LayoutAnchors[i].X)
                        return false;
                    if (this.LayoutAnchors[i].Y != fl.LayoutAnchors[i].Y)
                        return false;
                }

                return true;
            }
        }
    }
}
