namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Speed profile type
    /// </summary>
    public enum SpeedProfileType
    {
        /// <summary>
        /// Unknown is 0, the default; the rest follow in order.
        /// </summary>
        Unknown=0,	// không xác định được
        SlowCar, //!< Xe chạy chậm
        MediumCar,	//!< Xe chạy trung bình
        FastCar,	//!< Xe chạy nhanh
        Truck,		//!< Xe tải
        Pedestrian,	//!< Người đi bộ
        Custom		//!< Do người sử dụng tự xác định.
    }
}
