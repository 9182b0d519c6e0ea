/*
 * Plain data record pairing two OutPt entries with an IntPoint offset.
 */
namespace ClipperLib
{    
  internal class Join
  {
    internal OutPt OutPt1;
    internal OutPt OutPt2;
    internal IntPoint OffPt;
  };
}
