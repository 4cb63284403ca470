// Items, gear and heal, weapon slots, shooting, aim and reload, other players; and their rules.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts with Begin, drives the game through Do commands, touch drags and RPC strings,
/// and then checks the player, the weapon slots and the HUD texts.
/// </summary>
public class CombatTests : Play {
	/// <summary>
	/// The local player that Land returns; Begin sets it, so every test must call Begin before
	/// using the helpers below.
	/// </summary>
	NetworkPlayer me;
	GameManager game;

	// In the World, landed, looking straight ahead.
	void Begin() {
		ToWorld();
		me = Land();
		game = Find<GameManager>();
	}

	Transform Cam() {
		return me.playerCamera.transform;
	}

	// That pickup 2 m ahead, seen by Pickup.Update a frame later, then picked up.
	void Take(string prefab) {
		// Spawned as a scene object, which needs the master client; otherwise
		// InstantiateSceneObject returns null, and Take(GameObject) then fails on item.transform.
		Take(PhotonNetwork.InstantiateSceneObject(prefab, Vector3.zero, Quaternion.identity, 0, null));
	}

	void Take(GameObject item) {
		item.transform.position = Cam().position + Cam().forward * 2;
		Engine.Frame();
		Do("ControlManager.Pickup");
	}

	// the pickup of that weapon nearest the player: the one it dropped
	GameObject Dropped(string weapon) {
		// Only active clones of the weapon's pickup prefab are considered; First throws if there
		// is none, so a test that expects a drop fails here.
		return Engine.Objects().Where(o => o.activeInHierarchy && o.name == weapon + " Pickup(Clone)")
			.OrderBy(o => Vector3.Distance(o.transform.position, me.transform.position)).First();
	}

	void Shoot() {
		// One press and release, then 0.2 s so the shot has time to play out before the caller
		// checks; a longer hold would let an automatic fire again.
		Do("ControlManager.ActionPress", "ControlManager.ActionRelease", "wait 0.2");
	}

	static int Count(string name) {
		return Engine.Objects().Count(o => o.activeInHierarchy && o.name == name);
	}

	static string[] Shown(GameObject parent) {
		// Transform enumerates only its direct children, so this gives the names of the parent's
		// immediate children that are active themselves.
		return parent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
	}

	string Worn() {
		// The order is fixed: chest plate, heavy chest plate, helmet. Each is listed only if its
		// object is active, so a chest plate and a helmet give "Chestplate Helmet".
		return string.Join(" ", new[] { me.chestPlate, me.heavyChestPlate, me.helmet }.Where(g => g.activeSelf).Select(g => g.name));
	}

	static NetworkPlayer Bob() {
		Do("remote Bob spawn");
		// Takes the last NetworkPlayer that Engine.Objects lists, which is expected to be the one
		// the remote spawn just created.
		return Engine.Objects().Select(o => o.GetComponent<NetworkPlayer>()).Last(p => p != null);
	}

	// Bob, turned to the axes, with his hit box `zone` 2 m ahead on the weapon's ray; one shot.
	void Hit(NetworkPlayer bob, string zone) {
		// The rotation is reset first so that the bone offset below is measured with Bob facing
		// along the axes.
		bob.transform.rotation = Quaternion.identity;
		// Shifts Bob by the gap between the bone and the aim point. For example, a bone at (1,1,5)
		// and an aim point at (0,1.6,2) move Bob by (-1,0.6,-3).
		bob.transform.position += Cam().position + Cam().forward * 2 - bob.SearchHierarchyForBone(bob.transform, zone).position;
		Shoot();
	}

	static float Pitch(Transform t) {
		float x = t.localRotation.eulerAngles.x;
		// Euler angles come in 0..360, so 350 becomes -10; this lets upward and downward pitch be
		// compared directly.
		return x > 180 ? x - 360 : x;
	}

