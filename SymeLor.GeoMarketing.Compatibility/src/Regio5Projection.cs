/*
 * Reconstructs a map projection either from a serialized field record or from a compact projection
 * code, and inverts projected logical points back to geographic coordinates. The code constructor
 * first sets a sphere with SetEllipsoid. For each projection ID it then calls SetClipAngle,
 * SetCentralMeridian and SetPoleAspect before SetCS, which derives radii and cone constants and,
 * through SetSwitchType, the lSwitchType key. CSGeoToRadGeo, SizeFactor and CreateProjectionCode
 * all switch on that key, so the aspect bits in uFlags and projType must be current when it is
 * computed. Unproject runs CS_LogUnitsToGradGeo, which scales, optionally converts to polar form,
 * inverts the formula and turns radians into degrees. WriteTo and the BinaryReader constructor
 * exchange the same fields in the same order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Compatibility
{
    public sealed class Regio5Projection
    {
        #region constants
        private const double K1_AZIMUTALFAKTOR0 = 636619772.0;
        private const double K1_AZIMUTALFAKTOR1 = 1414213562.0;
        private const double K1_AZIMUTALFAKTOR2 = 1000000000.0;
        private const double K1_LAMBERTFAKTOR = 500000000.0;
        private const double K1_ALBERSFAKTOR = 300000000.0;
        private const double K1_MERCATORSANSONFAKTOR = 5000000.0;
        private const double K1_MERCATORFAKTOR = 300000000.0;
        private const double K1_MOLLWEIDEFAKTOR = 350000000.0;
        private const double K1_ECKERTIIIFAKTOR = 300000000.0;
        private const double K1_ABBFAKTOR = 100000000.0;
        private const double K1_ERDFAKTOR = 6370000.0;

        #region CS*2/3
        /// <summary>
        /// Fidelity kinds the byte-code constructor hands to SetCS by address; SetCS combines one
        /// of them with a projection group to pick the concrete PSProjectionType, and for some
        /// groups overwrites it with CSTreue_EqualArea.
        /// </summary>
        private const int CSTreue_None = 0;
        private const int CSTreue_Mittabstandstreu = 1;
        private const int CSTreue_EqualArea = 2;
        private const int CSTreue_Conform = 3;
        private const int CSTreue_Orthodrome = 4;
        private const int CSTreue_Reifentreu = 5;
        private const int CSTreue_Logarithmic = 6;
        /// <summary>
        /// Variant offsets added to the PSProjectionType value times CSSwitch_Factor (4) to build
        /// lSwitchType; the k-prefixed copies carry the same numbers. Example:
        /// kPSConformalAzimuthal is 3, so its oblique variant is 3 * 4 + 2 = 14.
        /// </summary>
        private const int kCSSwitch_Transverse = 1;
        private const int CSSwitch_Transverse = 1;
        private const int kCSSwitch_Oblique = 2;
        private const int CSSwitch_Oblique = 2;
        private const int kCSSwitch_Ellipsoid = 3;
        private const int CSSwitch_Ellipsoid = 3;
        private const int kCSSwitch_Factor = 4;
        private const int CSSwitch_Factor = 4;
        /// <summary>
        /// Bits of uFlags. HasPolarPixel makes CS_LogUnitsToGradGeo turn pixels into rho/alpha
        /// first, AspectSouthern marks a pole distance whose cosine is negative, and UseEllipsoid
        /// selects the ellipsoid switch variant.
        /// </summary>
        private const uint CSFlags_HasPolarPixel = 1;
        private const uint CSFlags_AspectSouthern = 2;
        /// <summary>
        /// CSFlags_Aspect masks bits 4 and 8 together. Normal sets only 4, transverse only 8, and
        /// oblique (12) sets both, so SetSwitchType compares the masked value instead of testing
        /// single bits.
        /// </summary>
        private const uint CSFlags_Aspect = 12;
        private const uint CSFlags_AspectNormal = 4;
        private const uint CSFlags_AspectTransverse = 8;
        private const uint CSFlags_AspectOblique = 12;
        private const uint CSFlags_UseEllipsoid = 16;
        #endregion

        #region Umrechnungsfaktoren
        /// <summary>
        /// Multiplying by dScale_GradToRad turns degrees into radians, as SetClipAngle,
        /// SetCentralMeridian and SetPoleAspect do; dScale_RadToGrad turns the inverse result back
        /// into degrees.
        /// </summary>
        private const double dScale_GradToRad = 0.017453292519943295;
        private const double dScale_RadToGrad = 57.295779513082323;
        private const double dScale_GonToRad = 0.015707963267948967;
        private const double dScale_RadToGon = 63.661977236758134;
        #endregion

        #endregion
        #region fields
        /// <summary>
        /// PSProjectionType value chosen by SetCS; SetPoleAspect reads it back to recompute
        /// lSwitchType, so it must already hold the final type before any later aspect change.
        /// </summary>
        private int projType;
        /// <summary>
        /// Dispatch key read by CSGeoToRadGeo, SizeFactor and CreateProjectionCode: projection type
        /// times 4 plus 0 (normal), 1 (transverse), 2 (oblique) or 3 (ellipsoid).
        /// </summary>
        private int lSwitchType;
        /// <summary>
        /// Bit set built from the CSFlags constants; the byte-code constructor starts it at zero,
        /// and SetPoleAspect and SetCS add or clear single bits with masks.
        /// </summary>
        private uint uFlags;

        /// <summary>
        /// dAspectSign is +1 or -1 and flips latitudes and azimuths in normal-aspect inversions; dn
        /// is the cone constant that divides conical azimuths (1 for azimuthal, 0 for cylindrical).
        /// </summary>
        private double dAspectSign;
        private double dn;
        /// <summary>
        /// For the conical groups these hold the smaller and larger SetCS parameter in radians; the
        /// cylindrical group reuses delta1 as 90 degrees minus the standard parallel.
        /// </summary>
        private double delta1;
        private double delta2;
        /// <summary>
        /// Central meridian and pole distance of the aspect, both in radians; dAspectBeta is the
        /// tilt InvChangeAspect applies, and dOffsetBeta is subtracted from every polar angle.
        /// </summary>
        private double dCentralMeridian;
        private double poleDistAspect;
        private double dAspectBeta;
        private double dOffsetBeta;
        private double scaleR1;
        private double scaleR2;
        /// <summary>
        /// Scales SetCS computes for the chosen type; their meaning differs per case, for example
        /// separate x and y scales for the cylindrical and pseudocylindrical maps.
        /// </summary>
        private double dEffRadius;
        private double dEffRadius2;
        /// <summary>
        /// Per-type offset: subtracted from the polar distance for the equidistant cone, or the
        /// constant fed to SafeAcos together with (rho/dEffRadius)^2 for Qualbers and the rotated
        /// Albers inversion.
        /// </summary>
        private double dOffsetDelta;
        /// <summary>
        /// clipAngle is stored in radians; rClip is the projected radius SetCS derives from it for
        /// the azimuthal types.
        /// </summary>
        private double clipAngle;
        private double rClip;
        /// <summary>
        /// Incoming logical units are divided by this value in CS_LogUnitsToGradGeo, so a larger
        /// value maps the same logical offset to a smaller projected distance.
        /// </summary>
        private double dLogScale;
        /// <summary>
        /// Raw SetCS parameters in degrees, kept so CreateProjectionCode can rebuild the parallels.
        /// </summary>
        private double param1;
        private double param2;
        /// <summary>
        /// Sphere or ellipsoid axes, clamped to at least 1 by SetEllipsoid; dPe2 and dPe are the
        /// squared and plain eccentricity derived from them.
        /// </summary>
        private double dRa;
        private double dRb;
        private double dEllipsoidRb;
        private double dPe;
        private double dPe2;
        /// <summary>
        /// Series coefficients in the eccentricity set by SetEllipsoid; all three are 0 for a
        /// sphere.
        /// </summary>
        private double dMollweideA;
        private double dMollweideB;
        private double dMollweideC;
        #endregion
        #region constructor
        /// <summary>
        /// Restores a projection written by WriteTo. The fields are read in exactly WriteTo's
        /// order: three 32-bit integers followed by 26 doubles, 220 bytes in all, so both lists
        /// must change together. Nothing is recomputed; radii, flags and lSwitchType are taken as
        /// stored, and a short stream makes BinaryReader throw at the first missing value.
        /// </summary>
        public Regio5Projection(BinaryReader reader)
        {
            this.projType = reader.ReadInt32();
            this.lSwitchType = reader.ReadInt32();
            this.uFlags = reader.ReadUInt32();
            this.dAspectSign = reader.ReadDouble();
            this.dn = reader.ReadDouble();
            this.delta1 = reader.ReadDouble();
            this.delta2 = reader.ReadDouble();
            this.dCentralMeridian = reader.ReadDouble();
            this.poleDistAspect = reader.ReadDouble();
            this.dAspectBeta = reader.ReadDouble();
            this.dOffsetBeta = reader.ReadDouble();
            this.scaleR1 = reader.ReadDouble();
            this.scaleR2 = reader.ReadDouble();
            this.dEffRadius = reader.ReadDouble();
            this.dEffRadius2 = reader.ReadDouble();
            this.dOffsetDelta = reader.ReadDouble();
            this.clipAngle = reader.ReadDouble();
            this.rClip = reader.ReadDouble();
            this.dLogScale = reader.ReadDouble();
            this.param1 = reader.ReadDouble();
            this.param2 = reader.ReadDouble();
            this.dRa = reader.ReadDouble();
            this.dRb = reader.ReadDouble();
            this.dEllipsoidRb = reader.ReadDouble();
            this.dPe = reader.ReadDouble();
            this.dPe2 = reader.ReadDouble();
            this.dMollweideA = reader.ReadDouble();
            this.dMollweideB = reader.ReadDouble();
            this.dMollweideC = reader.ReadDouble();
        }

        /// <summary>
        /// Builds the projection from a compact code: a 16-bit projection ID at byte 0 and three
        /// 32-bit integers at bytes 2, 6 and 10, read in native byte order. The integers are
        /// millionths of a degree (p1 * 1.0E-06 gives degrees). p1 is always the central meridian;
        /// p2 and p3 are parallels, or p2 is the latitude whose distance from 90 degrees becomes
        /// the pole aspect, depending on the ID.
        /// </summary>
        public unsafe Regio5Projection(byte[] projectionCode)
        {
            if (projectionCode == null)
                throw new ArgumentNullException("projectionCode");
            // 14 bytes is the minimum because the last integer read occupies bytes 10 to 13;
            // longer arrays are accepted and the extra bytes ignored, such as the 64-byte buffer
            // from CreateProjectionCode.
            if (projectionCode.Length < 14)
                throw new ArgumentException("The projection code must contain at least 14 bytes.", "projectionCode");

            // Defaults applied before the switch. An ID that matches no case keeps them, and since
            // projType and lSwitchType are still 0 the result behaves as the plane pass-through
            // with dLogScale 1.
            this.uFlags = 0;
            this.dAspectSign = 1.0;
            this.dn = 0.0;
            this.delta1 = 0.0;
            this.delta2 = 0.0;
            this.dCentralMeridian = 0.0;
            this.poleDistAspect = 0.0;
            this.dAspectBeta = 0.0;
            this.dOffsetBeta = 0.0;
            this.scaleR1 = 1.0;
            this.scaleR2 = 1.0;
            // Starts at the 6,370,000 sphere radius; SetCS replaces it for every group it handles.
            this.dEffRadius = 6370000.0;
            this.dEffRadius2 = 0.0;
            this.dOffsetDelta = 0.0;
            this.dLogScale = 1.0;
            this.clipAngle = 0.0;
            this.rClip = 0.0;
            this.param1 = 0.0;
            this.param2 = 0.0;

            // Pins the array so the pointer reads below stay valid; all configuration runs inside
            // the block, although only the four header reads use the pointer.
            fixed (byte* data = projectionCode)
            {
                // Passed by address to SetCS, which may overwrite it; its value after SetCS is not
                // read again here.
                int csTreue = 0;

                // Both axes are 6,370,000, so dPe2 and dPe are 0 and the equal-volume, rectifying
                // and authalic radii all return 6,370,000. The ellipsoid bit is then cleared, and
                // nothing on this path sets it again, so SetSwitchType never picks the ellipsoid
                // variant here.
                SetEllipsoid(6370000.0, 6370000.0);
                uFlags = uFlags & (0xFFFFFFFF - CSFlags_UseEllipsoid); // no ellipsoid here

                // Header read through unaligned pointer casts; only the first 14 bytes are
                // examined.
                short projectionID = *(short*)data;
                int p1 = *(int*)(data + 2);
                int p2 = *(int*)(data + 6);
                int p3 = *(int*)(data + 10);

                // Each case sets the clip angle, logical scale, central meridian and pole aspect,
                // then calls SetCS with a group and a fidelity. SetCS must follow SetPoleAspect
                // because it reads the aspect bits when it builds lSwitchType.
                switch (projectionID)
                {
                    #region unentzerrt
                    case 16:  // simple cylindrical
                        #region unentzerrt
                        // 179.5 degrees is stored as about 3.1329 radians; SetCS turns it into
                        // rClip only for the azimuthal group.
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 286478897.5654116;
                        csTreue = CSTreue_Mittabstandstreu;
                        // Example: p1 = 10,000,000 gives 10 degrees, stored as about 0.17453
                        // radians.
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        // p2 in degrees is the standard parallel. SetCS stores delta1 = 90 degrees
                        // minus it, so p2 = 0 gives sin(delta1) = 1 and a flat-map dEffRadius of
                        // the full 6,370,000.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Cylindrical, &csTreue, p2 * 1.0E-06, 0.0);
                        #endregion
                        break;
                    case 32: // slightly stretched cylindrical
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 44.973139335229455;
                        csTreue = CSTreue_EqualArea;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        // The equal-area cylinder multiplies the x scale and divides the y scale
                        // by the same sine of delta1.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Cylindrical, &csTreue, p2 * 1.0E-06, 0.0);
                        #endregion
                        break;
                    case 64: // strongly stretched cylindrical
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 47.09576138147567;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_Conform;
                        // The conformal cylinder ignores p2 and passes 0, so delta1 is 90 degrees
                        // and dEffRadius equals the sphere radius.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Cylindrical, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 192: // strongly stretched cylindrical, transverse
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 47.09576138147567;
                        SetCentralMeridian(p1 * 1.0E-06);
                        // A pole distance of 90 degrees makes the cosine about 6e-17, below 1e-15,
                        // so SetPoleAspect sets the transverse bit. SetCS then yields switch 12 *
                        // 4 + 1 = 49, the transverse Mercator inversion.
                        SetPoleAspect(90.0);
                        csTreue = CSTreue_Conform;
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Cylindrical, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    #endregion
                    #region quasiequidistant
                    case 528: // conical two standard parallels
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 78.49293563579278;
                        // Divides the difference of the two parallels' cosines by their gap in
                        // radians (/1.8E+08 * pi converts millionths of a degree), and shrinks
                        // dLogScale only when the result's magnitude is below 1. Example: 30 and
                        // 60 degrees give 0.366 / 0.5236 = 0.699, so dLogScale becomes about
                        // 54.87. Equal p2 and p3 give 0/0 = NaN, the test fails and the scale
                        // stays.
                        double div = (Math.Cos(p2 / 1.8E+08 * Math.PI) - Math.Cos(p3 / 1.8E+08 * Math.PI)) / (double)(p3 - p2) * 1.8E+08 / Math.PI;
                        if (Math.Abs(div) < 1.0) dLogScale *= Math.Abs(div);
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_Mittabstandstreu;
                        // SetCS receives colatitudes: p2 = 30,000,000 and p3 = 60,000,000 arrive
                        // as 60 and 30, which it sorts into delta1 = 30 and delta2 = 60 degrees in
                        // radians.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Conical, &csTreue, 90.0 - p2 * 1.0E-06, 90.0 - p3 * 1.0E-06);
                        // This second call runs after SetCS has stored projType, so its
                        // SetSwitchType rebuilds lSwitchType from the final conical type; with 0
                        // degrees the aspect stays normal.
                        SetPoleAspect(0.0);
                        #endregion
                        break;
                    #endregion
                    #region azimutal
                    case 1424: // equidistant azimuthal
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        csTreue = CSTreue_Mittabstandstreu; // 1
                        SetCentralMeridian(p1 * 1.0E-06);
                        // SetPoleAspect gets 90 degrees minus p2. p2 = 90,000,000 centres the map
                        // on the pole (normal aspect); p2 = 50,000,000 gives 40 degrees, an
                        // oblique aspect with dAspectBeta about 0.698 radians.
                        SetPoleAspect(90.0 - p2 * 1.0E-06);
                        dLogScale = 99.94030957613815;
                        // SetCS sets dEffRadius to the rectifying radius and rClip = dEffRadius *
                        // clipAngle / pi, here 6,370,000 * 179.5 / 180, about 6,352,306.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Azimutal, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 1440: // equal area azimuthal
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        csTreue = CSTreue_EqualArea;  // 2
                        dLogScale = 111.00577409733124;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(90.0 - p2 * 1.0E-06);
                        // SetCS sets dEffRadius to twice the authalic radius (12,740,000 for this
                        // sphere) and rClip to dEffRadius * sin(clipAngle / 2).
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Azimutal, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 1472: // conform azimuthal / stereografic
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        csTreue = CSTreue_Conform; // 3
                        dLogScale = 78.49293563579278;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(90.0 - p2 * 1.0E-06);
                        // SetCS sets dEffRadius to twice the equal-volume radius and rClip to
                        // dEffRadius * tan(clipAngle / 2).
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Azimutal, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 1409: // gnomonic
                        #region unentzerrt
                        // The gnomonic clip is 70 degrees because SetCS multiplies the radius by
                        // tan(clipAngle): tan(70 degrees) is about 2.747, giving an rClip near
                        // 17,500,000.
                        SetClipAngle(140.0 / 2);  // 70.0
                        csTreue = CSTreue_Orthodrome; // 4
                        dLogScale = 99.94030957613815;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(90.0 - p2 * 1.0E-06);
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Azimutal, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 1408: // orthographic
                        #region unentzerrt
                        // At 90 degrees rClip = radius * sin(clipAngle) equals the whole sphere
                        // radius.
                        SetClipAngle(90.0);
                        csTreue = CSTreue_Reifentreu; // 5
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(90.0 - p2 * 1.0E-06);
                        dLogScale = 99.94030957613815;
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Azimutal, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    #endregion
                    #region aequivalent / conform
                    case 544: // equal area, standard parallels
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 78.49293563579278;
                        // Mean of the sines of the two parallels. For integer codes its magnitude
                        // is at most 1, so the test against 2 always passes and dLogScale is
                        // multiplied by half of it. Example: 30 and 60 degrees give (0.5 + 0.866)
                        // / 2 = 0.683, scaling 78.49 to about 26.81.
                        double div3 = (Math.Sin(p2 / 1.8E+08 * Math.PI) + Math.Sin(p3 / 1.8E+08 * Math.PI)) / 2.0;
                        if (Math.Abs(div3) < 2.0) dLogScale *= 0.5 * Math.Abs(div3);
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_EqualArea;
                        // In the equal-area conical branch SetCS picks the Lambert type when the
                        // smaller colatitude is exactly 0 and the Albers type otherwise.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Conical, &csTreue, 90.0 - p2 * 1.0E-06, 90.0 - p3 * 1.0E-06);
                        SetPoleAspect(0.0);
                        #endregion
                        break;
                    case 576: // conformal, standard parallels
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 78.49293563579278;
                        // p0 is a fixed reference sum of two sines. div2 is the code's sum of
                        // sines relative to it, and dLogScale is multiplied by div2 squared only
                        // when |div2| is below 1; otherwise it is kept.
                        double p0 = Math.Sin(1.0471975511965976) + Math.Sin(0.7853981633974483);
                        double div2 = (Math.Sin(p2 / 1.8E+08 * Math.PI) + Math.Sin(p3 / 1.8E+08 * Math.PI)) / p0;
                        if (Math.Abs(div2) < 1.0) dLogScale *= div2 * div2;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_Conform;
                        // Conformal conical: SetCS derives the cone constant from both parallels,
                        // or from one when they are equal.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Conical, &csTreue, 90.0 - p2 * 1.0E-06, 90.0 - p3 * 1.0E-06);
                        SetPoleAspect(0.0);
                        #endregion
                        break;
                    #endregion
                    #region pseudocylindrical
                    // IDs 1553 and 1552 configure the same projection; CreateProjectionCode writes
                    // 1552 back.
                    case 1553:
                    case 1552: // Eckert III
                        #region unentzerrt
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 47.09576138147567;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_Mittabstandstreu;
                        // The EckertIII group with the first fidelity selects kPSEckertIII; case
                        // 1569 uses the same group with CSTreue_EqualArea and so ends up as
                        // kPSEckertIV.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_EckertIII, &csTreue, 0.0, 0.0);
                        #endregion
                        break;
                    case 1568: // Mollweide
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 54.94505494505494;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_EqualArea;
                        // SetCS sets the x scale to sqrt(8) * R / pi and the y scale to sqrt(2) *
                        // R, and rewrites csTreue to CSTreue_EqualArea.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Mollweide, &csTreue, 0.0, 0.0);
                        break;
                    case 1569: // Eckert IV
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 47.09576138147567;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_EqualArea;
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_EckertIII, &csTreue, 0.0, 0.0);
                        break;
                    case 1570: // Eckert VI
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 47.09576138147567;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        csTreue = CSTreue_EqualArea;
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_EckertVI, &csTreue, 0.0, 0.0);
                        break;
                    case 1584: // sinusoidal
                        SetClipAngle(359.0 / 2); // 179.5
                        dLogScale = 44.973139335229455;
                        SetCentralMeridian(p1 * 1.0E-06);
                        SetPoleAspect(0.0);
                        // csTreue is still 0 here; the sinusoidal branch of SetCS does not read it
                        // and sets it to CSTreue_EqualArea.
                        SetCS(Regio5Projection.ProjectionGroup.kCSGroup_Sinusoidal, &csTreue, 0.0, 0.0);
                        break;
                    #endregion
                }
            }
        }
        #endregion
        #region C++ helpers
        /// <summary>
        /// Stores the two parameters and picks a PSProjectionType from the group and the fidelity
        /// behind plTreue. It sets the polar-pixel bit, cone constant and effective radii for that
        /// type, then lSwitchType and projType. It relies on dRa/dRb, clipAngle and the aspect bits
        /// being set beforehand. Groups without a case, such as kCSGroup_GaussKrueger, end as the
        /// plane type; the chosen type is returned as an int.
        /// </summary>
        private unsafe int SetCS(ProjectionGroup lGroup, int* plTreue, double dPara1, double dPara2)
        {
            // Every branch below assigns a type, so this undefined value never reaches
            // SetSwitchType.
            PSProjectionType eProjType = PSProjectionType.kPSUndefinedProjection;
            param1 = dPara1;
            param2 = dPara2;

            switch (lGroup)
            {
                case ProjectionGroup.kCSGroup_Tischsystem:
                    eProjType = PSProjectionType.kPSPlaneProjection;
                    // 0xFFFFFFFF minus a bit value is a mask with only that bit cleared; here
                    // plane points stay Cartesian.
                    uFlags = (uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel));
                    break;

                // Azimuthal maps are polar around the centre: dn = 1 leaves azimuths undivided,
                // and HasPolarPixel makes the inverse work on rho and alpha.
                case ProjectionGroup.kCSGroup_Azimutal:
                    dn = 1.0;
                    dOffsetBeta = 0;
                    uFlags |= CSFlags_HasPolarPixel;

                    switch (*plTreue)
                    {
                        case CSTreue_Mittabstandstreu:
                            eProjType = PSProjectionType.kPSKeepRadiusAzimuthal;
                            dEffRadius = RectifyingSphereRadius();
                            rClip = dEffRadius * clipAngle / Math.PI;
                            break;

                        case CSTreue_EqualArea:
                            eProjType = PSProjectionType.kPSEqualAreaAzimuthal;
                            dEffRadius = 2.0 * AuthalicSphereRadius();
                            rClip = dEffRadius * Math.Sin(0.5 * clipAngle);
                            break;

                        case CSTreue_Conform:
                            eProjType = PSProjectionType.kPSConformalAzimuthal;
                            dEffRadius = 2.0 * EqualVolumeSphereRadius();
                            rClip = dEffRadius * Math.Tan(0.5 * clipAngle);
                            break;

                        case CSTreue_Orthodrome:
                            eProjType = PSProjectionType.kPSOrthodromic_Gnomonic;
                            dEffRadius = EqualVolumeSphereRadius();
                            rClip = dEffRadius * Math.Tan(clipAngle);
                            break;

                        case CSTreue_Reifentreu:
                            eProjType = PSProjectionType.kPSOrthographic;
                            dEffRadius = EqualVolumeSphereRadius();
                            rClip = dEffRadius * Math.Sin(clipAngle);
                            break;

                        case CSTreue_Logarithmic:
                            eProjType = PSProjectionType.kPSLogarithmicAzimuthal;
                            // The floor of 1e-7 keeps log(1 + pi * dPara1) above zero before it
                            // divides the radius; dEffRadius2 keeps the floored value for the
                            // inverse's (exp(rho / R) - 1) step.
                            if (dPara1 < 0.0000001) dPara1 = 0.0000001;
                            dEffRadius = RectifyingSphereRadius();
                            dEffRadius2 = dPara1;
                            dEffRadius /= Math.Log(1.0 + Math.PI * dPara1);
                            rClip = dEffRadius * clipAngle / Math.PI;
                            break;

                        default:
                            // Any other fidelity falls back to the Qualbers type, whose value -1
                            // gets no aspect variant in SetSwitchType.
                            eProjType = PSProjectionType.kPSQualbersProjection;
                            break;
                    }
                    break;

                case ProjectionGroup.kCSGroup_Conical:
                    {
                        uFlags |= CSFlags_HasPolarPixel;
                        // The parameters are sorted, so the caller's order of the two parallels
                        // does not matter and dDelta is not negative.
                        delta1 = Math.Min(dPara1, dPara2) * dScale_GradToRad;
                        delta2 = Math.Max(dPara1, dPara2) * dScale_GradToRad;
                        double dDelta = delta2 - delta1;
                        double dMeanDelta = 0.5 * (delta1 + delta2);

                        switch (*plTreue)
                        {
                            case CSTreue_Mittabstandstreu:
                                eProjType = PSProjectionType.kPSKeepRadiusConical;
                                // Below a span of 1e-5 radians the series form replaces
                                // sin(dDelta) / dDelta, avoiding a division by a value at or near
                                // zero.
                                if (Math.Abs(dDelta) < 0.00001)
                                    dn = Math.Cos(dMeanDelta) * (1 - dDelta * dDelta / 3);
                                else
                                    dn = Math.Cos(dMeanDelta) * Math.Sin(dDelta) / dDelta;

                                dEffRadius = RectifyingSphereRadius();

                                // Exactly equal parallels take the tangent form; the general form
                                // would divide by sin(delta2) - sin(delta1) = 0.
                                if (Math.Abs(dDelta) == 0.0)
                                    dOffsetDelta = Math.Tan(delta1) - delta1;
                                else
                                    dOffsetDelta = (delta2 * Math.Sin(delta1) - delta1 * Math.Sin(delta2)) / (Math.Sin(delta2) - Math.Sin(delta1));
                                break;

                            case CSTreue_EqualArea:
                                dn = Math.Cos(dMeanDelta) * Math.Cos(0.5 * dDelta);
                                // A smaller colatitude of exactly 0 selects Lambert, with the
                                // radius scaled by 1 / cos(dDelta); any other value selects
                                // Albers, where the sign of dn sets dAspectSign.
                                if (delta1 == 0)
                                {
                                    eProjType = PSProjectionType.kPSEqualAreaLambert;
                                    dEffRadius = 2.0 * AuthalicSphereRadius() / Math.Cos(dDelta);
                                }
                                else
                                {
                                    eProjType = PSProjectionType.kPSEqualAreaAlbers;
                                    dEffRadius = AuthalicSphereRadius() * Math.Sqrt(2.0 / Math.Abs(dn));
                                    dAspectSign = (dn < 0) ? -1 : 1;

                                    // dOffsetDelta = 1 + 2 * (sin(delta1 / 2) * sin(delta2 / 2))^2
                                    // / dn, the constant the rotated Albers inverse passes to
                                    // SafeAcos.
                                    dOffsetDelta = Math.Sin(0.5 * delta1) * Math.Sin(0.5 * delta2);
                                    dOffsetDelta = 1.0 + 2.0 * dOffsetDelta * dOffsetDelta / dn;
                                }
                                break;

                            case CSTreue_Conform:
                                eProjType = PSProjectionType.kPSConformalLambert;

                                // One parallel uses cos(delta1) as the cone constant; two use the
                                // ratio of the log-sine and log-half-tangent differences.
                                if (dDelta == 0)
                                    dn = Math.Cos(delta1);
                                else
                                    dn = (Math.Log(Math.Sin(delta2)) - Math.Log(Math.Sin(delta1))) / (Math.Log(Math.Tan(0.5 * delta2)) - Math.Log(Math.Tan(0.5 * delta1)));

                                // Both radii are divided by dn, and the inverse raises rho /
                                // dEffRadius to the power 1 / dn, so the cone constant must be
                                // non-zero.
                                dEffRadius2 = EqualVolumeSphereRadius() * (1 + Math.Cos(delta1)) * Math.Pow(Math.Tan(0.5 * delta1), 1 - dn) / dn;
                                dEffRadius = EqualVolumeSphereRadius() * Math.Sin(delta1) * Math.Pow(Math.Tan(0.5 * delta1), -dn) / dn;
                                break;

                            default:
                                eProjType = PSProjectionType.kPSQualbersProjection;
                                break;
                        }

                        // Cones keep no polar angle offset, so CSPixelToCSPolarGeo measures alpha
                        // straight from the negative y axis.
                        dOffsetBeta = 0;
                    }
                    break;

                case ProjectionGroup.kCSGroup_Cylindrical:
                    // Cylindrical maps are Cartesian: the polar-pixel bit is cleared and
                    // dAspectBeta is reset to 0, replacing any tilt SetPoleAspect stored.
                    dn = 0.0;
                    uFlags = uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel);
                    // delta1 is 90 degrees minus the standard parallel, so its sine is that
                    // parallel's cosine. Example: 30 degrees gives sin(delta1) = 0.866 and a
                    // flat-map dEffRadius of about 5,516,582.
                    delta1 = 0.5 * Math.PI - dPara1 * dScale_GradToRad;
                    dAspectBeta = 0;

                    switch (*plTreue)
                    {
                        case CSTreue_Mittabstandstreu:
                            eProjType = PSProjectionType.kPSCylindricalFlatMap;
                            dEffRadius2 = RectifyingSphereRadius();
                            dEffRadius = dEffRadius2 * Math.Sin(delta1);
                            break;

                        case CSTreue_EqualArea:
                            eProjType = PSProjectionType.kPSCylindricalBehrmann;
                            // The x scale is multiplied and the y scale divided by the same sine,
                            // so their product stays the squared authalic radius.
                            dEffRadius = AuthalicSphereRadius() * Math.Sin(delta1);
                            dEffRadius2 = AuthalicSphereRadius() / Math.Sin(delta1);
                            break;

                        case CSTreue_Conform:
                            eProjType = PSProjectionType.kPSMercatorLoxodrome;
                            dEffRadius = EqualVolumeSphereRadius() * Math.Sin(delta1);
                            break;

                        default:
                            eProjType = PSProjectionType.kPSPlaneProjection;
                            break;
                    }
                    break;

                case ProjectionGroup.kCSGroup_EckertIII:
                    // Only the first fidelity yields Eckert III; every other value, including
                    // CSTreue_EqualArea from case 1569, yields Eckert IV.
                    eProjType = (*plTreue == CSTreue_Mittabstandstreu) ? PSProjectionType.kPSEckertIII : PSProjectionType.kPSEckertIV;
                    uFlags = uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel);
                    dAspectBeta = 0;
                    // Both Eckert groups use this x scale and twice it as the y scale; the
                    // constant under the square root is used as given.
                    dEffRadius = Math.Sqrt(1.7596033859537705) / Math.PI * EqualVolumeSphereRadius();
                    dEffRadius2 = 2.0 * dEffRadius;
                    break;

                case ProjectionGroup.kCSGroup_EckertVI:
                    eProjType = PSProjectionType.kPSEckertVI;

                    uFlags = uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel);
                    *plTreue = CSTreue_EqualArea;
                    dAspectBeta = 0;
                    dEffRadius = Math.Sqrt(1.7596033859537705) / Math.PI * EqualVolumeSphereRadius();
                    dEffRadius2 = 2.0 * dEffRadius;
                    break;

                case ProjectionGroup.kCSGroup_Mollweide:
                    eProjType = PSProjectionType.kPSMollweide;

                    uFlags = uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel);
                    *plTreue = CSTreue_EqualArea;
                    dAspectBeta = 0;
                    // The inverse divides y by dEffRadius2 to get the sine of its auxiliary angle,
                    // and x by dEffRadius times that angle's cosine.
                    dEffRadius = Math.Sqrt(8) * EqualVolumeSphereRadius() / Math.PI;
                    dEffRadius2 = Math.Sqrt(2) * EqualVolumeSphereRadius();
                    break;

                case ProjectionGroup.kCSGroup_Sinusoidal:
                    eProjType = PSProjectionType.kPSSinusoidal;

                    uFlags = uFlags & (0xFFFFFFFF - CSFlags_HasPolarPixel);
                    *plTreue = CSTreue_EqualArea;
                    dAspectBeta = 0;
                    // One scale only; dEffRadius2 is 0 and the sinusoidal inverse does not read
                    // it.
                    dEffRadius = EqualVolumeSphereRadius();
                    dEffRadius2 = 0.0;
                    break;

                // Sorts the parallels like the conical group, but dn is the mean of their sines
                // and the radius uses sqrt(2 / dn) without an absolute value, so dn must be
                // positive for a real radius.
                case ProjectionGroup.kCSGroup_Qualbers:
                    {
                        uFlags |= CSFlags_HasPolarPixel;
                        delta1 = Math.Min(dPara1, dPara2) * dScale_GradToRad;
                        delta2 = Math.Max(dPara1, dPara2) * dScale_GradToRad;
                        double dDelta = delta2 - delta1;
                        double dMeanDelta = 0.5 * (delta1 + delta2);

                        eProjType = PSProjectionType.kPSQualbersProjection;

                        dn = 0.5 * (Math.Sin(delta1) + Math.Sin(delta2));
                        dEffRadius = AuthalicSphereRadius() * Math.Sqrt(2.0 / dn);

                        dOffsetDelta = Math.Sin(0.5 * delta1) * Math.Sin(0.5 * delta2);
                        dOffsetDelta = 1.0 + 2.0 * dOffsetDelta * dOffsetDelta / dn;
                    }
                    break;

                default:
                    eProjType = PSProjectionType.kPSPlaneProjection;
                    break;
            }

            // lSwitchType is built from the new type and the current aspect bits first; projType
            // is then stored for later SetPoleAspect calls.
            SetSwitchType(eProjType);
            projType = (int)eProjType;
            return (int)eProjType;
        }

        /// <summary>
        /// Encodes type * 4 and adds a variant only for positive types: ellipsoid wins over aspect,
        /// then transverse (masked aspect 8), then oblique (masked 12); normal adds nothing.
        /// Example: kPSMollweide (16) oblique gives 66, while kPSQualbersProjection (-1) always
        /// gives -4.
        /// </summary>
        private void SetSwitchType(PSProjectionType eType)
        {
            lSwitchType = (int)eType * 4;

            if ((int)eType > 0 && (uFlags & CSFlags_UseEllipsoid) == CSFlags_UseEllipsoid)
                lSwitchType += CSSwitch_Ellipsoid;
            else if ((int)eType > 0 && (uFlags & CSFlags_Aspect) == CSFlags_AspectTransverse)
                lSwitchType += CSSwitch_Transverse;
            else if ((int)eType > 0 && (uFlags & CSFlags_Aspect) == CSFlags_AspectOblique)
                lSwitchType += CSSwitch_Oblique;
        }

        /// <summary>
        /// Radius of the sphere with the ellipsoid's volume, the cube root of Ra * Ra * Rb; it
        /// equals Ra when both axes match.
        /// </summary>
        private double EqualVolumeSphereRadius()
        {
            return Math.Pow(dRa * dRa * dRb, (1.0 / 3.0));
        }

        /// <summary>
        /// Rectifying radius from a series in e = (Ra - Rb) / (Ra + Rb); for a sphere e is 0 and
        /// the result is exactly Ra.
        /// </summary>
        private double RectifyingSphereRadius()
        {
            double e = (dRa - dRb) / (dRa + dRb);
            return dRa * (1 - e) * (1 - e * e) * (1 + 9.0 * e * e / 4.0 + 225.0 * Math.Pow(e, 4) / 64.0);
        }

        /// <summary>
        /// Below a squared eccentricity of 1e-10 the series form is used, because the closed form
        /// divides by dPe, which is 0 for a sphere. Example: dPe2 = 0 gives Ra * sqrt(0.5 * (1 +
        /// 1)) = Ra.
        /// </summary>
        private double AuthalicSphereRadius()
        {
            return dPe2 < 0.0000000001
                ? dRa * Math.Sqrt(0.5 * (1 + (1 - dPe2) * (1.0 + dPe2 / 3.0)))
                : dRa * Math.Sqrt(0.5 * (1 - 0.5 * (1.0 - dPe2) * Math.Log((1 - dPe) / (1 + dPe)) / dPe));
        }

        /// <summary>
        /// Stores the axes clamped to at least 1 and derives the squared eccentricity 1 - Rb^2 /
        /// Ra^2 from the arguments as passed; an Rb larger than Ra makes it negative and its square
        /// root NaN.
        /// </summary>
        private void SetEllipsoid(double Ra, double Rb)
        {
            dRa = (1.0 < Ra) ? Ra : 1.0;
            dRb = (1.0 < Rb) ? Rb : 1.0;
            dPe2 = (1.0 - Rb * Rb / (Ra * Ra));
            dPe = Math.Sqrt(dPe2);

            double dpe4 = dPe2 * dPe2;
            double dpe6 = dpe4 * dPe2;

            dMollweideA = 0.5 * dPe2 + 5.0 * dpe4 / 24.0 + 3.0 * dpe6 / 32.0;
            dMollweideB = 5.0 * dpe4 / 48.0 + 7.0 * dpe6 / 80.0;
            dMollweideC = 13.0 * dpe6 / 480.0;
        }

        private void SetClipAngle(double dClipAngleInDegree)
        {
            // Example: 179.5 degrees becomes about 3.1329 radians.
            clipAngle = dClipAngleInDegree * dScale_GradToRad;
        }

        private void SetCentralMeridian(double dMeridianInDegree)
        {
            // Example: 10 degrees becomes about 0.17453 radians.
            dCentralMeridian = dMeridianInDegree * dScale_GradToRad;
        }

        /// <summary>
        /// Sets the aspect from a pole distance in degrees, treating values outside 0 to 180 as 0.
        /// The cosine's sign sets dAspectSign and the southern bit. A cosine of exactly 1 or -1 is
        /// normal, one below 1e-15 in magnitude is transverse, and anything else is oblique; the
        /// last two copy the angle into dAspectBeta. It ends by rebuilding lSwitchType from
        /// projType.
        /// </summary>
        private void SetPoleAspect(double dPoleAspectInDegree)
        {
            const double dEps = 1.0E-15;

            if (dPoleAspectInDegree < 0.0 || dPoleAspectInDegree > 180.0)
                dPoleAspectInDegree = 0.0;

            poleDistAspect = dPoleAspectInDegree * dScale_GradToRad;
            double cos = Math.Cos(poleDistAspect);
            dAspectSign = (cos >= 0.0) ? 1 : -1;

            // The cast truncates toward zero, so only a cosine of exactly 1 or -1 counts as
            // normal; 0.5, for example, becomes 0.
            bool bNormal = (long)cos != 0.0;
            // At 90 degrees the computed cosine is about 6e-17, not 0, hence the tolerance.
            bool bTransverse = Math.Abs(cos) < dEps;

            if (cos < 0.0)
                uFlags |= CSFlags_AspectSouthern;
            else
                uFlags &= 0xFFFFFFFF - CSFlags_AspectSouthern;

            if (bNormal)
                uFlags |= CSFlags_AspectNormal;
            else
                uFlags &= 0xFFFFFFFF - CSFlags_AspectNormal;

            if (bTransverse)
            {
                uFlags |= CSFlags_AspectTransverse;
                dAspectBeta = poleDistAspect;
            }
            else
                uFlags &= 0xFFFFFFFF - CSFlags_AspectTransverse;

            // Oblique sets both aspect bits (12); both were cleared just above in this case, so
            // the masked value reads 12.
            if (!bTransverse && !bNormal)
            {
                uFlags |= CSFlags_AspectOblique;
                dAspectBeta = poleDistAspect;
            }

            // Before SetCS has run, projType is still 0, so this leaves lSwitchType at 0 until
            // SetCS writes the real key.
            SetSwitchType((PSProjectionType)projType);
        }

        #region map projection conversion

        /// <summary>
        /// Explicit layout overlays three names on the same two doubles: x/lambda/rho at offset 0
        /// and y/phi/alpha at offset 8. Writing one alias changes the others, which lets Cartesian
        /// input, polar input and geographic output share one struct.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 4)]
        private struct TpCSPoint
        {
            [FieldOffset(0)]
            public double x;

            [FieldOffset(8)]
            public double y;

            [FieldOffset(0)]
            public double lambda;

            [FieldOffset(8)]
            public double phi;

            [FieldOffset(0)]
            public double rho;

            [FieldOffset(8)]
            public double alpha;

            public DPOINT ToDPOINT()
            {
                return new DPOINT { x = x, y = y };
            }
        }

        /// <summary>
        /// Plain result pair in degrees: x is the longitude and y the latitude.
        /// </summary>
        private struct DPOINT
        {
            public double x;
            public double y;
        }

        /// <summary>
        /// Converts logical map units to geographic degrees. It divides by dLogScale, converts to
        /// rho/alpha when the polar bit is set, inverts the projection in radians and scales to
        /// degrees. On failure it returns false and leaves gradGeoPoint at (0, 0).
        /// </summary>
        private bool CS_LogUnitsToGradGeo(Point logPoint, out DPOINT gradGeoPoint)
        {
            gradGeoPoint = new DPOINT();

            TpCSPoint CSPixelPoint = new TpCSPoint();
            TpCSPoint GradGeoPoint = new TpCSPoint();

            // Example: a logical x of 785 with dLogScale 78.49 becomes about 10.0 projected units.
            CSPixelPoint.x = logPoint.X / (double)dLogScale;
            CSPixelPoint.y = logPoint.Y / (double)dLogScale;

            // polar points are given in special coordinates here, convert them back to true values
            if ((uFlags & CSFlags_HasPolarPixel) != 0)
                CSPixelPoint = CSPixelToCSPolarGeo(CSPixelPoint);

            // GradGeoPoint is filled through its lambda/phi aliases and read below through x/y,
            // which share the same storage.
            if (!CSGeoToRadGeo(ref CSPixelPoint, ref GradGeoPoint))
                return false;

            gradGeoPoint.x = GradGeoPoint.x * dScale_RadToGrad;
            gradGeoPoint.y = GradGeoPoint.y * dScale_RadToGrad;

            return true;
        }

        private TpCSPoint CSPixelToCSPolarGeo(TpCSPoint CSPixelPoint)
        {
            TpCSPoint CSPoint = new TpCSPoint();

            // we have some special coordinates for polar points
            if ((uFlags & CSFlags_HasPolarPixel) != 0)
            {
                // rho is the distance from the map origin. alpha = atan2(x, -y) is measured from
                // the negative y axis toward positive x, so (0, -1) gives 0 and (1, 0) gives pi/2,
                // before dOffsetBeta is subtracted.
                CSPoint.rho = Math.Sqrt(CSPixelPoint.x * CSPixelPoint.x + CSPixelPoint.y * CSPixelPoint.y);

                // At the origin the angle is set to 0 directly.
                if (CSPoint.rho == 0.0)
                    CSPoint.alpha = 0.0;
                else
                    CSPoint.alpha = Math.Atan2(CSPixelPoint.x, -CSPixelPoint.y) - dOffsetBeta;
            }
            else
            {
                CSPoint.x = CSPixelPoint.x;
                CSPoint.y = CSPixelPoint.y;
            }
            return CSPoint;
        }

        /// <summary>
        /// Inverts projected coordinates, Cartesian or rho/alpha as each case expects, into
        /// radians, chosen by lSwitchType. Normal-aspect cases turn the polar distance p into
        /// latitude and longitude directly; transverse and oblique cases pass the angles to
        /// InvChangeAspect. An lSwitchType without a case copies the input and returns false, and
        /// any exception also returns false.
        /// </summary>
        private bool CSGeoToRadGeo(ref TpCSPoint pCSGeoPoint, ref TpCSPoint pRadGeoPoint)
        {
            bool retVal = true;
            try
            {
                double p, alpha;

                switch (lSwitchType)
                {
                    #region Plane
                    case (int)PSProjectionType.kPSPlaneProjection * CSSwitch_Factor:
                        pRadGeoPoint.x = pCSGeoPoint.x;
                        pRadGeoPoint.y = pCSGeoPoint.y;
                        break;
                    #endregion

                    #region Azimuthal
                    // equidistant
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor:
                        // p is the angular distance from the pole: rho = dEffRadius * pi / 4 gives
                        // p = pi / 4 and a latitude of 45 degrees when dAspectSign is +1. The
                        // longitude is the sign-adjusted azimuth plus the central meridian,
                        // wrapped to plus or minus pi.
                        p = pCSGeoPoint.rho / dEffRadius;
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        // Transverse and oblique share one path: InvChangeAspect tilts the
                        // pole-relative point (alpha, p) by dAspectBeta.
                        p = pCSGeoPoint.rho / dEffRadius;
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // azimuthal equal area
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor:
                        // Inverts rho = dEffRadius * sin(p / 2); SafeAsin pins rho beyond
                        // dEffRadius to p = pi.
                        p = 2 * SafeAsin(pCSGeoPoint.rho / dEffRadius);
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        p = 2 * SafeAsin(pCSGeoPoint.rho / dEffRadius);
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // azimuthal conformal
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor:
                        // Inverts rho = dEffRadius * tan(p / 2), which has no range limit, so no
                        // clamp is needed.
                        p = 2 * Math.Atan(pCSGeoPoint.rho / dEffRadius);
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        p = 2 * Math.Atan(pCSGeoPoint.rho / dEffRadius);
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // gnomonic
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor:
                        // Polar distance from atan of twice rho over the radius; atan keeps it
                        // below pi / 2 for any rho.
                        p = Math.Atan(pCSGeoPoint.rho / dEffRadius * 2.0);
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Oblique:
                        p = Math.Atan(pCSGeoPoint.rho / dEffRadius * 2.0);
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // orthographic
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor:
                        // p = asin(rho / dEffRadius), pinned to pi / 2 for points outside the
                        // projected disc.
                        p = SafeAsin(pCSGeoPoint.rho / dEffRadius);
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Oblique:
                        p = SafeAsin(pCSGeoPoint.rho / dEffRadius);
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;
                    #endregion

                    #region Conical
                    // equidistant
                    case (int)PSProjectionType.kPSKeepRadiusConical * CSSwitch_Factor:
                        // The polar distance is rho / dEffRadius minus dOffsetDelta, and the
                        // azimuth is divided by dn to undo the cone's angle compression.
                        p = pCSGeoPoint.rho / dEffRadius - dOffsetDelta;
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha / dn, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSKeepRadiusConical * CSSwitch_Factor + CSSwitch_Transverse:
                        p = pCSGeoPoint.rho / dEffRadius - dOffsetDelta;
                        // Here too the azimuth is divided by dn before the tilt is applied.
                        alpha = pCSGeoPoint.alpha / dn;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // Albers
                    case (int)PSProjectionType.kPSEqualAreaAlbers * CSSwitch_Factor:
                        // With delta values from the byte-code constructor, which passes 90
                        // degrees minus each latitude, these two values are the standard latitudes
                        // in radians.
                        double dColat1 = (Math.PI / 2) - delta1;
                        double dColat2 = (Math.PI / 2) - delta2;
                        double dConeN = (Math.Sin(dColat1) + Math.Sin(dColat2)) / 2.0;
                        double dConeC = Math.Cos(dColat1) * Math.Cos(dColat1) + 2.0 * dConeN * Math.Sin(dColat1);
                        // When the two values sum below 0, alpha is moved by pi into the other
                        // half-turn before the division by the cone constant.
                        double dConeAlpha = (dColat1 + dColat2 < 0.0)
                            ? ((pCSGeoPoint.alpha < 0.0) ? pCSGeoPoint.alpha + Math.PI : pCSGeoPoint.alpha - Math.PI)
                            : pCSGeoPoint.alpha;
                        pRadGeoPoint.lambda = AspectLambda((dConeAlpha - dOffsetBeta) / dConeN, -dCentralMeridian);
                        // The latitude is asin((C - rho'^2) / (2 * n)) with rho' = 2 * n * rho /
                        // dEffRadius, clamped by SafeAsin.
                        double dConeRho = pCSGeoPoint.rho * dConeN / dEffRadius * 2.0;
                        pRadGeoPoint.phi = SafeAsin((dConeC - dConeRho * dConeRho) / 2.0 / dConeN);
                        break;
                    case (int)PSProjectionType.kPSEqualAreaAlbers * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEqualAreaAlbers * CSSwitch_Factor + CSSwitch_Oblique:
                        // Uses the stored offset: p = acos(dOffsetDelta - (rho / dEffRadius)^2),
                        // then divides the azimuth by dn.
                        p = pCSGeoPoint.rho / dEffRadius;
                        p = SafeAcos(dOffsetDelta - p * p);
                        alpha = pCSGeoPoint.alpha / dn;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // Lambert equal area
                    case (int)PSProjectionType.kPSEqualAreaLambert * CSSwitch_Factor:
                    // All three switch values of this type use the same normal-aspect formula.
                    case (int)PSProjectionType.kPSEqualAreaLambert * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEqualAreaLambert * CSSwitch_Factor + CSSwitch_Oblique:
                        p = 2 * SafeAsin(pCSGeoPoint.rho / dEffRadius);
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha / dn, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;

                    // Lambert conformal
                    case (int)PSProjectionType.kPSConformalLambert * CSSwitch_Factor:
                        // p = 2 * atan((rho / dEffRadius)^(1 / dn)). Example: dn = 1 and rho =
                        // dEffRadius give p = pi / 2, a latitude of 0.
                        p = 2 * Math.Atan(Math.Pow(pCSGeoPoint.rho / dEffRadius, 1.0 / dn));
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha / dn, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * ((Math.PI / 2) - p);
                        break;
                    case (int)PSProjectionType.kPSConformalLambert * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSConformalLambert * CSSwitch_Factor + CSSwitch_Oblique:
                        p = 2 * Math.Atan(Math.Pow(pCSGeoPoint.rho / dEffRadius, 1.0 / dn));
                        alpha = pCSGeoPoint.alpha / dn;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // Qualbers
                    case (int)PSProjectionType.kPSQualbersProjection * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSQualbersProjection * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSQualbersProjection * CSSwitch_Factor + CSSwitch_Oblique:
                        // Same acos-based polar distance as the tilted Albers case, followed by
                        // the rotation.
                        p = pCSGeoPoint.rho / dEffRadius;
                        p = SafeAcos(dOffsetDelta - p * p);
                        alpha = pCSGeoPoint.alpha / dn;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;
                    #endregion

                    #region Cylindric
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor + CSSwitch_Ellipsoid:
                        // x / dEffRadius is the longitude offset and y / dEffRadius2 the latitude;
                        // the ellipsoid variant uses the same formula. Example: y = 6,370,000 * pi
                        // / 4 with dEffRadius2 of 6,370,000 gives 45 degrees.
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.x / dEffRadius, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * pCSGeoPoint.y / dEffRadius2;
                        break;
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor + CSSwitch_Oblique:
                        // The tilted form turns y into a polar distance and x into an azimuth,
                        // using the two scales in swapped roles.
                        p = (Math.PI / 2) - pCSGeoPoint.y / dEffRadius;
                        alpha = pCSGeoPoint.x / dEffRadius2;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Ellipsoid:
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.x / dEffRadius, -dCentralMeridian);
                        // The latitude is asin(y / dEffRadius2), pinned to plus or minus pi / 2.
                        pRadGeoPoint.phi = dAspectSign * SafeAsin(pCSGeoPoint.y / dEffRadius2);
                        break;
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Oblique:
                        alpha = pCSGeoPoint.x / dEffRadius;
                        // In the tilted form y yields the polar distance through acos instead.
                        p = SafeAcos(pCSGeoPoint.y / dEffRadius2);
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Ellipsoid:
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.x / dEffRadius, -dCentralMeridian);
                        // 2 * atan(exp(y / dEffRadius)) - pi / 2; y = 0 gives 2 * atan(1) - pi / 2
                        // = 0. dAspectSign multiplies only the first term.
                        pRadGeoPoint.phi = dAspectSign * 2 * Math.Atan(Math.Exp(pCSGeoPoint.y / dEffRadius)) - Math.PI / 2;
                        break;

                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Transverse:
                        // Transverse inverse from tanh(x / R) and tan(y / R); when cos(phi) is 0
                        // the longitude offset is taken as 0 instead of dividing by it.
                        double dtanhx = Math.Tanh(pCSGeoPoint.x / dEffRadius);
                        double dtany = Math.Tan(pCSGeoPoint.y / dEffRadius);

                        pRadGeoPoint.phi = Math.Atan(dtany * Math.Sqrt((1 - dtanhx * dtanhx) / (1 + dtanhx * dtanhx * dtany * dtany)));
                        double dcosphi = Math.Cos(pRadGeoPoint.phi);
                        alpha = (dcosphi != 0.0) ? SafeAsin(dtanhx / dcosphi) : 0.0;
                        pRadGeoPoint.lambda = AspectLambda(alpha, -dCentralMeridian);
                        break;

                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Oblique:
                        alpha = pCSGeoPoint.x / dEffRadius;
                        // Turns y into the polar distance pi - 2 * atan(exp(y / R)), so y = 0
                        // gives pi / 2, and tilts it by dAspectBeta.
                        p = Math.PI - 2 * Math.Atan(Math.Exp(pCSGeoPoint.y / dEffRadius));
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;
                    #endregion

                    #region Pseudocylindric
                    // Eckert III
                    case (int)PSProjectionType.kPSEckertIII * CSSwitch_Factor:
                        // Latitudes beyond plus or minus pi / 2 are pinned to the pole and given
                        // the central meridian as longitude.
                        pRadGeoPoint.phi = pCSGeoPoint.y / dEffRadius2 * dAspectSign;

                        if (pRadGeoPoint.phi > Math.PI / 2)
                        {
                            pRadGeoPoint.phi = Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else if (pRadGeoPoint.phi < -Math.PI / 2)
                        {
                            pRadGeoPoint.phi = -Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else
                        {
                            // At the equator the square root is 1, so the divisor is 2 *
                            // dEffRadius; it shrinks as the latitude grows.
                            pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.x / (dEffRadius * (1.0 + Math.Sqrt(1.0 - 0.4052847345693511 * pRadGeoPoint.phi * pRadGeoPoint.phi))), -dCentralMeridian);
                        }
                        break;
                    case (int)PSProjectionType.kPSEckertIII * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEckertIII * CSSwitch_Factor + CSSwitch_Oblique:
                        p = Math.PI / 2 - pCSGeoPoint.y / dEffRadius2;

                        if (p > Math.PI)
                        {
                            p = Math.PI;
                            alpha = 0;
                        }
                        else if (p < 0.0)
                        {
                            p = 0.0;
                            alpha = 0;
                        }
                        else
                        {
                            // pCSGeoPoint.phi shares storage with pCSGeoPoint.y, so this square
                            // root takes the raw projected y.
                            alpha = pCSGeoPoint.x / (dEffRadius * (1.0 + Math.Sqrt(1.0 - 0.4052847345693511 * pCSGeoPoint.phi * pCSGeoPoint.phi)));
                        }

                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // Eckert IV
                    case (int)PSProjectionType.kPSEckertIV * CSSwitch_Factor:
                        // First recovers an auxiliary angle dp from y, clamped by SafeAsin, then
                        // the latitude from dp and its sine and cosine; the constants are used as
                        // given.
                        double dp = SafeAsin(pCSGeoPoint.y * Math.Sqrt(7.141592653589793) / 2.0 / Math.Sqrt(Math.PI) / 2.36833142627 / dEffRadius);
                        pRadGeoPoint.phi = SafeAsin((dp + Math.Sin(dp) * Math.Cos(dp) + 2.0 * Math.Sin(dp)) / 3.5707963267948966);

                        if (pRadGeoPoint.phi > Math.PI / 2)
                        {
                            pRadGeoPoint.phi = Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else if (pRadGeoPoint.phi < -Math.PI / 2)
                        {
                            pRadGeoPoint.phi = -Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else
                        {
                            // The longitude offset is x divided by a term that contains 1 +
                            // cos(dp).
                            pRadGeoPoint.lambda = AspectLambda(Math.Sqrt(22.43597501544853) * pCSGeoPoint.x / (2 * 2.36833142627 * dEffRadius * (1.0 + Math.Cos(dp))), -dCentralMeridian);
                        }
                        break;

                    // Eckert VI
                    case (int)PSProjectionType.kPSEckertVI * CSSwitch_Factor:
                        // Both coordinates are scaled by dAspectSign and the same constant before
                        // the auxiliary angle da is derived from y.
                        double dpX = (pCSGeoPoint.x / dEffRadius) * dAspectSign / 2.267508026688;
                        double dpY = (pCSGeoPoint.y / dEffRadius) * dAspectSign / 2.267508026688;
                        double da = dpY * Math.Sqrt(5.141592653589793) / 2.0;
                        double dt = 2.0 * (da + Math.Sin(da)) / 5.141592653589793;
                        pRadGeoPoint.phi = SafeAsin(dt);

                        if (pRadGeoPoint.phi > Math.PI / 2)
                        {
                            pRadGeoPoint.phi = Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else if (pRadGeoPoint.phi < -Math.PI / 2)
                        {
                            pRadGeoPoint.phi = -Math.PI / 2;
                            pRadGeoPoint.lambda = AspectLambda(0, -dCentralMeridian);
                        }
                        else
                        {
                            // The longitude offset divides by 2 * cos(da / 2)^2.
                            pRadGeoPoint.lambda = AspectLambda(Math.Sqrt(5.141592653589793) * dpX /
                                (2 * Math.Cos(da / 2.0) * Math.Cos(da / 2.0)), -dCentralMeridian);
                        }
                        break;

                    // Mollweide
                    case (int)PSProjectionType.kPSMollweide * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSMollweide * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSMollweide * CSSwitch_Factor + CSSwitch_Oblique:

                        // Starts as y / dEffRadius2, the sine of the auxiliary angle. At or beyond
                        // plus or minus 1 the point is pinned to polar distance pi or 0 with alpha
                        // 0; otherwise acos of (sin(2 * angle) + 2 * angle) / pi gives the polar
                        // distance. All three switch values share this path; with dAspectBeta 0 it
                        // matches the normal aspect.
                        double phi = pCSGeoPoint.y / dEffRadius2;

                        if (phi >= 1)
                        {
                            alpha = 0;
                            p = Math.PI;
                        }
                        else if (phi <= -1)
                        {
                            alpha = 0;
                            p = 0.0;
                        }
                        else
                        {
                            phi = SafeAsin(phi);
                            // The cosine is strictly positive here, since the branches above
                            // exclude a sine of plus or minus 1.
                            alpha = pCSGeoPoint.x / (dEffRadius * Math.Cos(phi));
                            p = SafeAcos((Math.Sin(2 * phi) + 2 * phi) / Math.PI);
                        }

                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;

                    // sinusoidal
                    case (int)PSProjectionType.kPSSinusoidal * CSSwitch_Factor:
                        // The latitude is y / R. At cos(phi) = 0 the offset is 0 instead of a
                        // division by zero, and the wrapped longitude is multiplied by dAspectSign
                        // once more.
                        pRadGeoPoint.phi = dAspectSign * pCSGeoPoint.y / dEffRadius;
                        double cosphi = Math.Cos(pRadGeoPoint.phi);

                        if (cosphi == 0)
                        {
                            alpha = 0;
                        }
                        else
                        {
                            alpha = pCSGeoPoint.x / (dEffRadius * cosphi);
                        }

                        pRadGeoPoint.lambda = dAspectSign * AspectLambda(dAspectSign * alpha, -dCentralMeridian);
                        break;
                    case (int)PSProjectionType.kPSSinusoidal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSSinusoidal * CSSwitch_Factor + CSSwitch_Oblique:
                        // Tilted form: y becomes a polar distance, and x is divided by the radius
                        // times its sine, with 0 used when that sine is 0.
                        p = Math.PI / 2 - pCSGeoPoint.y / dEffRadius;
                        double sinp = Math.Sin(p);

                        if (sinp == 0)
                        {
                            alpha = 0;
                        }
                        else
                        {
                            alpha = pCSGeoPoint.x / (dEffRadius * sinp);
                        }

                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;
                    #endregion

                    #region Logarithmic projection
                    case (int)PSProjectionType.kPSLogarithmicAzimuthal * CSSwitch_Factor:
                        // Inverts the logarithmic radius: p = (exp(rho / dEffRadius) - 1) /
                        // dEffRadius2, using the floored parameter stored by SetCS.
                        p = (Math.Exp(pCSGeoPoint.rho / dEffRadius) - 1) / dEffRadius2;
                        pRadGeoPoint.lambda = AspectLambda(dAspectSign * pCSGeoPoint.alpha, -dCentralMeridian);
                        pRadGeoPoint.phi = dAspectSign * (Math.PI / 2 - p);
                        break;

                    case (int)PSProjectionType.kPSLogarithmicAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSLogarithmicAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        p = (Math.Exp(pCSGeoPoint.rho / dEffRadius) - 1) / dEffRadius2;
                        alpha = pCSGeoPoint.alpha;
                        InvChangeAspect(alpha, p, dCentralMeridian, dAspectBeta, ref pRadGeoPoint);
                        break;
                    #endregion

                    default:
                        // Unrecognized keys, for example an ellipsoid variant of an azimuthal type
                        // (1 * 4 + 3 = 7), copy the input unchanged and report failure.
                        pRadGeoPoint = pCSGeoPoint;
                        retVal = false;
                        break;
                }
            }
            catch
            {
                // Any exception from the formulas becomes a false result instead of propagating.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Clamps to [-1, 1] before acos; a NaN argument fails both tests and returns acos(1) = 0.
        /// </summary>
        private double SafeAcos(double arg)
        {
            if (Math.Abs(arg) <= 1.0)
                return Math.Acos(arg);

            return (arg < 0.0) ? Math.Acos(-1.0) : Math.Acos(1.0);
        }

        /// <summary>
        /// Clamps to [-1, 1] before asin; a NaN argument fails both tests and returns asin(1) = pi
        /// / 2.
        /// </summary>
        private double SafeAsin(double arg)
        {
            if (Math.Abs(arg) <= 1.0)
                return Math.Asin(arg);

            return (arg < 0.0) ? Math.Asin(-1.0) : Math.Asin(1.0);
        }

        /// <summary>
        /// Subtracts the second argument; callers pass minus the central meridian, so it is added.
        /// Inputs within plus or minus 2 * pi take one modPi shift, and larger ones are first
        /// reduced by IEEERemainder. Example: 200 degrees (3.491 radians) becomes -160 degrees.
        /// </summary>
        private double AspectLambda(double dLambda, double dCentralMeridian)
        {
            dLambda = dLambda - dCentralMeridian;

            return (Math.Abs(dLambda) <= 2.0 * Math.PI)
                     ? modPi(dLambda)
                     : modPi(Math.IEEERemainder(dLambda, 2.0 * Math.PI));
        }

        /// <summary>
        /// Turns a point given by azimuth lambda and polar distance delta about a pole tilted by
        /// beta into geographic latitude and longitude. ax1 is the sine of the latitude and ax2/ax3
        /// the horizontal components; lambda0 is added before wrapping. With beta = 0 it reduces to
        /// latitude pi / 2 - delta and longitude lambda + lambda0.
        /// </summary>
        private void InvChangeAspect(double lambda, double delta, double lambda0, double beta, ref TpCSPoint pAspectPoint)
        {
            double ax2 = (Math.Cos(lambda) * Math.Sin(delta) * Math.Cos(-beta) - Math.Cos(delta) * Math.Sin(-beta));
            double ax3 = Math.Sin(lambda) * Math.Sin(delta);
            double ax1 = (Math.Cos(lambda) * Math.Sin(delta) * Math.Sin(-beta) + Math.Cos(delta) * Math.Cos(-beta));

            pAspectPoint.phi = SafeAsin(ax1);
            pAspectPoint.lambda = modPi(Math.Atan2(ax3, ax2) + lambda0);
        }

        /// <summary>
        /// Shifts by a single 2 * pi, so only inputs within plus or minus 3 * pi land in [-pi, pi];
        /// AspectLambda reduces larger values first. Exactly pi is returned unchanged.
        /// </summary>
        private double modPi(double dAlpha)
        {
            if (dAlpha > Math.PI)
                return dAlpha - 2.0 * Math.PI;

            if (dAlpha < -Math.PI)
                return dAlpha + 2.0 * Math.PI;

            return dAlpha;
        }
        #endregion
        #endregion

        /// <summary>
        /// Writes the full state in the order the BinaryReader constructor reads it: projType,
        /// lSwitchType, uFlags, then 26 doubles. Derived values are written as they are, so reading
        /// them back restores the key and the radii without running SetCS again.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            bw.Write(projType);
            bw.Write(lSwitchType);
            bw.Write(uFlags);
            bw.Write(dAspectSign);
            bw.Write(dn);
            bw.Write(delta1);
            bw.Write(delta2);
            bw.Write(dCentralMeridian);
            bw.Write(poleDistAspect);
            bw.Write(dAspectBeta);
            bw.Write(dOffsetBeta);
            bw.Write(scaleR1);
            bw.Write(scaleR2);
            bw.Write(dEffRadius);
            bw.Write(dEffRadius2);
            bw.Write(dOffsetDelta);
            bw.Write(clipAngle);
            bw.Write(rClip);
            bw.Write(dLogScale);
            bw.Write(param1);
            bw.Write(param2);
            bw.Write(dRa);
            bw.Write(dRb);
            bw.Write(dEllipsoidRb);
            bw.Write(dPe);
            bw.Write(dPe2);
            bw.Write(dMollweideA);
            bw.Write(dMollweideB);
            bw.Write(dMollweideC);
        }

        #region public methods
        /// <summary>
        /// Converts a point in logical map units to geographic coordinates in millionths of a
        /// degree, rounded (x longitude, y latitude); 8.5 degrees becomes 8,500,000. The success
        /// flag is not checked, so a failed conversion comes back as (0, 0).
        /// </summary>
        public Point Unproject(Point p)
        {
            DPOINT dp;
            CS_LogUnitsToGradGeo(p, out dp);
            return new Point((int)Math.Round(dp.x * 1000000.0), (int)Math.Round(dp.y * 1000000.0));
        }

        /// <summary>
        /// Multiplies a size by the SizeFactor of the current lSwitchType; zero returns 0 without
        /// reading SizeFactor.
        /// </summary>
        public double ConvertToMapUnits(int oldSize)
        {
            if (oldSize == 0)
                return 0.0;

            return oldSize * SizeFactor;
        }
        
        /// <summary>
        /// Divides by the same SizeFactor; the float argument is widened to double, and zero
        /// returns 0 without reading the factor.
        /// </summary>
        public double ConvertFromMapUnits(float newSize)
        {
            if (newSize == 0)
                return 0.0;

            return newSize / SizeFactor;
        }
        #endregion

        #region internal definitions
        /// <summary>
        /// Projection kinds. The unassigned members count up from 0, kPSKeepRadiusAzimuthal 1
        /// through kPSSinusoidal 17. Their values times 4 form the base of lSwitchType; kPSEckertVI
        /// 201, for example, gives 804.
        /// </summary>
        private enum PSProjectionType
        {
            kPSUndefinedProjection = -2,
            kPSQualbersProjection = -1,
            kPSPlaneProjection = 0,
            kPSKeepRadiusAzimuthal,
            kPSEqualAreaAzimuthal,
            kPSConformalAzimuthal,
            kPSOrthodromic_Gnomonic,
            kPSOrthographic,
            kPSKeepRadiusConical,
            kPSEqualAreaAlbers,
            kPSEqualAreaLambert,
            kPSConformalLambert,
            kPSCylindricalFlatMap,
            kPSCylindricalBehrmann,
            kPSMercatorLoxodrome,
            kPSUnnamed13,
            kPSUnnamed14,
            kPSEckertIII, //15
            kPSMollweide,
            kPSSinusoidal,

            // Sonderprojektionen
            kPSLogarithmicAzimuthal = 100,
            kPSTransverseMercator = 101,

            kPSEckertIV = 200,
            kPSEckertVI = 201
        }

        /// <summary>
        /// Groups SetCS switches on; after kCSGroup_EckertIII = 4 the members continue from 5 to 8.
        /// SetCS has no case for kCSGroup_GaussKrueger, so that group ends as the plane type.
        /// </summary>
        private enum ProjectionGroup
        {
            kCSGroup_Qualbers = -1,
            kCSGroup_Tischsystem = 0,
            kCSGroup_Azimutal = 1,
            kCSGroup_Conical = 2,
            kCSGroup_Cylindrical = 3,
            kCSGroup_EckertIII = 4,
            kCSGroup_Mollweide,
            kCSGroup_Sinusoidal,
            kCSGroup_GaussKrueger,
            kCSGroup_EckertVI
        }
        #endregion
        #region SizeFactor
        /// <summary>
        /// Factor used by ConvertToMapUnits and ConvertFromMapUnits, chosen by lSwitchType. The two
        /// conical cases derive it from dLogScale and dEffRadius, the others use fixed values, and
        /// an unlisted key gets 1.0; kPSEqualAreaLambert (switch 32) is one example.
        /// </summary>
        private double SizeFactor
        {
            get
            {
                // The NaN start is always replaced, because the switch has a default.
                double val = Double.NaN;
                switch (lSwitchType)
                {
                    case (int)PSProjectionType.kPSPlaneProjection * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 2.2263899709453644E-05;
                        break;
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 1.0018754655850759E-05;
                        break;
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 9.020047856574747E-06;
                        break;
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 1.2756274408885708E-05;
                        break;
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 2.00375086281847E-05;
                        break;
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 1.0018754446027957E-05;
                        break;
                    case (int)PSProjectionType.kPSKeepRadiusConical * CSSwitch_Factor:
                        // Depends on the state SetCS produced, so the factor changes with the
                        // standard parallels; the constant is used as given.
                        val = (6378.13720703125 / (dLogScale * dEffRadius));
                        break;
                    case (int)PSProjectionType.kPSQualbersProjection * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSEqualAreaAlbers * CSSwitch_Factor:
                        val = 4.06819105426950753e-05;
                        break;
                    case (int)PSProjectionType.kPSConformalLambert * CSSwitch_Factor:
                        val = 6378.13720703125 / (dLogScale * dEffRadius / 1.791917701);
                        break;
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor:
                        val = 2.1260457413565154E-05;
                        break;
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Transverse:
                        val = 2.126045785674539E-05;
                        break;
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Oblique:
                        val = 2.8347406988149248E-05;
                        break;
                    case (int)PSProjectionType.kPSEckertIII * CSSwitch_Factor:
                        val = 2.5175905684622532E-05;
                        break;
                    case (int)PSProjectionType.kPSMollweide * CSSwitch_Factor:
                        val = 1.8223249582881968E-05;
                        break;
                    case (int)PSProjectionType.kPSSinusoidal * CSSwitch_Factor:
                        val = 2.2263899817096132E-05;
                        break;
                    case (int)PSProjectionType.kPSEckertIV * CSSwitch_Factor:
                        val = 2.1260457387706807E-05;
                        break;
                    case (int)PSProjectionType.kPSEckertVI * CSSwitch_Factor:
                        val = 2.22057904520434E-05;
                        break;
                    default:
                        val = 1.0;
                        break;                   
                }
                return val;
            }
        }
        #endregion
        #region CreateProjectionCode
        /// <summary>
        /// Writes a code in the layout the byte-code constructor reads, chosen by lSwitchType: a
        /// zero-filled 64-byte buffer with the ID at byte 0 and integers at bytes 2, 6 and 10, plus
        /// 14 for ID 320. Radian fields become millionths of a degree through * 1.8E+08 / pi, so a
        /// central meridian of 0.174533 radians gives 10,000,000. A key with no case returns all
        /// zeros.
        /// </summary>
        public unsafe byte[] CreateProjectionCode()
        {
            byte[] code = new byte[64];
            fixed (byte* data = code)
            {
                int p0, p1;

                switch (lSwitchType)
                {
                    #region unentzerrt
                    // The plane type writes ID 16 with no parameters, which the constructor reads
                    // as the simple cylinder at meridian 0 and parallel 0.
                    case (int)PSProjectionType.kPSPlaneProjection * CSSwitch_Factor:
                        *(short*)data = 16;
                        break;
                    // param1 holds the parallel in degrees, so |param1 * 1e6| restores p2 without
                    // its sign.
                    case (int)PSProjectionType.kPSCylindricalFlatMap * CSSwitch_Factor: // simple cylindrical
                        *(short*)data = 16;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = (int)Math.Round(Math.Abs(param1 * 1.0E+06));
                        break;
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor: // slightly stretched cylindrical
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSCylindricalBehrmann * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 32;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = (int)Math.Round(Math.Abs(param1 * 1.0E+06));
                        break;
                    // Only the meridian is written; the constructor's case 64 does not read p2
                    // either.
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor: // strongly stretched cylindrical
                        *(short*)data = 64;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Transverse: // strongly stretched cylindrical, transverse
                        *(short*)data = 192;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    // Besides the meridian, writes the pole distance and both SetCS parameters,
                    // each through the radian conversion.
                    case (int)PSProjectionType.kPSMercatorLoxodrome * CSSwitch_Factor + CSSwitch_Oblique: // strongly stretched cylindrical, oblique
                        *(short*)data = 320;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        *(int*)(data + 10) = (int)Math.Round(param1 * 1.8E+08 / Math.PI);
                        *(int*)(data + 14) = (int)Math.Round(param2 * 1.8E+08 / Math.PI);
                        break;
                    #endregion
                    #region quasiequidistant
                    case (int)PSProjectionType.kPSKeepRadiusConical * CSSwitch_Factor: // conical two standard parallels
                        *(short*)data = 528;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);

                        // The params are colatitudes in degrees, so 90,000,000 minus them restores
                        // the latitudes, and the smaller one goes to byte 6. Example: param1 60
                        // and param2 30 give p0 30,000,000 and p1 60,000,000, written in that
                        // order.
                        p0 = 90000000 - (int)Math.Round(param1 * 1.0E+06);
                        p1 = 90000000 - (int)Math.Round(param2 * 1.0E+06);
                        if (p0 < p1)
                        {
                            *(int*)(data + 6) = p0;
                            *(int*)(data + 10) = p1;
                        }
                        else
                        {
                            *(int*)(data + 6) = p1;
                            *(int*)(data + 10) = p0;
                        }
                        break;
                    #endregion
                    #region azimutal
                    // Azimuthal codes store 90 degrees minus the pole distance, the p2 the
                    // constructor consumed; a pole distance of 40 degrees gives 50,000,000.
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor: // equidistant azimuthal
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSKeepRadiusAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 1424;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = 90000000 - (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor: // equal area azimuthal
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSEqualAreaAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 1440;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = 90000000 - (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor: // conform azimuthal / stereografic
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSConformalAzimuthal * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 1472;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = 90000000 - (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor: // gnomonic
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthodromic_Gnomonic * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 1409;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = 90000000 - (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor: // orthographic
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Transverse:
                    case (int)PSProjectionType.kPSOrthographic * CSSwitch_Factor + CSSwitch_Oblique:
                        *(short*)data = 1408;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        *(int*)(data + 6) = 90000000 - (int)Math.Round(poleDistAspect * 1.8E+08 / Math.PI);
                        break;
                    #endregion
                    #region aequivalent
                    // The Qualbers type is written with the same ID 544 and layout as Albers.
                    case (int)PSProjectionType.kPSQualbersProjection * CSSwitch_Factor:
                    case (int)PSProjectionType.kPSEqualAreaAlbers * CSSwitch_Factor: // equal area, standard parallels
                        *(short*)data = 544;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        p0 = 90000000 - (int)Math.Round(param1 * 1.0E+06);
                        p1 = 90000000 - (int)Math.Round(param2 * 1.0E+06);

                        if (p0 < p1)
                        {
                            *(int*)(data + 6) = p0;
                            *(int*)(data + 10) = p1;
                        }
                        else
                        {
                            *(int*)(data + 6) = p1;
                            *(int*)(data + 10) = p0;
                        }
                        break;
                    #endregion
                    #region conform
                    // The conformal cone stores its parallels with the same colatitude-to-latitude
                    // step and ascending order as the other conical codes.
                    case (int)PSProjectionType.kPSConformalLambert * CSSwitch_Factor: // conformal, standard parallels
                        *(short*)data = 576;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);

                        p0 = 90000000 - (int)Math.Round(param1 * 1.0E+06);
                        p1 = 90000000 - (int)Math.Round(param2 * 1.0E+06);
                        if (p0 < p1)
                        {
                            *(int*)(data + 6) = p0;
                            *(int*)(data + 10) = p1;
                        }
                        else
                        {
                            *(int*)(data + 6) = p1;
                            *(int*)(data + 10) = p0;
                        }
                        break;
                    #endregion
                    #region pseudocylindrical
                    // Pseudocylindrical codes carry only the central meridian at byte 2.
                    case (int)PSProjectionType.kPSEckertIII * CSSwitch_Factor: // Eckert III
                        *(short*)data = 1552;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSMollweide * CSSwitch_Factor: // Mollweide
                        *(short*)data = 1568;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSEckertIV * CSSwitch_Factor: // Eckert IV
                        *(short*)data = 1569;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSEckertVI * CSSwitch_Factor: // Eckert VI
                        *(short*)data = 1570;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    case (int)PSProjectionType.kPSSinusoidal * CSSwitch_Factor: // sinusoidal
                        *(short*)data = 1584;
                        *(int*)(data + 2) = (int)Math.Round(dCentralMeridian * 1.8E+08 / Math.PI);
                        break;
                    #endregion
                }
            }
            // Each call returns a new 64-byte array, above the constructor's 14-byte minimum.
            return code;
        }
        #endregion
    }

}
