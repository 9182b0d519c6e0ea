/*
 * Wraps a backend project file: publicly only its file name is exposed, while Open, available
 * inside the assembly, returns the backend project it opens.
 */
using SymeLorGeo = SymeLor.GeoMarketing;


namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Defines a file containing a map project 
  /// </summary>
  public class CSProjectFile
  {
    SymeLorGeo.Interfaces.IProjectFSFile _backendProjectFSFile;
    public string Filename { get { return _backendProjectFSFile.FileName; } }
    internal SymeLorGeo.Interfaces.IProject Open()
    {
      return _backendProjectFSFile.Open();
    }
    internal CSProjectFile(SymeLorGeo.Interfaces.IProjectFSFile ipf)
    {
      _backendProjectFSFile = ipf;
    }
  }
}
