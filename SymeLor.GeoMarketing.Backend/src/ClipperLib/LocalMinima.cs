/*
 * Singly linked node carrying a Y value and two TEdge references.
 */
namespace ClipperLib
{
  internal class LocalMinima
  {
    internal long Y;
    internal TEdge LeftBound;
    internal TEdge RightBound;
    internal LocalMinima Next;
  };
}
