/*
 * Numbers that classify layers by domain, and for some domains by subtype. Many members are second
 * names for an existing value. Because they share that value, a switch can use only one of them,
 * and converting such a value to text may give either name. Subtype values are listed out of
 * numeric order, so a new member must pick a number that is still unused.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum LayerDomain
    {
        /// <summary>
        /// Minus one, outside the range of every real domain.
        /// </summary>
        Uncategorized = -1,
        // Other versions' names of these values, which callers in this code use:
        Base = User,
        /// <summary>
        /// Base and Count are aliases of this value, so Count is zero and not the number of
        /// domains.
        /// </summary>
        User = 0,
        Count = User,
        AdminLayer = Admin,
        Admin = 1,
        Postcode = 2,
        PostalLayer = Postcode,
        Elevation = 3,
        STRS = Transport,
        Transport = 4,
        HydroLine = 5,
        Point = 6,
        HydroArea = 7,
        LandUse = 8,
        SpecialLayer = MiscRegion,
        MiscRegion = 9,
        Misc = MiscRegion,
        /// <summary>
        /// Backdrop and Other jump to 98 and 99, leaving 10 to 97 free.
        /// </summary>
        Backdrop = 98,
        Secondary = Backdrop,
        Other = 99,
    }

    /// <summary>
    /// Every subtype here is odd except Postcode (2), and no two share a number; 75 is the lowest
    /// odd number still free below Other.
    /// </summary>
    public enum DomainSubtype_Point
    {
        MajorCity = 5,
        MinorCity = 3,
        Settlement = 7,
        Postcode = 2,
        Airport = 1,
        OpenParkingArea = 31,
        ParkingGarage = 29,
        BusStop = 19,
        RailwayStation = 9,
        GasStation = 35,
        Museum = 27,
        TheaterOpera = 37,
        Hospital = 23,
        FerryTerminal = 15,
        BorderCrossing = 17,
        GovernmentOffice = 33,
        ShoppingCenter = 11,
        University = 39,
        ExhibitionCenter = 25,
        ConcertHall = 21,
        FactoryOutlet = 13,
        Zoo = 41,
        RestArea = 43,
        IndustrialBuilding = 45,
        OfficeBuilding = 47,
        PointPlus = 51,
        DunAndBradstreet = 53,
        Cafe_Pub = 49,
        CarDealer_Garage = 55,
        Restaurant = 57,
        Shop = 59,
        CashDispenser = 61,
        Pharmacy = 63,
        Cinema = 65,
        Hotel = 67,
        DepartmentStore = 69,
        Supermarket = 71,
        BusinessPark=73, 
        
        Other = 99,

    }

    /// <summary>
    /// Numbers are unique apart from the NetworkClass3 alias, which equals MajorRoad (5).
    /// </summary>
    public enum DomainSubtype_Transport
    {
        Highway = 9,
        MajorRoad = 5,
        MinorRoad = 1,
        LocalRoad = 11,
        Ferry = 13,
        ExtendedFerry = 14,
        CityRoad = 15,
        Driveway = 17,
        PedestrianZone = 18,
        Walkway = 19,
        Railway = 3,
        AddressArea = 21,
        Road = 2,
        Other = 99,
        // Other versions' names of these values, which callers in this code use:
        NetworkClass3 = MajorRoad,
    }

    /// <summary>
    /// Values 0 to 26 are explicit; the three unnumbered IMS members after DE_IMS_Region take 27,
    /// 28 and 29.
    /// </summary>
    public enum DomainSubtype_MiscRegion
    {
        Nuts0 = 0,
        Nuts1 = 1,
        Nuts2 = 2,
        Nuts3 = 3,
        Nuts4 = 4,

        
        AT_Jurisdiction_District = 5,
        CH_Language_Region = 6,
        

        NL_Cebuco_Region = 7,
        NL_Corop_Region = 8,
        NL_Econgeo_Region = 9,
        NL_Nielsen_Region = 10,

        DE_Chamber_Of_Commerce = 11,
        DE_District_Employment_Agency = 12,
        DE_Federal_Employment_Agency = 13,
        DE_Regional_Employment_Agency = 14,
        DE_Environmental_Planning_Region = 15,
        DE_Nielsen_Marketing_Area = 16,
        DE_Nielsen_Marketing_Region = 17,
        DE_Panel_Doctor_Area = 18,
        DE_RPI = 23,
        DE_KV_Region = 39,
        DE_ODV_03 = 40,
        DE_ODV_04 = 41,
        DE_ODV_05 = 42,
        DE_IMS_KV = 43,
        
        DE_Grosso_Bauer = 19,
        DE_Grosso_Burda = 20,
        DE_Grosso_Springer = 21,

        CityDistrict = 22,
        PMIntersect = 24,
        
        DE_IMS_District = 25,
        DE_IMS_Region = 26,
        /// <summary>
        /// Implicitly 27; inserting a member above it would shift this and the next two values.
        /// </summary>
        DE_IMS_FA_Element,
        DE_IMS_API_Element,
        DE_IMS_Segment,

        MajorInternalFrontier = 31,
        /// <summary>
        /// Implicitly 32, one after MajorInternalFrontier.
        /// </summary>
        MinorInternalFrontier,

        Cresta_High_Res=73,
        Cresta_High_Res_Points=74,
        Cresta_Low_Res=75,

        Other = 99
    }

    /// <summary>
    /// None equals Distance (3), not zero, so the default value of this type is Location.
    /// </summary>
    public enum DomainSubtype_User
    {
        Location = 0,
        Customer = 1,
        IsochronArea = 2,
        Distance=3,
        Other = 99,
        // Other versions' names of these values, which callers in this code use:
        None = Distance,
        /// <summary>
        /// UP is an alias of Other, so both are 99.
        /// </summary>
        UP = Other

    }

}
