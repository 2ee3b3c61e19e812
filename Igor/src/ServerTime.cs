/*
 * Estimates the server clock from the client's realtime clock. When the time service reports an
 * origin, SetOrigin stores a first offset and starts a coroutine that keeps measuring round trips
 * and replacing the offset and latency with averages. Server time is then client time plus that
 * offset plus LagCompensation, in milliseconds or seconds.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Protocol;

public interface IServerTime {
	float Latency { get; }
	float Time { get; }
	long TimeMillis { get; }
	long ShiftMillis { get; }
	float Shift { get; }
    int LagCompensation { get; set; }
}

public static class ServerTimeHelper {
    /// <summary>
    /// Positive when serverMillis lies ahead of the current server time; for example, 1500 ms ahead
    /// gives 1.5 seconds.
    /// </summary>
    public static float TimeTill(this IServerTime serverTime, long serverMillis) {
        return (serverMillis - serverTime.TimeMillis)*ServerTime.Millis2Sec;
    }

    public static float TimeSince(this IServerTime serverTime, long serverMillis) {
        return (serverTime.TimeMillis - serverMillis)*ServerTime.Millis2Sec;
    }
}

public class ServerTime : Singleton<IServerTime>, IServerTime, IServiceTimeListener {
    public const float Sec2Millis = 1000.0f;
	public const float Millis2Sec = 0.001f;
    
    public int SyncStepCount = 3;
    public int SyncInterval = 10;

    [SerializeField]
    private int lagCompensation = 0;

    public int LagCompensation {
        get { return lagCompensation; }
        set { lagCompensation = value; }
    }

    private long syncDelta;
    private long latency;

    private void Start() {
        Singleton<INetworkDispatcher>.Instance.ServiceTime.Listener = this;
    }

    /// <summary>
    /// Clears the listener only when it still points to this object, so another listener is not
    /// removed.
    /// </summary>
    protected override void Shutdown() {
        if(Singleton<INetworkDispatcher>.Instance != null && 
                Singleton<INetworkDispatcher>.Instance.ServiceTime.Listener == this) {
            Singleton<INetworkDispatcher>.Instance.ServiceTime.Listener = null;
        }
    }

	public void SetOrigin(long currentServerTime) {
		syncDelta = currentServerTime - ClientMillis;
        StartSync();
	}

    public void StartSync() {
        StartCoroutine(Sync());
    }

	/// <summary>
	/// latency is kept in milliseconds, so this value is in milliseconds too, not seconds.
	/// </summary>
	public float Latency {
		get {
			return latency;
		}
	}

	public float Time {
		get {
			return TimeMillis*Millis2Sec;
		}
	}

	public long TimeMillis {
		get {
			return ClientMillis + ShiftMillis;
		}
	}

    public long ShiftMillis {
        get {
			// Server time equals client time plus this shift. syncDelta is already taken at the
			// round trip's midpoint, so latency is not taken off again. Example: syncDelta 1000
			// and LagCompensation 0 give a shift of 1000.
			return syncDelta + LagCompensation;
        }
    }

	public float Shift {
		get {
			return ShiftMillis*Millis2Sec;
		}
	}

	private long ClientMillis {
		get {
			return (long)(UnityEngine.Time.realtimeSinceStartup*Sec2Millis);
		}
	}

	private IEnumerator Sync() {
		long[] syncDeltas = new long[SyncStepCount];
		long[] latencies = new long[SyncStepCount];

		while (true) {
			for (int step = 0; step < SyncStepCount; step++) {
				long sendTime = ClientMillis;

				var rpc = Singleton<INetworkDispatcher>.Instance.ServiceTime.Sync();
				yield return StartCoroutine(rpc.Wait());
				rpc.Check();

				// Example: sent at 5000, answered at 5200, server reports 8100: latency 200,
				// midpoint 5100, offset 3000.
				long stepLatency = ClientMillis - sendTime;
				long stepClientTime = sendTime + stepLatency/2;
				long stepSyncDelta = rpc.ServerTime - stepClientTime;
				syncDeltas[step] = stepSyncDelta;
				latencies[step] = stepLatency;
			}
			// After SyncStepCount round trips, the averages replace the previous offset and
			// latency, then the loop waits SyncInterval seconds.
			syncDelta = (long)syncDeltas.Average();
			latency = (long)latencies.Average();

			yield return new WaitForSeconds(SyncInterval);
		}
	}
}