	[Fact]
	public void ItemsArePlacedAndPickedUpWhenInReachAndView() {
		Begin();
		ItemManager items = Find<ItemManager>();
		GameObject[] points = GameObject.FindGameObjectsWithTag("Item Spawn Point"), placed = GameObject.FindGameObjectsWithTag("Item");
		// Each spawn point holds exactly one placed item at its position.
		Assert.All(points, p => Assert.Single(placed, i => i.transform.position == p.transform.position));
		// Clone names are used because placed items are instantiated copies of the prefabs.
		string[] rare = items.rareItems.Select(i => i.name + "(Clone)").ToArray();
		Assert.All(placed, i => Assert.Contains(i.name, items.items.Concat(items.rareItems).Select(x => x.name + "(Clone)")));
		// At least one rare item and one common item must be placed.
		Assert.Contains(placed, i => rare.Contains(i.name));
		Assert.Contains(placed, i => !rare.Contains(i.name));
		GameObject item = placed[0];
		// At 4 m the item is out of reach, so the pickup prompt stays hidden; at 2 m it shows.
		item.transform.position = Cam().position + Cam().forward * 4;
		Engine.Frame();
		Assert.False(game.pickUp.activeSelf);
		item.transform.position = Cam().position + Cam().forward * 2;
		Engine.Frame();
		Assert.True(game.pickUp.activeSelf);
		// A 400 px sideways drag turns the view off the item and hides the prompt; dragging back
		// brings it back.
		Do("touch 1 began 1500 500", "touch 1 moved 1900 500");
		Assert.False(game.pickUp.activeSelf);
		Do("touch 1 moved 1500 500", "touch 1 ended 1500 500");
		Assert.True(game.pickUp.activeSelf);
		Do("ControlManager.Pickup");
		// The taken item is left inactive rather than removed.
		Assert.False(item.activeSelf);
	}

	[Fact]
	public void GearShowsOnThePlayerAndMedkitHeals() {
		Begin();
		Take("Chestplate");
		// The heavy chest plate replaces the chest plate, and taking the chest plate again swaps
		// back, so only one of the two is worn at a time.
		Take("Heavy Chestplate");
		Assert.Equal("Heavy Chestplate", Worn());
		Take("Chestplate");
		Take("Helmet");
		Assert.Equal("Chestplate Helmet", Worn());
		Take("Medkit");
		Take("Medkit");
		Assert.Equal("2", game.medkitCountText.text);
		// The damage comes by RPC addressed to the local player's own name, naming Bob and the
		// spine, while the chest plate is worn; then one of the two medkits is used.
		Do("rpc " + Name() + " Damage 30 Bob Spine 0 0 1 10", "ControlManager.Medkit");
		Assert.Equal(90, me.health);
		Assert.Equal("1", game.medkitCountText.text);
	}

	[Fact]
	public void WeaponsFillPrimaryThenSecondaryAndSwitch() {
		Begin();
		WeaponsManager slots = Find<WeaponsManager>();
		// Reloading and switching with no weapon at all must do nothing harmful, since the test
		// goes on from here.
		Do("ControlManager.Reload", "ControlManager.SwitchWeapons");
		Take("M4 Pickup");
		Assert.Equal("M4", slots.primaryWeapon.name);
		Assert.Same(slots.primaryWeapon, slots.currentWeapon);
		Assert.Equal("M4", game.weaponNameText.text);
		// Magazine over reserve: a fresh M4 shows 30/60.
		Assert.Equal("30/60", game.weaponAmmoText.text);
		// the same weapon again, the secondary slot empty: its bullets; no switch with one weapon
		Take("M4 Pickup");
		Do("ControlManager.SwitchWeapons");
		Assert.Null(slots.secondaryWeapon);
		// The second M4 adds its 60 bullets to the reserve: 60 + 60 = 120.
		Assert.Equal("30/120", game.weaponAmmoText.text);
		Take("Shotgun Pickup");
		Assert.Equal("Shotgun", slots.secondaryWeapon.name);
		Assert.Same(slots.secondaryWeapon, slots.currentWeapon);
		Do("ControlManager.SwitchWeapons");
		Assert.Same(slots.primaryWeapon, slots.currentWeapon);
		Assert.Equal("M4", game.weaponNameText.text);
		// Only the weapon in hand is active among the player's weapon models.
		Assert.Equal(new[] { "M4" }, Shown(me.weapons));
	}

