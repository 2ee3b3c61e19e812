/*
 * Joins the Igor connection to the frame loop. Initialize builds a single Dispatcher over a
 * NonBlockingConnection, and every service uses that Dispatcher as its sender. Incoming messages
 * are routed by a one-byte service id. The services' outgoing calls are packed into the same
 * Dispatcher and leave together when it is flushed.
 */
using System.Collections.Generic;
using UnityEngine;
using Igor;
using Protocol;

public interface INetworkDispatcher {
	IServiceTime ServiceTime { get; }
}

/// <summary>
/// Owns the connection to the game server: connects on Start, and each frame hands every received
/// message to the service whose id is its first byte, then sends what the services packed.
/// </summary>
public class NetworkDispatcher : Singleton<INetworkDispatcher>, INetworkDispatcher {
	/// <summary>
	/// Each id is the key in the services map and the first byte of every message, so it must match
	/// the byte the server uses for that service.
	/// </summary>
	public const byte LoginServiceId = 0;
	public const byte PlayerServiceId = 1;
	public const byte RoomServiceId = 2;
	public const byte TimeServiceId = 3;

	public string Host = "localhost";
	public int Port = 7000;

	private Dictionary<byte, Service> services;

	public IConnection Connection { get; private set; }
	public ServiceLogin ServiceLogin { get; private set; }
	public ServicePlayer ServicePlayer { get; private set; }
	public ServiceRoom ServiceRoom { get; private set; }
	public IServiceTime ServiceTime { get; private set; }

	private Dispatcher dispatcher;

	protected override void Initialize() {
		Connection = new NonBlockingConnection();
		dispatcher = new Dispatcher(Connection);
		ServiceLogin = new ServiceLogin(LoginServiceId, dispatcher);
		ServicePlayer = new ServicePlayer(PlayerServiceId, dispatcher);
		ServiceRoom = new ServiceRoom(RoomServiceId, dispatcher);
		var serviceTime = new ServiceTime(TimeServiceId, dispatcher);
		ServiceTime = serviceTime;
		// serviceTime is kept as the concrete ServiceTime because the property is only an
		// IServiceTime, and the map needs a Service.
		services = new Dictionary<byte, Service> {
			{ LoginServiceId, ServiceLogin },
			{ PlayerServiceId, ServicePlayer },
			{ RoomServiceId, ServiceRoom },
			{ TimeServiceId, serviceTime },
		};
	}

	private void Start() {
		Connection.Connect(Host, Port);
	}

	private void Update() {
		foreach (var message in dispatcher.RecvAll()) {
			try {
				// An unknown id throws KeyNotFoundException, and a handler may throw too. Either
				// way the error is logged and only that message is dropped, not the rest of the
				// frame's messages.
				services[message.ReadByte()]._Recv(message);
			} catch (System.Exception e) {
				Debug.LogError("NetworkDispatcher: " + e.Message);
			}
		}
		// Flushing comes after the receive loop, so requests made by handlers during this frame
		// are sent in this same frame.
		dispatcher.FlushSend();
	}

	protected override void Shutdown() {
		Connection.Disconnect();
	}
}
