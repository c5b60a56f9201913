/*
 * Splits a signed tick count into minutes, seconds, milliseconds, microseconds and nanoseconds,
 * and formats the result either in full or as its two largest units. The sign is stored apart from
 * the magnitude.
 */
namespace BRIVIREN.UsbAnalyzer {
	internal class UsbTimestamp {
		/// <summary>
		/// 1e9/0.06e9 is about 16.667 ns per tick.
		/// </summary>
		private const double dblNsPerTick = (1e9/0.06e9);

		private const double dblNsPerMin = 60e9;
		private const double dblNsPerSec = 1e9;
		private const double dblNsPerMs  = 1e6;
		private const double dblNsPerUs  = 1e3;

		private bool m_bNegative;


		private ushort m_uiMin;
		private ushort m_uiSec;
		private ushort m_uiMs;
		private ushort m_uiUs;
		private ushort m_uiNs;

		public UsbTimestamp(long i64Timestamp) {
			if (i64Timestamp < 0)
			{
				m_bNegative = true;
				i64Timestamp *= -1;
			}

			// For example, 3 ticks give 50 ns. Formatted then prints "  00.00:000:000:050", where
			// the first space stands in for the sign.
			double dblTimestampInNs = i64Timestamp * dblNsPerTick;

			// Each unit is truncated, and its share is subtracted before the next smaller unit is
			// computed.
			m_uiMin = (ushort)(dblTimestampInNs / dblNsPerMin);
			dblTimestampInNs -= m_uiMin * dblNsPerMin;

			m_uiSec = (ushort)(dblTimestampInNs / dblNsPerSec);
			dblTimestampInNs -= m_uiSec * dblNsPerSec;

			m_uiMs  = (ushort)(dblTimestampInNs / dblNsPerMs);
			dblTimestampInNs -= m_uiMs * dblNsPerMs;

			m_uiUs  = (ushort)(dblTimestampInNs / dblNsPerUs);
			dblTimestampInNs -= m_uiUs * dblNsPerUs;

			m_uiNs  = (ushort)(dblTimestampInNs);
		}

		private ushort Min {
			get { return m_uiMin; }
		}
		private ushort Sec {
			get { return m_uiSec; }
		}
		private ushort ms {
			get { return m_uiMs; }
		}
		private ushort us {
			get { return m_uiUs; }
		}
		private ushort ns {
			get { return m_uiNs; }
		}

		public string Formatted {
			get {
				return string.Format("{0} {1:d2}.{2:d2}:{3:d3}:{4:d3}:{5:d3}",
					(m_bNegative == true) ? "-" : " ",
					Min, Sec, ms, us, ns);
			}
		}

		public string FormattedTwoUnits {
			get {
				// The choice is made on the largest nonzero unit. For example, 2 ms and 5 us give
				// "2 ms, 5 us", and the nanoseconds are dropped.
				if (Min == 0 && Sec == 0 && ms == 0 && us == 0) {
					return string.Format("{0} ns", ns);
				} else if (Min == 0 && Sec == 0 && ms == 0) {
					return string.Format("{0} us, {1} ns", us, ns);
				} else if (Min == 0 && Sec == 0 ) {
					return string.Format("{0} ms, {1} us", ms, us);
				} else if (Min == 0) {
					return string.Format("{0} sec, {1} ms", Sec, ms);
				} else
					return string.Format("{0} min, {1} sec", Min, Sec);
			}
		}
	}
}
