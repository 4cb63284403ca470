// Plays the game from the start the example builds, through its typed commands; the engine is static, so one test at a time.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play {
	// what the start printed: the Menu's first start
	protected string started;

	protected Play() {
		// xUnit builds a new instance for every test, so every test begins from a fresh start.
		started = Out(Program.Start);
	}

	// Runs typed commands; returns what they printed, which never holds an exception.
	protected static string Do(params string[] commands) {
		return Out(() => Array.ForEach(commands, Program.Command));
	}

	static string Out(Action action) {
		TextWriter console = Console.Out;
		var output = new StringWriter();
		// The console is restored in finally, so a failing command cannot leave output captured.
		Console.SetOut(output);
		try {
			action();
		}
		finally {
			Console.SetOut(console);
		}
		// A printed exception fails the test even when the command itself did not throw.
		Assert.DoesNotContain("Exception", output.ToString());
		return output.ToString();
	}

	protected static T Find<T>() {
		return Engine.Objects().SelectMany(o => o.GetComponents<T>()).FirstOrDefault();
	}

	protected static GameObject Named(string name) {
		return Engine.Objects().FirstOrDefault(o => o.name == name);
	}

	protected static string Name() {
		return PhotonNetwork.playerName;
	}

	// Menu, Lobby with Bob, the World 31 s later
	protected static void ToWorld() {
		// 31 s passes the 30 s countdown; the extra 0.1 s lets the World load.
		Do("MenuManager.FindGame", "wait 1", "remote Bob join", "wait 31", "wait 0.1");
	}

	protected static NetworkPlayer Me() {
		GameObject local = Find<GameManager>().localPlayer;
		return local == null ? null : local.GetComponent<NetworkPlayer>();
	}

	// The local player put down on the ground where it is, its parachute closed.
	protected static NetworkPlayer Land() {
		NetworkPlayer me = Me();
		Vector3 p = me.transform.position;
		// 1.2 m above the sampled terrain height. The half-second wait lets the player settle and
		// the parachute close.
		me.transform.position = new Vector3(p.x, Terrain.activeTerrain.SampleHeight(p) + 1.2f, p.z);
		Do("wait 0.5");
		return me;
	}
}
