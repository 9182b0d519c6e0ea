/*
 * Declares the three action values a district wizard can be given.
 */
namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    internal enum DistrictWizardAction
    {
        GenerateNew,
        GenerateLocation,
        GenerateCustomer
    }
}
