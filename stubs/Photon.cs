// Stand-in for Photon PUN 1 (the cloud these machines lack): a local room service in this process.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class PunRPC : Attribute {
}

public enum PhotonTargets { All, Others }

public class TypedLobby {
	public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions {
	public bool IsVisible = true;
	public byte MaxPlayers;
}

public class PhotonPlayer {
	public string NickName;
	public int ID;
}

public class Room {
	public string Name;
	public bool IsVisible;
	public int MaxPlayers;
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();
	public int PlayerCount => players.Count;
}

public class PhotonView : MonoBehaviour {
	public PhotonPlayer owner { get; internal set; }
	public int viewID { get; internal set; }
	public bool isMine => owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player;

	// All: runs here at once; Others: no other client runs in this process.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		if (!this || target != PhotonTargets.All) {
			return;
		}
		parameters = parameters ?? new object[0];
		bool ran = false;
		foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>()) {
			foreach (MethodInfo m in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				object[] args = m.Name == methodName && m.IsDefined(typeof(PunRPC)) ? Fit(m, parameters) : null;
				if (args != null) {
					ran = true;
					try {
						m.Invoke(behaviour, args);
					} catch (TargetInvocationException e) {
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					break;
				}
			}
		}
		if (!ran) {
			Debug.LogError("PhotonView " + viewID + " has no [PunRPC] method \"" + methodName + "\" for " + parameters.Length + " argument(s).");
		}
	}

	// The arguments as the method takes them, or null if they don't fit; a null gives a value type its default.
	static object[] Fit(MethodInfo method, object[] parameters) {
		ParameterInfo[] ps = method.GetParameters();
		if (ps.Length != parameters.Length) {
			return null;
		}
		object[] args = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++) {
			Type t = ps[i].ParameterType;
			if (parameters[i] == null) {
				args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
			} else if (t.IsInstanceOfType(parameters[i])) {
				args[i] = parameters[i];
			} else {
				return null;
			}
		}
		return args;
	}
}

public static class PhotonNetwork {
	public static bool autoJoinLobby, automaticallySyncScene;
	public static bool connectedAndReady { get; private set; }
	public static PhotonPlayer player { get; private set; }
	public static Room room { get; private set; }
	// Host: the prefabs Instantiate knows, by name.
	public static Dictionary<string, GameObject> prefabs { get; private set; }

	static List<Room> rooms;
	static List<(int frame, string message, Action before)> callbacks;
	static int frame, lastPlayerID, lastViewID;
	static bool leaving;

	static PhotonNetwork() {
		Reset();
	}

	internal static void Reset() {
		autoJoinLobby = automaticallySyncScene = connectedAndReady = leaving = false;
		player = new PhotonPlayer { ID = 1 };
		room = null;
		prefabs = new Dictionary<string, GameObject>();
		rooms = new List<Room>();
		callbacks = new List<(int, string, Action)>();
		frame = lastViewID = 0;
		lastPlayerID = 1;
	}

	public static string playerName {
		get => player.NickName;
		set => player.NickName = value;
	}
	public static bool isMasterClient => room != null && room.players[0] == player;
	public static PhotonPlayer[] playerList => room == null ? new PhotonPlayer[0] : room.players.ToArray();
	public static int countOfPlayersInRooms => room == null ? 0 : room.PlayerCount;
	public static int countOfPlayers => room != null ? room.PlayerCount : connectedAndReady ? 1 : 0;

	/// <summary>
	/// Connects at once, queues no callback and ignores autoJoinLobby; PUN connects over time and
	/// then calls OnConnectedToMaster or OnJoinedLobby.
	/// </summary>
	public static bool ConnectToBestCloudServer(string gameVersion) {
		return connectedAndReady = true;
	}

