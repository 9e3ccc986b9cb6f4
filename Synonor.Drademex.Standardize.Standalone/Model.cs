/*
 * Two enums of numeric codes: one tags the kind of each input field sent for standardisation, the
 * other tags each part of a returned result, and the handler maps returned item names onto the
 * result codes.
 */
namespace Synonor.Drademex.Standardize
{
    /// <summary>
    /// Unclassified, Address and PremiseAndStreet have no result counterpart; other shared names
    /// keep the same number.
    /// </summary>
    public enum StandardizeDataType { Unclassified = 0, Company = 1, Position = 2, Division = 3, Name = 10, Address = 20, PremiseAndStreet = 21, DoubleDependentLocality = 52, DependentLocality = 53, Locality = 54, Province = 55, Postcode = 56, Country = 60 };
    public enum StandardizeResultDataType { Company = 1, Position = 2, Division = 3, Organisation = 4, Name = 10, Title = 11, Forenames = 12, Surname = 13,
        Honorifics = 14, SurnamePrefix = 15, SurnameSuffix = 16, Gender = 17, BuildingNumber = 22, BuildingDescription = 23, BuildingType = 24,
        SubBuildingNumber = 25, SubBuildingDescription = 26, SubBuildingType = 27, MinorStreetNumber = 28, MinorStreetPreDirectional = 29,
        MinorStreetDescription = 30, MinorStreetType = 31, MinorStreetPostDirectional = 32, MajorStreetNumber = 33, MajorStreetPreDirectional = 34,
        MajorStreetDescription = 35, MajorStreetType = 36, MajorStreetPostDirectional = 37, PoBoxNumber = 40, PoBoxDescription = 41,
        DoubleDependentLocality = 52, DependentLocality = 53, Locality = 54, Province = 55, Postcode = 56, Country = 60, CountryIso3 = 61 };
}
