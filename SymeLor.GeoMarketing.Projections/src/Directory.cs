/*
 * Keeps one shared instance of each projection factory in a fixed order and hands callers that
 * list as a new array.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public static class Directory
    {
        /// <summary>
        /// The order here is the order callers see in List.
        /// </summary>
        private static IProjectionFactory[] _factoryList = new IProjectionFactory[]
            { new CylindricalEquidistantProjectionFactory(), new CylindricalEqualareaProjectionFactory(),
              new MercatorProjectionFactory(), new TransverseMercatorProjectionFactory(),
              new ConicEquidistantProjectionFactory(), new AlbersConicEqualareaProjectionFactory(),
              new LambertConicConformalProjectionFactory(), new AzimuthalEquidistantProjectionFactory(),
              new LambertAzimuthalEqualareaProjectionFactory(), new StereographicProjectionFactory(),
              new OrthographicProjectionFactory(), new GnomonicProjectionFactory(),
              new SinusoidalProjectionFactory(), new MollweideProjectionFactory(),
              new EckertIIIProjectionFactory(), new EckertIVProjectionFactory(),
              new EckertVProjectionFactory(), new EckertVIProjectionFactory()
            };

        static public IProjectionFactory[] List
        {
            // Clone makes a shallow copy, so callers can reorder or replace entries without
            // touching the shared list, while the factory objects themselves stay shared.
            get { return (IProjectionFactory[])_factoryList.Clone(); }
        }
    }
}