	public static bool JoinRandomRoom() {
		if (!Ready()) {
			return false;
		}
		Room r = rooms.Find(x => x.IsVisible && (x.MaxPlayers == 0 || x.PlayerCount < x.MaxPlayers));
		if (r == null) {
			Queue("OnPhotonRandomJoinFailed", null);
		} else {
			Join(r);
		}
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (!Ready()) {
			return false;
		}
		Room r = rooms.Find(x => x.Name == roomName);
		if (r == null) {
			rooms.Add(r = new Room { Name = roomName, IsVisible = roomOptions.IsVisible, MaxPlayers = roomOptions.MaxPlayers });
		}
		Join(r);
		return true;
	}

	static bool Ready() {
		if (!connectedAndReady || room != null) {
			Debug.LogError("Can't join a room: not connected, or in one.");
			return false;
		}
		return true;
	}

	// The room is ours when OnJoinedRoom comes, on a later frame.
	static void Join(Room r) {
		Queue("OnJoinedRoom", () => {
			r.players.Add(player);
			room = r;
		});
	}

	public static bool LeaveRoom() {
		if (room == null || leaving) {
			return false;
		}
		leaving = true;
		Room r = room;
		Queue("OnLeftRoom", () => {
			rooms.Remove(r);
			room = null;
			leaving = false;
		});
		return true;
	}

	public static void LoadLevel(string levelName) {
		SceneManager.LoadScene(levelName);
	}

	/// <summary>
	/// The group is ignored here, as is the data of InstantiateSceneObject; PUN passes that data to
	/// the new views as instantiationData.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
		return Spawn(prefabName, position, rotation, player);
	}

	// Scene views have no owner: the master client's.
	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		if (!isMasterClient) {
			Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Not the master client.");
			return null;
		}
		return Spawn(prefabName, position, rotation, null);
	}

	/// <summary>
	/// Destroys the object only here, with no ownership check; PUN lets only the owner or the
	/// master client destroy a networked object, and it is removed on every client.
	/// </summary>
	public static void Destroy(GameObject targetGo) {
		Object.Destroy(targetGo);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, PhotonPlayer owner) {
		GameObject prefab;
		// Prefabs come only from the prefabs dictionary; PUN loads them by name from a Resources
		// folder.
		if (room == null || !prefabs.TryGetValue(prefabName, out prefab)) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + (room == null ? ". Not in a room." : ". Not in PhotonNetwork.prefabs."));
			return null;
		}
		GameObject go = Object.Instantiate(prefab, position, rotation);
		foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true)) {
			view.owner = owner;
			view.viewID = ++lastViewID;
		}
		return go;
	}

	// Host: another client joins the current room.
	public static PhotonPlayer RemoteJoin(string name) {
		if (room == null) {
			throw new InvalidOperationException("RemoteJoin: not in a room");
		}
		PhotonPlayer p = new PhotonPlayer { NickName = name, ID = ++lastPlayerID };
		room.players.Add(p);
		return p;
	}

	// Host: that client instantiates a prefab; its views are not ours.
	public static GameObject RemoteInstantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation) {
		return Spawn(prefabName, position, rotation, owner);
	}

	// Host: that client leaves; what it owns goes with it.
	public static void RemoteLeave(PhotonPlayer player) {
		if (room == null || player == PhotonNetwork.player || !room.players.Remove(player)) {
			return;
		}
		foreach (GameObject go in Engine.Objects()) {
			PhotonView view = go ? go.GetComponent<PhotonView>() : null;
			if (view != null && view.owner == player) {
				Object.Destroy(go);
			}
		}
	}

	static void Queue(string message, Action before) {
		callbacks.Add((frame, message, before));
	}

	// Called by Engine.Frame: callbacks queued in an earlier frame go to every active object of the scene.
	internal static void Step() {
		var due = callbacks.FindAll(c => c.frame < frame);
		callbacks.RemoveAll(c => c.frame < frame);
		foreach (var c in due) {
			c.before?.Invoke();
			foreach (GameObject go in Engine.Objects()) {
				if (go != null && go.activeInHierarchy) {
					Engine.Send(go, c.message);
				}
			}
		}
		frame++;
	}
}
