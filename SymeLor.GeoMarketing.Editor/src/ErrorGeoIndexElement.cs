using DrawPoint = System.Drawing.Point;

namespace SymeLor.GeoMarketing.Editor
{
  /// <summary>
  /// 
  /// One Error inserted in the on the datastructure
  /// The points P and Q are sorted lexicographically
  /// P has always the lower value
  /// 
  /// One instance of this type equals one line in the datastructure
  /// 
  /// Lexicographical order returns true if:
  ///    - x-Value of P is smaller
  /// OR - x-Value of P equals x-Value of Q AND y-Value of P is smaller
  /// OR - P equals Q
  /// </summary>
  internal struct ErrorGeoIndexElement
  {
    /// <summary>
    /// the smallest point
    /// </summary>
    public DrawPoint P;

    /// <summary>
    /// the bigger point
    /// or equal toP
    /// </summary>
    public DrawPoint Q;

    /// <summary>
    /// the index of the layer to which the geometry belongs to
    /// </summary>
    public int LayerKey;

    /// <summary>
    /// the index of the geometry in the layer 
    /// </summary>
    public int ObjectIndex;

    /// <summary>
    /// because a geometry may consist of many lines and polygons,
    /// this identifier is needed to assign a line ot the right part of the geometry
    /// </summary>
    public int PartIndex;

    /// <summary>
    /// because a part of the geometry may consist of many points, this identifier is needed
    /// to assign a line to the right part
    /// </summary>
    public int VertexIndex;


    /// <summary>
    /// the bounding box of the geometry
    /// </summary>
    public Interfaces.BoundingBox BoundingBox;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="p">The first point.</param>
    /// <param name="q">The second point.</param>
    /// <param name="layerKey">The key of the layer.</param>
    /// <param name="objIdx">The index of the object.</param>
    /// <param name="partIdx">The part index.</param>
    /// <param name="vertexIdx">The vertex index.</param>
    /// <param name="bbox">The bounding box.</param>
    public ErrorGeoIndexElement(DrawPoint p, DrawPoint q, int layerKey, int objIdx, int partIdx, int vertexIdx, SymeLor.GeoMarketing.Interfaces.BoundingBox bbox)
    {
      // The constructor stores p and q as given; the caller must pass the lexicographically
      // smaller point as p.
      P = p;
      Q = q;
      LayerKey = layerKey;
      ObjectIndex = objIdx;
      PartIndex = partIdx;
      VertexIndex = vertexIdx;
      BoundingBox = bbox;
    }
  }
}
