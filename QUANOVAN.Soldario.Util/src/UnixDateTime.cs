using System;
namespace QUANOVAN.Soldario.Util {
    public struct UnixDateTime {
        /// <summary>
        /// Seconds since 1970-01-01 despite the "ticks" name, so TotalTicks and TotalSeconds are
        /// the same value.
        /// </summary>
        private readonly uint mTotalTicks;
        public UnixDateTime(uint pTotalTicks) {
            mTotalTicks = pTotalTicks;
        }

        public uint TotalTicks {
            get { return mTotalTicks; }
        }
        public uint TotalSeconds {
            get { return mTotalTicks; }
        }

        public static UnixDateTime ToUnixDateTime(DateTime pDt) {
            // The DateTime Kind is ignored, so local and UTC inputs are treated the same with no
            // offset applied.
            TimeSpan toTimeSpan = pDt.Subtract(new DateTime(1970, 1, 1));
            long toTicks = toTimeSpan.Ticks;
            // Divides 100-ns ticks down to whole seconds, truncating toward zero.
            toTicks /= 10000000;
            // Dates before 1970 or after early 2106 wrap around on this unchecked cast.
            return new UnixDateTime((uint) toTicks);
        }
        /// <summary>
        ///    Конвертер UnixTime в DateTime
        /// </summary>
        /// <param name="pUdt"> Время из UnixTime</param>
        /// <returns> Дата и время формата DateTime </returns>
        public static DateTime ToDateTime(UnixDateTime pUdt) {
            // The result has Kind Unspecified.
            DateTime unxTime = new DateTime(1970, 1, 1);
            unxTime = unxTime.AddSeconds(pUdt.TotalSeconds);
            return unxTime;
        }
        /// <summary>
        /// Converting of unix time to DateTime
        /// </summary>
        /// <param name="unixtime">Время в UnixTime</param>
        /// <returns>Дата и время в DateTime</returns>
        public static DateTime ToDateTime(uint unixtime) {
            return new DateTime(1970, 1, 1).AddSeconds(unixtime);
        }
    }
}