	[Fact]
	public void AutomaticFiresAtItsRateAndShotgunFiresEightPellets() {
		Begin();
		Take("M4 Pickup");
		Do("ControlManager.ActionPress", "wait 1", "ControlManager.ActionRelease");
		// Shots are counted by the drop from a full 30. About 9 in one second implies a fire
		// interval near 0.1 s; 8 to 10 are allowed for frame timing.
		int shots = 30 - me.currentWeapon.currentMagazine;
		Assert.InRange(shots, 8, 10);
		// Each shot leaves exactly one tracer.
		Assert.Equal(shots, Count("Bullet Tracer(Clone)"));
		Take("Shotgun Pickup");
		// The wait lets the M4's tracers disappear before the shotgun's are counted.
		Do("wait 2");
		Shoot();
		// One shot uses one shell yet makes eight tracers, one per pellet.
		Assert.Equal(4, me.currentWeapon.currentMagazine);
		Assert.Equal(8, Count("Bullet Tracer(Clone)"));
		// switched away and back before its next shot, it fires again
		Do("ControlManager.SwitchWeapons", "ControlManager.SwitchWeapons", "wait 1");
		Shoot();
		Assert.Equal(3, me.currentWeapon.currentMagazine);
		// a semi-automatic, held, fires at its rate
		Do("ControlManager.SwitchWeapons", "wait 1");
		Weapon gun = me.currentWeapon;
		gun.type = Weapon.weaponType.semiAutomatic;
		int magazine = gun.currentMagazine;
		Do("ControlManager.ActionPress", "wait 1", "ControlManager.ActionRelease");
		Assert.InRange(magazine - gun.currentMagazine, 8, 10);
	}

	[Fact]
	public void ShotsLeaveHolesBySurfaceAndBobsShotIsMuffled() {
		Begin();
		Take("M4 Pickup");
		// each moved 10 m ahead in turn, nearer than the last
		foreach(GameObject target in new[] { GameObject.FindGameObjectWithTag("Item"), Named("Metal Box"), Named("Concrete Slab") }) {
			target.transform.position = Cam().position + Cam().forward * 10;
			Shoot();
			// The hole prefab follows the target's tag: an Item gives a plain "Bullet Hole", and
			// any other tag T gives "T Bullet Hole".
			Assert.Equal(1, Count((target.tag == "Item" ? "" : target.tag + " ") + "Bullet Hole(Clone)"));
		}
		// A 700 px drag downward aims at the ground, which takes a dirt hole.
		Do("touch 1 began 1500 800", "touch 1 moved 1500 100", "touch 1 ended 1500 100");
		Shoot();
		Assert.Equal(1, Count("Dirt Bullet Hole(Clone)"));
		// Four shots so far, one tracer each.
		Assert.Equal(4, Count("Bullet Tracer(Clone)"));

		NetworkPlayer bob = Bob();
		Do("rpc Bob AddWeapon M4 30 90 0");
		Weapon gun = bob.currentWeapon;
		AudioLowPassFilter filter = gun.GetComponent<AudioLowPassFilter>();
		// Moves Bob so that his gun is 275 m ahead of the local player along z.
		bob.transform.position += me.transform.position + new Vector3(0, 0, 275) - gun.transform.position;
		Do("rpc Bob ShotSound");
		Assert.Same(gun.shotSound, gun.GetComponent<AudioSource>().played);
		Assert.True(filter.enabled);
		// At that distance Bob's shot plays through the enabled low-pass filter at 3300 Hz, which
		// is what muffles it.
		Assert.Equal(3300, filter.cutoffFrequency, 0);
	}

