/*
 * Describes one kind of map projection, with its properties and a numbered list of int parameters
 * that each have a name, minimum, maximum and default, and builds IProjection instances from it.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IProjectionFactory
	{
		string Name { get; }
		ushort ProjectionType { get; }
		bool IsEquidistant { get; }
		bool IsEqualarea { get; }
		bool IsConformal { get; }
		bool IsSpherical { get; }

		ProjectionClass ProjectionClass { get; }

		int ParamCount { get; }
		string GetParamName(int index);
		int GetParamMinValue(int index);
		int GetParamMaxValue(int index);
		int GetParamDefaultValue(int index);


		IProjection CreateProjection(int[] args);

		/// <summary>
		/// Takes a raw byte pointer, so callers need an unsafe context and must keep the bytes in
		/// place during the call.
		/// </summary>
		unsafe IProjection CreateProjection(byte* projectionCode);
	}
}
