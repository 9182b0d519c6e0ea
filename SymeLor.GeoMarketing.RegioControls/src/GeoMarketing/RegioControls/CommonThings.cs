/*
 * Shared helpers for the controls: they map a length unit to a localized label, report unexpected
 * exceptions as error messages, and convert layer types between the Api and Shared enums.
 */
using System;
using Api = SymeLor.GeoMarketing.Api;
using Shared = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls
{
      class CommonThings
      {
            static internal string GetDistanceUnitString (Api.GeoLengthUnit units)
            {
                  switch (units)
                  {
                        case Api.GeoLengthUnit.Kilometer:
                              return Strings.Get("str_DistanceUnits_Kilometer");

                        case Api.GeoLengthUnit.Meter:
                              return Strings.Get("str_DistanceUnits_Meter");

                        case Api.GeoLengthUnit.Mile:
                              return Strings.Get("str_DistanceUnits_Miles");

                        case Api.GeoLengthUnit.Yard:
                              return Strings.Get("str_DistanceUnits_Yards");

                        case Api.GeoLengthUnit.Foot:
                              return Strings.Get("str_DistanceUnits_Feet");
                  }
                  // Any unit without a case above yields an empty label instead of an exception.
                  return String.Empty;
            }

            static internal void HandleUnexpectedException(LayoutControl sender, Exception e)
            {
                  // The sender gets the first chance to handle the exception; the message is shown
                  // only when it returns false.
                  if (!sender.Signal_UnexpectedExceptionOccured(e))
                  {
                        // the default
                        Messages.ShowError(e.Message);
                  }
            }

            static internal void HandleUnexpectedException(Exception e)
            {
                  Messages.ShowError(e.Message);
            }

            static internal Api.LayerType ToApi(Shared.LayerType lt)
            {
                  // The cast maps by underlying number, so matching members must share values in
                  // both enums; an undefined value passes through as-is.
                  return (Api.LayerType)lt;
            }

            static internal Shared.LayerType ToShared(Api.LayerType lt)
            {
                  return (Shared.LayerType)lt;
            }
      }
}
