/*
 * Project member holding an ordered array of slide keys, with a change event.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	public interface ISlideShow: IProjectMember
	{
		int SlideCount { get; }
		string[] SlideKeys { get; set; }
		event ChangeEventHandler Changed;
		bool IsTemporary { get; }
	}
}
