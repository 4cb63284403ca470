// The start of the game, doing the engine's part: the prefabs and the scenes "Menu", "Lobby" and "World", built in
// code with plain GameObjects as the scripts in src/ expect them (names, tags, every public field they read).
// Art is a blank placeholder: no meshes, UI elements are named rectangles.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The World player prefab, registered in PhotonNetwork.prefabs under the name "Player";
/// GameManager.player points at it.
/// </summary>
public static class Scenes {
	/// <summary>
	/// The Lobby's player prefab, "Lobby Player": the same build as player without hit boxes,
	/// parachute or guns.
	/// </summary>
	public static GameObject player;
	public static GameObject lobbyPlayer;
	public static GameObject gas;
	/// <summary>
	/// One chat line, a Text with no parent, handed to both HUDs' ChatManager by Controls.
	/// </summary>
	public static GameObject message;
	// Chestplate, Heavy Chestplate, Helmet, Medkit, then a pickup for each gun
	public static Item[] pickups;
	// layers 8 (the local player) and 11 (its graphics): its own rays go through them
	public const int mask = ~(1 << 8 | 1 << 11);

	/// <summary>
	/// Indexed by Gun: 0 to 3 are the bullet holes, 4 is Blood, 5 is the tracer, the only one with
	/// a LineRenderer.
	/// </summary>
	static GameObject[] effects;
	static GameObject deadReplacement;
	/// <summary>
	/// The magazine also sets ammo in MakeItem: a pickup holds one full magazine plus two spare
	/// magazines, so the M4 gives 30 and 60, and the Shotgun gives 5 and 10.
	/// </summary>
	static readonly (string name, Weapon.weaponType type, float rate, int damage, int magazine)[] guns = {
		("M4", Weapon.weaponType.automatic, 0.1f, 20, 30),
		("SCAR", Weapon.weaponType.automatic, 0.15f, 25, 20),
		("Shotgun", Weapon.weaponType.shotgun, 0.8f, 10, 5)
	};
	// hit boxes all above the player's centre (a ray straight down from it meets the ground); the camera is in the head
	static readonly string[] bones = { "Head", "Spine", "Middle Spine", "Left Arm" };
	/// <summary>
	/// Each box's bottom is its centre y minus half its height, and all are above zero: Head 0.55,
	/// Spine 0.25, Middle Spine 0.05, Left Arm 0.35 - 0.3 = 0.05.
	/// </summary>
	static readonly Vector3[] bonePositions = { new Vector3(0, 0.7f, 0), new Vector3(0, 0.4f, 0), new Vector3(0, 0.15f, 0), new Vector3(-0.35f, 0.35f, 0) };
	static readonly Vector3[] boneSizes = { new Vector3(0.3f, 0.3f, 0.3f), new Vector3(0.45f, 0.3f, 0.3f), new Vector3(0.4f, 0.2f, 0.3f), new Vector3(0.15f, 0.6f, 0.15f) };
	// the island: a plateau with cliffs off the centre; trees on the beach, on the cliffs and on grass
	static readonly Vector2 plateau = new Vector2(150, -200);
	static readonly Vector2[] trees = {
		new Vector2(470, 0), new Vector2(0, -470), new Vector2(-330, -330),
		new Vector2(220, -200), new Vector2(150, -130), new Vector2(80, -200),
		new Vector2(0, 100), new Vector2(-200, 150), new Vector2(-100, -250)
	};