	[Fact]
	public void AimZoomsAndReloadRefillsTheMagazine() {
		Begin();
		ControlManager control = Find<ControlManager>();
		Take("M4 Pickup");
		Weapon gun = me.currentWeapon;
		float before = Pitch(Cam());
		Shoot();
		// The camera's pitch change from one shot from the hip is taken as the recoil kick.
		float kick = before - Pitch(Cam());
		// One second lets the weapon reach its aim position and the zoom settle.
		Do("ControlManager.Aim", "wait 1");
		Assert.True(control.aiming);
		Assert.True((gun.weapon.localPosition - gun.aimPosition).magnitude < 0.01f);
		Assert.Equal(40, me.weaponCamera.fieldOfView, 0);
		Assert.False(game.crosshair.activeSelf);
		before = Pitch(Cam());
		Shoot();
		// While aiming, the kick is half of the hip-fire kick.
		Assert.Equal(kick / 2, before - Pitch(Cam()), 2);
		Do("ControlManager.Reload");
		Assert.True(gun.reloading);
		// Starting a reload cancels aiming.
		Assert.False(control.aiming);
		Do("wait 2");
		// Two shots used 2 rounds, so the reload tops the magazine back up to 30 and leaves 60 - 2
		// = 58 in reserve.
		Assert.Equal("30/58", game.weaponAmmoText.text);
		gun.currentMagazine = 1;
		// With one round left, this shot empties the magazine and starts a reload by itself; that
		// reload takes 30 from 58, leaving 28.
		Shoot();
		Assert.True(gun.reloading);
		Do("wait 2");
		Assert.Equal("30/28", game.weaponAmmoText.text);
	}

	[Fact]
	public void OtherPlayersShowNameAndWeaponAndMySpineFollowsMyPitch() {
		Begin();
		NetworkPlayer bob = Bob();
		Do("rpc Bob AddWeapon M4 30 90 0", "wait 0.5");
		Transform tag = bob.nameTag.transform;
		CanvasGroup group = bob.nameTag.GetComponent<CanvasGroup>();
		Assert.Equal("Bob", tag.GetChild(0).GetComponent<Text>().text);
		// Close up, the name tag is fully opaque; 20 m away it fades out.
		Assert.True(group.alpha > 0.99f);
		Assert.Equal(new[] { "M4" }, Shown(bob.weapons));
		bob.transform.position += new Vector3(0, 0, 20);
		Do("wait 1");
		Assert.True(group.alpha < 0.01f);
		// The tag turns to face the local player.
		Assert.True((tag.forward - (me.transform.position - tag.position).normalized).magnitude < 0.01f);

		// a drag down to 47°, then up 50° twice: the spine takes the pitch within -20..40
		Do("touch 1 began 1500 1000", "touch 1 moved 1500 0", "touch 1 ended 1500 0");
		// The camera is at 47°, but the spine stops at 40.
		Assert.Equal(40, Pitch(me.playerSpine), 2);
		Do("touch 1 began 1500 0", "touch 1 moved 1500 1080", "touch 1 ended 1500 1080");
		// 47 - 50 = -3 lies inside the range, so the spine matches the camera.
		Assert.Equal(Pitch(Cam()), Pitch(me.playerSpine), 2);
		Do("touch 1 began 1500 0", "touch 1 moved 1500 1080", "touch 1 ended 1500 1080");
		// -3 - 50 = -53 is below -20, so the spine stops at -20.
		Assert.Equal(-20, Pitch(me.playerSpine), 2);
	}

