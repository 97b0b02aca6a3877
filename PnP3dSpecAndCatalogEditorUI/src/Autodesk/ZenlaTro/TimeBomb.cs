/*
 * Checks the current local time against a fixed expiration date built from the three constants.
 * GetExpired reports whether that date has passed and, if not, how many whole days remain.
 * IsEnabled is constant false. SelfTest runs the comparison at six offsets around now, at most
 * once per process, as guarded by m_tested.
 */
namespace Autodesk.ZenlaTro
{    
    internal sealed class TimeBomb
    {
        public TimeBomb()
        {
        }

        public static bool IsEnabled { get { return false; } }

        public static bool GetExpired(out int remainingDays)
        {
            return GetExpiredOnDateTime(out remainingDays, new System.DateTime(kExpirationYear, kExpirationMonth, kExpirationDay));
        }

        /// <summary>
        /// A time after the expiration gives 0 days and true. Otherwise the remaining days are
        /// floored, so 2.5 days left reports 2 and 0.5 reports 0 with false. A time exactly equal
        /// to the expiration counts as not expired.
        /// </summary>
        private static bool GetExpiredOnDateTime(out int remainingDays, System.DateTime expiration)
        {
            System.DateTime currentTime = System.DateTime.Now;
            if (currentTime.CompareTo(expiration) > 0)
            {
                remainingDays = 0;
                return true;
            }
            System.TimeSpan timespan = expiration.Subtract(currentTime);
            remainingDays = (int)System.Math.Floor(timespan.TotalDays);
            return false;
        }

        private static void SelfTest()
        {
            if (m_tested)
            {
                return;
            }
            // Offsets of ±0.5, ±1.5 and ±2.5 days cover both branches and the rounding of
            // fractional days.
            System.DateTime currentTime = System.DateTime.Now;
            int remainingDays = 0;
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(-2.5));
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(-1.5));
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(-0.5));
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(0.5));
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(1.5));
            GetExpiredOnDateTime(out remainingDays, currentTime.AddDays(2.5));
            m_tested = true;
        }

        static private bool m_tested = false;
        private const int kExpirationYear = 2013;
        private const int kExpirationMonth = 12;
        private const int kExpirationDay = 31;
    }
}
