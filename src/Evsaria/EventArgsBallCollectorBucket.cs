/*
 * Event payload pairing a Ball with a CollectorBucket; the empty constructor starts both null, and
 * Set overwrites both and returns this so one instance can be reused across raises.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsBallCollectorBucket : System.EventArgs
	{
		public Ball ball;
		public CollectorBucket collectorBucket;

		public EventArgsBallCollectorBucket() { ball = null; collectorBucket = null; }

		public EventArgsBallCollectorBucket(Ball ball_, CollectorBucket collectorBucket_)
		{
			ball = ball_;
			collectorBucket = collectorBucket_;
		}

		public EventArgsBallCollectorBucket Set(Ball ball_, CollectorBucket collectorBucket_)
		{
			ball = ball_;
			collectorBucket = collectorBucket_;

			return this;
		}

	}
}
