// Damage and death, the gas and the map, the match's end; and their rules.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class EndTests : Play {
	/// <summary>
	/// The log line printed whenever a rewarded video is shown; it has no regex metacharacters, so
	/// Ads counts its literal occurrences in captured output.
	/// </summary>
	const string Ad = "Advertisement: showing rewardedVideo";

	static GameManager Game() {
		return Find<GameManager>();
	}

	static int Ads(string output) {
		return Regex.Matches(output, Ad).Count;
	}

	// every bone of the dead replacement, which must be there
	static Rigidbody[] Bones() {
		GameObject dead = Named("Dead Player(Clone)");
		Assert.NotNull(dead);
		return dead.GetComponentsInChildren<Rigidbody>();
	}

	// the local player moved to the corner of the island farthest from the gas, on the ground
	static NetworkPlayer LeaveGas() {
		Vector3 g = Game().localGas.transform.position;
		// Each coordinate takes the sign opposite the gas centre, so a gas centre at (120, y, -80)
		// sends the player to (-490, 0, 490), and Land then sets it on the terrain.
		Me().transform.position = new Vector3(g.x > 0 ? -490 : 490, 0, g.z > 0 ? -490 : 490);
		return Land();
	}

	[Fact]
	public void DamageFlashesAndPointsAtTheHitThenALethalHitKills() {
		ToWorld();
		NetworkPlayer me = Land();
		GameManager game = Game();
		// Bob must exist to be named as the attacker; from 100 health a 30-point hit leaves 70,
		// and the last four arguments are a direction (1, 0, 0) and a magnitude of 10.
		Do("remote Bob spawn", $"rpc {Name()} Damage 30 Bob Spine 1 0 0 10");
		Assert.Equal(70, me.health);
		Assert.Equal(70, game.healthBar.value);
		Assert.Equal(new Color(1, 0.7f, 0.7f, 1).ToString(), game.healthBarFill.color.ToString());
		Assert.True(game.painImage.color.a > 0.2f);
		Assert.True(game.damageIndicator.GetComponent<CanvasGroup>().alpha > 0.8f);
		// For a hit along +x the indicator's z angle is 90 degrees, within one decimal place.
		Assert.Equal(90, game.damageIndicator.rotation.eulerAngles.z, 1);
		// Run is held before the 80-point hit, which exceeds the remaining 70; the death must
		// clear runPressed, and "wait 1" gives the death screen and its one ad time to appear.
		string output = Do("ControlManager.RunPress", $"rpc {Name()} Damage 80 Bob Spine 1 0 0 10", "wait 1");
		// The hit bone of the ragdoll carries the hit's push: direction (1, 0, 0) times 10.
		Assert.Equal(new Vector3(10, 0, 0), Bones().Single(b => b.name == "Spine").velocity);
		Assert.True(me == null && Me() == null);
		Assert.True(game.death.activeSelf && !game.hud.activeSelf);
		// Bob is still alive, so the local player places 2 of 2.
		Assert.Equal("You has been killed by Bob, you placed 2", game.deathText.text);
		Assert.False(Find<ControlManager>().runPressed);
		Assert.Equal(1, Ads(output));
		Assert.True(game.standbyCamera.activeSelf);
	}

	[Fact]
	public void GasComesAfterAMinuteAndShrinksAndTheMapShowsIt() {
		ToWorld();
		Land(); // the World began 1.6 s ago
		// With 1.6 s already gone, waiting 58 s reaches 59.6 s with no gas yet, and 0.6 s more
		// reaches 60.2 s, when it exists.
		Do("wait 58");
		Assert.Null(Game().localGas);
		Do("wait 0.6");
		Transform gas = Game().localGas.transform;
		Assert.True(Mathf.Abs(gas.position.x) <= 200 && Mathf.Abs(gas.position.z) <= 200);
		float scale = gas.localScale.x;
		Do("wait 10");
		// Ten seconds of shrinking take at least 30 off the scale but never below 200.
		Assert.InRange(gas.localScale.x, 200, scale - 30);
		Assert.Equal(gas.localScale.x, gas.localScale.z);
		Vector3 me = Me().transform.position;
		string map = Do("GameManager.ShowMap", "show");
		// Marker positions print rounded to whole units, so the expected text uses the same F0
		// format.
		Assert.Contains($"Player Marker at ({me.x:F0}, {me.z:F0})", map);
		Assert.Contains($"Safe Area Marker at ({gas.position.x:F0}, {gas.position.z:F0})", map);
		Assert.DoesNotContain("hidden", map);
		Assert.True(Game().map.activeSelf && !Game().hud.activeSelf);
		Assert.DoesNotContain("Marker", Do("GameManager.HideMap", "show"));
		Assert.True(Game().hud.activeSelf);
	}

	[Fact]
	public void GasHurtsOnlyOutsideTheZoneAndItsKillPushesNoBone() {
		ToWorld();
		NetworkPlayer me = Land();
		// About 64 s in, the gas exists, yet the landing spot is inside the zone, so health is
		// untouched.
		Do("wait 62");
		Assert.Equal(100, me.health);
		LeaveGas();
		int health = me.health;
		Do("wait 2");
		// Two seconds outside cost 4 health, 2 a second.
		Assert.Equal(health - 4, me.health);
		// At 2 health, one more second outside is lethal.
		me.health = 2;
		Do("wait 1");
		// No remote player spawned in this world, so the placement reads 1.
		Assert.Equal("You has been killed by Gas, you placed 1", Game().deathText.text);
		// Unlike a shot, a gas death leaves every bone with zero velocity.
		Assert.All(Bones(), b => Assert.Equal(Vector3.zero, b.velocity));
	}

	[Fact]
	public void LastPlayerLeftWinsAndPauseResumeDisconnectWork() {
		ToWorld();
		Land();
		GameManager game = Game();
		Do("remote Bob spawn");
		Assert.Equal("2", game.playersAliveCount.text);
		Do("GameManager.Pause");
		Assert.True(game.pause.activeSelf && !game.hud.activeSelf);
		Do("GameManager.Resume");
		Assert.True(game.hud.activeSelf && !game.pause.activeSelf);
		game.playersKilled = 3;
		// The kill count is set directly; a short wait lets the HUD text catch up.
		Do("wait 0.1");
		Assert.Equal("3", game.playersKilledCount.text);
		// Bob leaving leaves one alive, which brings the win screen and exactly one ad.
		string output = Do("remote Bob leave", "wait 1");
		Assert.Equal("1", game.playersAliveCount.text);
		Assert.True(game.win.activeSelf && !game.hud.activeSelf);
		Assert.Equal("Congratulations, you are the lone survivor!", game.winText.text);
		Assert.Equal("You killed 3 Players", game.winPlayerInfoText.text);
		Assert.Equal(1, Ads(output));
		Do("GameManager.Disconnect", "wait 0.1");
		Assert.NotNull(Find<MenuManager>());
	}

	[Fact]
	public void NoWinBeforeTheMatchHasStarted() {
		ToWorld();
		Land();
		// Bob joined the lobby but never spawned here, so the local player is alone; five seconds
		// of that still bring no win screen.
		Do("wait 5");
		Assert.False(Game().win.activeSelf);
	}

	[Fact]
	public void RewardedAdOnlyOnceAMatchAndNeverWithNoAds() {
		ToWorld();
		Land();
		// A full match over 3 s shows the rewarded ad exactly once.
		Assert.Equal(1, Ads(Do("remote Bob spawn", "remote Bob leave", "wait 3")));
		PlayerPrefs.SetInt("NoAds", 1);
		Do("GameManager.Disconnect", "wait 0.1");
		ToWorld();
		Land();
		// With NoAds set, neither a win nor, in the next world, a death adds an ad; both outputs
		// are summed before counting.
		string output = Do("remote Bob spawn", "remote Bob leave", "wait 1");
		Assert.True(Game().win.activeSelf);
		Do("GameManager.Disconnect", "wait 0.1");
		ToWorld();
		Land();
		output += Do($"rpc {Name()} Damage 100 Bob Head 0 0 1 10");
		Assert.True(Game().death.activeSelf);
		Assert.Equal(0, Ads(output));
	}
}