	// Builds the prefabs (assets: no scene is active yet) and registers the scenes.
	public static void Setup() {
		// Engine.Register only records objects while a scene is active, and that flag is cleared
		// by Engine.Reset and set by LoadScene. So what Setup builds stays out of Engine.Objects:
		// it is never updated and never destroyed on a scene change.
		effects = new[] { "Bullet Hole", "Dirt Bullet Hole", "Concrete Bullet Hole", "Metal Bullet Hole", "Blood", "Bullet Tracer" }.Select(n => new GameObject(n)).ToArray();
		effects[5].AddComponent<LineRenderer>();
		message = UI("Message", null, typeof(Text));
		// The body left behind by a death: a Rigidbody at each hit-box position, under the same
		// names as the bones.
		deadReplacement = new GameObject("Dead Player");
		for(int i = 0; i < bones.Length; i++) {
			Obj(bones[i], deadReplacement.transform, bonePositions[i], typeof(Rigidbody));
		}
		// Network files the gas under its name, "Gas", so it can be instantiated through Photon.
		gas = Network(new GameObject("Gas", typeof(PhotonView), typeof(Collider)));
		gas.tag = "Gas";
		gas.transform.localScale = new Vector3(1000, 500, 1000);
		Collider zone = gas.GetComponent<Collider>();
		// A trigger zone, not a solid box; its small local size is stretched by the transform's
		// scale.
		zone.isTrigger = true;
		zone.size = new Vector3(1, 2, 1);
		// The order fixes the indices used later: 0 Chestplate, 1 Heavy Chestplate, 2 Helmet, 3
		// Medkit, 4 M4 Pickup, 5 SCAR Pickup, 6 Shotgun Pickup. Gear gets magazine 0 and no
		// WeaponItem.
		pickups = new[] { "Chestplate", "Heavy Chestplate", "Helmet", "Medkit" }
			.Select(n => MakeItem(n, n, n == "Medkit" ? Item.ItemType.Heal : Item.ItemType.Gear, 0))
			.Concat(guns.Select(g => MakeItem(g.name + " Pickup", g.name, Item.ItemType.Weapon, g.magazine))).ToArray();
		// Must come after pickups, effects and deadReplacement, because Player and Gun read them;
		// pickups.Skip(4) would throw on a null array.
		player = Player("Player", true);
		lobbyPlayer = Player("Lobby Player", false);
		// Only the builders are stored; Engine.LoadScene runs one after destroying the previous
		// scene's objects.
		Engine.AddScene("Menu", Menu);
		Engine.AddScene("Lobby", Lobby);
		Engine.AddScene("World", World);
	}

	static void Menu() {
		// The "Manager" tag is how Program.Show and Program.Spawn find the scene's managers.
		MenuManager menu = Manager(typeof(MenuManager), typeof(IAPManager)).GetComponent<MenuManager>();
		Transform canvas = UI("Canvas", null).transform;
		menu.version = "1.0";
		// The connection panel starts shown and the menu hidden.
		menu.connection = Panel("Connection", canvas, true);
		Label("Connecting", menu.connection.transform, "CONNECTING...");
		menu.menu = Panel("Menu", canvas, false);
		Transform panel = menu.menu.transform;
		menu.info = Label("Info", panel);
		menu.usernameField = UI("Username", panel, typeof(Image), typeof(InputField)).GetComponent<InputField>();
		// Panel names each button name + " Button", so `show` lists "[Find Game Button]" and the
		// others.
		menu.mainMenu = Panel("Main Menu", panel, true, "Find Game", "Open Settings", "Open Shop");
		menu.settings = Panel("Settings", panel, false, "Open Main Menu");
		Transform settings = menu.settings.transform;
		// Quality takes 0..5, sensitivity 0..1 and rendering distance 100..1000, each with a Text
		// label beside it.
		menu.graphicsQualitySlider = Slide("Graphics Quality", settings, 0, 5);
		menu.graphicsQualityValue = Label("Graphics Quality Value", settings);
		menu.lookSensitivitySlider = Slide("Look Sensitivity", settings, 0, 1);
		menu.lookSensitivityValue = Label("Look Sensitivity Value", settings);
		menu.renderingDistanceSlider = Slide("Rendering Distance", settings, 100, 1000);
		menu.renderingDistanceValue = Label("Rendering Distance Value", settings);
		menu.shop = Panel("Shop", panel, false, "Buy No Ads", "Open Main Menu");
	}

