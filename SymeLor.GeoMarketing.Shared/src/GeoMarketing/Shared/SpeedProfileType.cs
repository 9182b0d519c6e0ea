namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Speed profile type
    /// </summary>
    public enum SpeedProfileType
    {
        // Other versions' names of these values, which callers in this code use:
        Car = Custom,
        TRAVEL_SPEED_PROFILE_RAIL = FastCar,
        /// <summary>
        /// Unknown is 0, the default; the rest follow in order.
        /// </summary>
        Unknown=0,	// không xác định được
        SlowCar, //!< Xe chạy chậm
        TRAVEL_SPEED_PROFILE_WALKING = SlowCar,
        MediumCar,	//!< Xe chạy trung bình
        TRAVEL_SPEED_PROFILE_ESTIMATED = MediumCar,
        DefaultCar = MediumCar,
        FastCar,	//!< Xe chạy nhanh
        Truck,		//!< Xe tải
        TRAVEL_SPEED_PROFILE_MOTORBIKE = Truck,
        Pedestrian,	//!< Người đi bộ
        automatic = Pedestrian,
        Walking = Pedestrian,
        Custom,		//!< Do người sử dụng tự xác định.
        UserDefined = Custom,
        TRAVEL_SPEED_PROFILE_CUSTOM = Custom,
        TRAVEL_SPEED_PROFILE_ECONOMIC = Pedestrian
    }
}