	// the M4 does 20; a hit shows the marker after 0.2 s and plays the hit or headshot sound
	[Fact]
	public void HitsDamageByZoneAndArmourAndTheKillIsCounted() {
		Begin();
		Take("M4 Pickup");
		NetworkPlayer bob = Bob();
		// From the M4's 20: a head shot doubles it and an arm shot halves it; a helmet halves a
		// head shot to 20, a chest plate cuts 20 to 16, and a heavy chest plate cuts it to 10.
		var hits = new (string gear, string zone, int damage)[] { (null, "Head", 40), (null, "Spine", 20), (null, "Middle Spine", 20), (null, "Left Arm", 10),
			("Helmet", "Head", 20), ("Chestplate", "Spine", 16), ("Heavy Chestplate", "Middle Spine", 10) };
		foreach(var (gear, zone, damage) in hits) {
			if(gear != null) {
				Do("rpc Bob EquipGear " + gear);
			}
			// Health is reset each round, so every row checks the damage of one hit from 100.
			bob.health = 100;
			Do("wait 0.3");
			Hit(bob, zone);
			Assert.Equal(100 - damage, bob.health);
			Assert.True(game.hitMarker.activeSelf);
			Assert.Same(zone == "Head" ? game.hitPlayerHeadshotSound : game.hitPlayerSound, game.GetComponent<AudioSource>().played);
		}
		// Any head shot here does at least 20, which is all of Bob's remaining health, so it kills
		// him.
		bob.health = 20;
		Hit(bob, "Head");
		Assert.Equal("You Killed Bob", game.killFeed.text);
		Assert.Equal("1", game.playersKilledCount.text);
	}

	[Fact]
	public void FullSlotsAddTheSameWeaponsBulletsOrDropTheOneInHand() {
		Begin();
		WeaponsManager slots = Find<WeaponsManager>();
		Take("M4 Pickup");
		Take("Shotgun Pickup");
		Take("M4 Pickup");
		Take("Shotgun Pickup");
		// The second M4 and the second shotgun go into their own slots' reserves: 60 + 60 = 120
		// for the M4.
		Assert.Equal(120, slots.primaryWeapon.GetComponent<Weapon>().totalBullets);
		Assert.Equal(20, me.currentWeapon.totalBullets);
		Shoot();
		// With both slots full, the SCAR replaces the weapon in hand, the shotgun, which is
		// dropped with 4 shells loaded and 20 in reserve.
		Take("SCAR Pickup");
		Assert.Same(slots.secondaryWeapon, slots.currentWeapon);
		Assert.Equal("SCAR M4", slots.currentWeapon.name + " " + slots.primaryWeapon.name);
		GameObject dropped = Dropped("Shotgun");
		Assert.Equal(4, dropped.GetComponent<WeaponItem>().currentMagazine);
		Assert.Equal(20, dropped.GetComponent<WeaponItem>().totalBullets);
		// dropped while reloading, taken again, it reloads
		Shoot();
		Do("ControlManager.Reload");
		Take("Shotgun Pickup");
		// Taking the shotgun back drops the SCAR, which is then taken again.
		Take(Dropped("SCAR"));
		Do("wait 2.5");
		Assert.Equal("20/39", game.weaponAmmoText.text);
	}

	[Fact]
	public void NoReloadWhenFullNorAimWhenRunningAndReloadTakesWhatIsLeft() {
		Begin();
		Take("M4 Pickup");
		Weapon gun = me.currentWeapon;
		// A full magazine refuses to reload, and running blocks aiming.
		Do("ControlManager.Reload", "ControlManager.RunPress", "ControlManager.Aim");
		Assert.False(gun.reloading);
		Assert.False(Find<ControlManager>().aiming);
		gun.currentMagazine = 5;
		gun.totalBullets = 10;
		Do("ControlManager.Reload", "wait 2");
		// The reload takes only what is left: 5 + 10 = 15 loaded, 0 in reserve.
		Assert.Equal("15/0", game.weaponAmmoText.text);
	}

	[Fact]
	public void MedkitHealsNeverAbove100() {
		Begin();
		Take("Medkit");
		// 10 damage, then a medkit: health stops at 100 instead of going past it, and the medkit
		// is still used up.
		Do("rpc " + Name() + " Damage 10 Bob Spine 0 0 1 10", "ControlManager.Medkit");
		Assert.Equal(100, me.health);
		Assert.Equal(0, me.medkitCount);
	}
}