	static void Lobby() {
		// Centre -0.5 and height 1 put the top face at y = 0.
		Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), "Concrete");
		GameObject manager = Manager(typeof(LobbyManager), typeof(ControlManager), typeof(ChatManager), typeof(PhotonView));
		LobbyManager lobby = manager.GetComponent<LobbyManager>();
		lobby.player = lobbyPlayer;
		// Integer arithmetic makes a 6 m square: i = 0 gives (-3, 1, -3), i = 1 gives (3, 1, -3),
		// i = 2 gives (-3, 1, 3), i = 3 gives (3, 1, 3).
		lobby.spawnPoints = Enumerable.Range(0, 4).Select(i => Obj("Spawn Point", null, new Vector3(i % 2 * 6 - 3, 1, i / 2 * 6 - 3)).transform).ToArray();
		lobby.standbyCamera = Obj("Standby Camera", null, new Vector3(0, 10, -10), typeof(Camera), typeof(AudioListener));
		Transform canvas = UI("Canvas", null).transform;
		// Buttons are image children; Program calls methods by `Type.Method`, not through these
		// objects.
		lobby.hud = Panel("Hud", canvas, true, "Pause", "Run", "Jump", "Send");
		lobby.lobbyInfo = Label("Lobby Info", lobby.hud.transform);
		Controls(manager, lobby.hud.transform);
		lobby.pause = Panel("Pause", canvas, false, "Resume", "Disconnect");
		lobby.loading = Panel("Loading", canvas, false);
		Label("Loading Text", lobby.loading.transform, "LOADING...");
	}

	static void World() {
		TerrainData data = new TerrainData();
		// 65 samples over 1000 m make one sample every 1000 / 64 = 15.625 m; index 0 is -500 and
		// index 64 is +500.
		data.heightmapResolution = 65;
		data.size = new Vector3(1000, 100, 1000);
		data.alphamapResolution = 64;
		data.alphamapLayers = 4;
		float[,] heights = new float[65, 65];
		for(int z = 0; z < 65; z++) {
			for(int x = 0; x < 65; x++) {
				// Heights are stored as a fraction of data.size.y (100 m), and the array is [z,
				// x], as SetHeights expects. At the centre (0, 0) edge and top are both 0, giving
				// 14 m, stored as 0.14.
				heights[z, x] = Height(x * 1000 / 64f - 500, z * 1000 / 64f - 500) / 100;
			}
		}
		data.SetHeights(0, 0, heights);
		// A tree at (470, 0) lands at normalised (0.97, h, 0.5), where h is the ground height over
		// 100.
		data.treeInstances = trees.Select(t => new TreeInstance { position = new Vector3(t.x / 1000 + 0.5f, Ground(data, t.x, t.y) / 100, t.y / 1000 + 0.5f) }).ToArray();
		// The offset of -500 centres the 1000 m terrain on the origin, which matches Ground's x /
		// 1000 + 0.5.
		GameObject terrain = Obj("Terrain", null, new Vector3(-500, 0, -500), typeof(Terrain), typeof(TerrainGeneration));
		terrain.tag = "Terrain";
		terrain.GetComponent<Terrain>().terrainData = data;
		TerrainGeneration generation = terrain.GetComponent<TerrainGeneration>();
		generation.beachHeight = 6;
		generation.beachSize = 2;
		generation.cliffSteepness = 40;
		generation.detailGrassDensity = 8;
		generation.treeHeight = 8;
		// The chained assignment sets all three flags to true.
		generation.GenerateSplatMap = generation.GenerateDetailMap = generation.UpdateTrees = true;
		// A 7 by 7 grid from -300 to 300 in 100 m steps gives 49 points, each 0.5 m above the
		// ground.
		for(int x = -300; x <= 300; x += 100) {
			for(int z = -300; z <= 300; z += 100) {
				Obj("Item Spawn Point", null, new Vector3(x, Ground(data, x, z) + 0.5f, z)).tag = "Item Spawn Point";
			}
		}
		// Centres are half a height above the ground, so the 0.5 m slab and the 2 m box rest on
		// it.
		Box("Concrete Slab", null, new Vector3(-50, Ground(data, -50, 50) + 0.25f, 50), new Vector3(10, 0.5f, 10), "Concrete");
		Box("Metal Box", null, new Vector3(50, Ground(data, 50, -50) + 1, -50), new Vector3(2, 2, 2), "Metal");

		GameObject manager = Manager(typeof(GameManager), typeof(ControlManager), typeof(ChatManager), typeof(MapManager), typeof(ItemManager), typeof(Status), typeof(PhotonView), typeof(AudioSource));
		GameManager game = manager.GetComponent<GameManager>();
		game.player = player;
		// Empty, so GameManager gets no fixed spawn points in World.
		game.spawnPoints = new Transform[0];
		game.gas = gas;
		game.standbyCamera = Obj("Standby Camera", null, new Vector3(0, 600, 0), typeof(Camera), typeof(AudioListener));
		game.hitPlayerSound = Clip("Hit");
		game.hitPlayerHeadshotSound = Clip("Headshot");
		game.painSound = Clip("Pain");
		ItemManager items = manager.GetComponent<ItemManager>();
		// Common items: Chestplate, Helmet, Medkit, M4 and SCAR. The rare ones are the Heavy
		// Chestplate and the Shotgun.
		items.items = new[] { pickups[0], pickups[2], pickups[3], pickups[4], pickups[5] };
		items.rareItems = new[] { pickups[1], pickups[6] };

		Transform canvas = UI("Canvas", null).transform;
		game.painImage = UI("Pain", canvas, typeof(Image)).GetComponent<Image>();
		// Fully transparent black: `show` skips an image whose alpha is 0.01 or less.
		game.painImage.color = new Color(0, 0, 0, 0);
		game.hud = Panel("Hud", canvas, true, "Pause", "Run", "Jump", "Send", "Action", "Aim", "Reload", "Switch Weapons", "Medkit", "Show Map");
		Transform hud = game.hud.transform;
		Controls(manager, hud);
		game.healthBar = Slide("Health Bar", hud, 0, 100);
		// The fill is a child of the slider, so it is shown and hidden with it.
		game.healthBarFill = UI("Health Bar Fill", game.healthBar.transform, typeof(Image)).GetComponent<Image>();
		game.weaponNameText = Label("Weapon Name", hud);
		game.weaponAmmoText = Label("Weapon Ammo", hud);
		game.playersAliveCount = Label("Players Alive", hud);
		game.playersKilledCount = Label("Players Killed", hud);
		game.medkitCountText = Label("Medkit Count", hud);
		game.killFeed = Label("Kill Feed", hud);
		game.killFeed.gameObject.SetActive(false);
		game.crosshair = Panel("Crosshair", hud, true);
		game.hitMarker = Panel("Hit Marker", hud, false);
		game.pickUp = Panel("Pick Up Button", hud, false);
		// Both casts to RectTransform rely on UI having created the object with a RectTransform. A
		// CanvasGroup alpha of 0 makes Program.Visible hide the indicator from `show`.
		game.damageIndicator = (RectTransform)UI("Damage Indicator", hud, typeof(CanvasGroup), typeof(Image)).transform;
		game.damageIndicator.GetComponent<CanvasGroup>().alpha = 0;
		game.pause = Panel("Pause", canvas, false, "Resume", "Disconnect");
		game.death = Panel("Death", canvas, false, "Disconnect");
		game.deathText = Label("Death Text", game.death.transform);
		game.win = Panel("Win", canvas, false, "Disconnect");
		game.winText = Label("Win Text", game.win.transform);
		game.winPlayerInfoText = Label("Win Player Info", game.win.transform);
		game.map = Panel("Map", canvas, false, "Hide Map");
		MapManager map = manager.GetComponent<MapManager>();
		map.map = (RectTransform)game.map.transform;
		// Program.Show leaves both markers out of its element list and prints them with their
		// anchoredPosition instead, while the map is active.
		map.playerMarker = (RectTransform)Panel("Player Marker", map.map, true).transform;
		map.safeAreaMarker = (RectTransform)Panel("Safe Area Marker", map.map, true).transform;
	}

	// The World player (world) or the Lobby player: the owner's NetworkPlayer enables Look, Movement, Parachute, cameras.
	static GameObject Player(string name, bool world) {
		// Registered under its name, so Program.Spawn can pass prefab.name to RemoteInstantiate.
		GameObject player = Network(new GameObject(name, typeof(CharacterController), typeof(PhotonView), typeof(NetworkPlayer), typeof(Look), typeof(Movement), typeof(Footsteps), typeof(AudioSource)));
		player.tag = "Player";
		NetworkPlayer networkPlayer = player.GetComponent<NetworkPlayer>();
		Look look = player.GetComponent<Look>();
		Movement move = player.GetComponent<Movement>();
		Footsteps steps = player.GetComponent<Footsteps>();
		networkPlayer.health = 100;
		networkPlayer.deadReplacement = deadReplacement;
		// At 0.7 m the camera sits inside the Head box (0.55 to 0.85) and above the centre, as the
		// bone comment requires.
		networkPlayer.playerCamera = Obj("Player Camera", player.transform, new Vector3(0, 0.7f, 0), typeof(Camera), typeof(AudioListener), typeof(BloomOptimized), typeof(VignetteAndChromaticAberration));
		Transform cam = networkPlayer.playerCamera.transform;
		networkPlayer.playerGraphics = Obj("Player Graphics", player.transform, Vector3.zero, typeof(Animator));
		Transform graphics = networkPlayer.playerGraphics.transform;
		// NetworkPlayer and Movement share one Animator.
		networkPlayer.playerAnimator = move.playerAnimator = networkPlayer.playerGraphics.GetComponent<Animator>();
		networkPlayer.playerSpine = Obj("Spine Bone", graphics, new Vector3(0, 0.2f, 0)).transform;
		networkPlayer.chestPlate = Obj("Chestplate", graphics, new Vector3(0, 0.35f, 0));
		networkPlayer.heavyChestPlate = Obj("Heavy Chestplate", graphics, new Vector3(0, 0.35f, 0));
		networkPlayer.helmet = Obj("Helmet", graphics, new Vector3(0, 0.8f, 0));
		// Armour is built but hidden until equipped.
		networkPlayer.chestPlate.SetActive(false);
		networkPlayer.heavyChestPlate.SetActive(false);
		networkPlayer.helmet.SetActive(false);
		// The name tag floats 1.3 m above the player's centre, above the head.
		networkPlayer.nameTag = UI("Name Tag", player.transform, typeof(CanvasGroup));
		networkPlayer.nameTag.transform.localPosition = new Vector3(0, 1.3f, 0);
		Label("Name", networkPlayer.nameTag.transform);
		look.playerCamera = cam;
		look.swayAmount = 0.05f;
		look.swaySmooth = 4;
		move.walkSpeed = 5;
		move.runSpeed = 9;
		move.jumpSpeed = 6;
		move.gravity = 20;
		// falls 500 m in about 35 s (y = parachuteGravity * t * t / 2), landed well before the gas at 60 s
		move.parachuteSpeed = 8;
		move.parachuteGravity = 0.8f;
		move.limit = new Vector2(490, 490);
		// Three clips each, named "Grass Step 1" to "Grass Step 3" and the same for concrete.
		steps.grassSteps = Clips("Grass Step");
		steps.concreteSteps = Clips("Concrete Step");
		steps.walkRate = 0.5f;
		steps.runRate = 0.3f;
		if(world) {
			for(int i = 0; i < bones.Length; i++) {
				// Passing a null tag leaves the hit boxes untagged.
				Box(bones[i], graphics, bonePositions[i], boneSizes[i], null);
			}
			Parachute chute = player.AddComponent<Parachute>();
			chute.parachute = Obj("Parachute", player.transform, new Vector3(0, 3, 0));
			chute.parachute.SetActive(false);
			chute.enabled = false;
			// A child of the camera, so the first-person guns follow the view.
			GameObject weapons = Obj("Weapons", cam, Vector3.zero, typeof(PhotonView), typeof(Animator), typeof(WeaponsManager));
			WeaponsManager manager = weapons.GetComponent<WeaponsManager>();
			// Weapons are built in guns order, like pickups.Skip(4), so weapons[i],
			// weaponPickups[i] and the i-th third-person model all refer to the same gun.
			manager.weapons = Enumerable.Range(0, guns.Length).Select(i => Gun(weapons.transform, i)).ToArray();
			manager.weaponPickups = pickups.Skip(4).ToArray();
			networkPlayer.weaponCamera = Obj("Weapon Camera", cam, Vector3.zero, typeof(Camera)).GetComponent<Camera>();
			networkPlayer.weaponCamera.fieldOfView = 60;
			networkPlayer.weaponCamera.enabled = false;
			Pickup pickup = networkPlayer.playerCamera.AddComponent<Pickup>();
			pickup.range = 3;
			pickup.layer = mask;
			look.playerWeapons = weapons.transform;
			move.weaponsAnimator = weapons.GetComponent<Animator>();
			// The chained assignment gives both fields the same object, which hangs off the spine
			// bone.
			networkPlayer.weapons = networkPlayer.playerWeapons = Obj("Third Person Weapons", networkPlayer.playerSpine, new Vector3(0.3f, 0.1f, 0.3f));
			foreach(var g in guns) {
				Obj(g.name, networkPlayer.playerWeapons.transform, Vector3.zero).SetActive(false);
			}
		}
		// Every instance starts with its camera components, Look and Movement off, so remote
		// copies neither render nor move from local input.
		foreach(Behaviour b in networkPlayer.playerCamera.GetComponents<Behaviour>()) {
			b.enabled = false;
		}
		look.enabled = move.enabled = false;
		return player;
	}

	// The first-person gun guns[i], inactive until picked up.
	static GameObject Gun(Transform parent, int i) {
		var (name, type, rate, damage, magazine) = guns[i];
		GameObject go = Obj(name, parent, Vector3.zero, typeof(PhotonView), typeof(AudioSource), typeof(AudioLowPassFilter), typeof(Animator), typeof(Weapon));
		Weapon w = go.GetComponent<Weapon>();
		// The flash sits 0.6 m ahead of a "Model" child and starts with its renderer off.
		w.muzzleFlash = Obj("Muzzle Flash", Obj("Model", go.transform, Vector3.zero).transform, new Vector3(0, 0, 0.6f), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		w.muzzleFlash.enabled = false;
		w.type = type;
		w.range = 300;
		w.rateOfFire = rate;
		w.damage = damage;
		w.force = 10;
		w.shotSound = Clip(name + " Shot");
		w.reloadSound = Clip(name + " Reload");
		w.layer = mask;
		w.bulletHole = effects[0];
		w.dirtBulletHole = effects[1];
		w.concreteBulletHole = effects[2];
		w.metalBulletHole = effects[3];
		w.blood = effects[4];
		w.bulletTracer = effects[5];
		w.recoil = new Vector2(1, 0.5f);
		// The shotgun spreads ten times wider than the automatics.
		w.spread = type == Weapon.weaponType.shotgun ? 0.1f : 0.01f;
		w.magazineSize = magazine;
		w.reloadTime = 2;
		w.recoilFactor = 0.1f;
		w.weapon = go.transform;
		w.aimPosition = new Vector3(-0.1f, 0.05f, 0);
		w.aimFovFactor = 20;
		w.aimDamping = 10;
		w.weaponAnimator = go.GetComponent<Animator>();
		// Deactivated only after setup, so Weapon's fields are all filled in before any pickup
		// activates it.
		go.SetActive(false);
		return go;
	}

	static Item MakeItem(string name, string itemName, Item.ItemType type, int magazine) {
		GameObject go = Network(new GameObject(name, typeof(PhotonView), typeof(Collider), typeof(Item)));
		go.tag = "Item";
		// A flat 0.8 x 0.4 x 0.8 box for picking the item up.
		go.GetComponent<Collider>().size = new Vector3(0.8f, 0.4f, 0.8f);
		Item item = go.GetComponent<Item>();
		item.itemName = itemName;
		item.itemType = type;
		if(type == Item.ItemType.Weapon) {
			WeaponItem ammo = go.AddComponent<WeaponItem>();
			ammo.currentMagazine = magazine;
			// Two spare magazines: M4 30 and 60, SCAR 20 and 40, Shotgun 5 and 10.
			ammo.totalBullets = 2 * magazine;
		}
		return item;
	}

	// Metres above 0: beach near the edges, grass inland, a plateau with cliffs at `plateau`.
	static float Height(float x, float z) {
		// Edge ramps from 0 to 1 between 330 m and 450 m from the centre, and top from 0 to 1
		// between 85 m and 55 m from the plateau. At radius 390, edge is 0.5, giving 14 - 6 = 8 m.
		float edge = Mathf.Clamp01((Mathf.Sqrt(x * x + z * z) - 330) / 120);
		float top = Mathf.Clamp01((85 - (new Vector2(x, z) - plateau).magnitude) / 30);
		// Grass at 14 m, beach down to 2 m, and the plateau's top at 59 m at (150, -200). The
		// cliff trees, 70 m from the plateau, get top = 0.5, which makes 36.5 m.
		return 14 - 12 * edge + 45 * top;
	}

	static float Ground(TerrainData data, float x, float z) {
		// Maps world metres from -500..500 to the terrain's 0..1 coordinates; the terrain sits at
		// y = 0, so this is the world height.
		return data.GetInterpolatedHeight(x / 1000 + 0.5f, z / 1000 + 0.5f);
	}

	static GameObject Network(GameObject prefab) {
		// Keyed by name, so a second prefab with the same name replaces the first.
		PhotonNetwork.prefabs[prefab.name] = prefab;
		return prefab;
	}

	static GameObject Manager(params Type[] components) {
		GameObject manager = new GameObject("Manager", components);
		manager.tag = "Manager";
		return manager;
	}

	// The joystick and the chat of the Lobby's and the World's HUD.
	static void Controls(GameObject manager, Transform hud) {
		GameObject joystick = UI("Joystick", hud, typeof(CanvasGroup), typeof(Image));
		// The joystick starts at alpha 0, so `show` leaves it out.
		joystick.GetComponent<CanvasGroup>().alpha = 0;
		RectTransform stick = (RectTransform)joystick.transform;
		stick.sizeDelta = new Vector2(200, 200);
		UI("Joystick Handle", stick, typeof(Image));
		manager.GetComponent<ControlManager>().joystick = stick;
		ChatManager chat = manager.GetComponent<ChatManager>();
		chat.chatInputField = UI("Chat Input", hud, typeof(Image), typeof(InputField)).GetComponent<InputField>();
		chat.chatContent = UI("Chat Content", hud).transform;
		chat.message = message;
	}

	static GameObject Obj(string name, Transform parent, Vector3 localPosition, params Type[] components) {
		GameObject go = new GameObject(name, components);
		if(parent != null) {
			// False keeps local values, so the localPosition set next is relative to the parent;
			// with no parent it is a world position.
			go.transform.SetParent(parent, false);
		}
		go.transform.localPosition = localPosition;
		return go;
	}

	static GameObject UI(string name, Transform parent, params Type[] components) {
		// RectTransform goes first, ahead of the other components.
		return Obj(name, parent, Vector3.zero, [typeof(RectTransform), .. components]);
	}

	// A panel (an Image) holding a button (an Image) for each name given.
	static GameObject Panel(string name, Transform parent, bool active, params string[] buttons) {
		GameObject panel = UI(name, parent, typeof(Image));
		foreach(string button in buttons) {
			UI(button + " Button", panel.transform, typeof(Image));
		}
		// Deactivated after the buttons are added, so they start hidden along with the panel.
		panel.SetActive(active);
		return panel;
	}

	static Text Label(string name, Transform parent, string text = "") {
		Text label = UI(name, parent, typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	static Slider Slide(string name, Transform parent, float min, float max) {
		Slider slider = UI(name, parent, typeof(Slider)).GetComponent<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		return slider;
	}

	static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 size, string tag) {
		GameObject box = Obj(name, parent, localPosition, typeof(Collider));
		box.GetComponent<Collider>().size = size;
		if(tag != null) {
			box.tag = tag;
		}
		return box;
	}

	static AudioClip Clip(string name) {
		// A named clip with no sound data.
		return new AudioClip { name = name };
	}

	static AudioClip[] Clips(string name) {
		return Enumerable.Range(1, 3).Select(i => Clip(name + " " + i)).ToArray();
	}
}
