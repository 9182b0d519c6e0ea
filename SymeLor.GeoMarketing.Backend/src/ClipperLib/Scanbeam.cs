/*
 * Singly linked node holding a single Y value.
 */
namespace ClipperLib
{
  internal class Scanbeam
  {
    internal long Y; 
    internal Scanbeam Next;
  };
}
