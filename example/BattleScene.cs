/*
 * Builds a battle scene entirely in code. Create first fills an inactive holder through Prefabs
 * with the shared explosion, shot, shell, path and unit pieces, gathered in a Kit. It then sets up
 * the camera rig and an inactive GameEngine root, fills the engine's fields, and builds two
 * Battlefield copies from the same Kit before it activates the root. Gui assembles the GUI tree
 * and wires its buttons to engine or panel methods by name. Game calls SpecialPrefabs separately
 * to put the mine, fog, air raid and health prefabs on the GameManager. Drop and LookUnits find
 * the live engine by object name to act on it or report on it for typed commands.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using static Build;

/// <summary>
/// Every level and intro index: "GameEngine" with the battlefield (two sides, their unit groups,
/// ground and a rock), the scene camera under the container InputHandler tilts, and the battle
/// GUI. Art is blank: objects with the right components and no picture.
/// </summary>
static class BattleScene
{
	/// <summary>
	/// Static, so every battle scene built in this run reuses this one clip, and likewise the path
	/// trace material below.
	/// </summary>
	static readonly AudioClip battleMusic = new AudioClip("battle music");
	static Material pathTrace = new Material("path trace");

	/// <summary>
	/// The values serve as indices into Kit.data, so their order and count must match that
	/// three-slot array.
	/// </summary>
	enum Kind { Infantry, Tank, Base }

	/// <summary>
	/// Carries the prefab pieces from Prefabs to Battlefield and Unit, so both battlefield copies
	/// and every unit point at the same data, models and paths.
	/// </summary>
	class Kit
	{
		public Transform holder;
		public Material[] materials;
		public UnitData[] data = new UnitData[3];
		/// <summary>
		/// Unit hands shownPath to green units and hiddenPath to AI units.
		/// </summary>
		public UnitMovePath shownPath, hiddenPath;
		public GameObject explosion;
	}

	/// <summary>
	/// Game.BuildScene supplies campaign and slot. Slot 0 is the campaign's intro and any other
	/// slot is a level number, so slot 3 gives level 3 and slot 0 gives an intro with level number
	/// 1.
	/// </summary>
	public static void Create(Game game, int campaign, int slot) {
		GameManager gm = game.gameManagerPrefab.GetComponent<GameManager>();
		GameObject holder = Obj("ScenePrefabs", null);
		// Deactivated before anything goes under it, so these prefab copies are never active in
		// the hierarchy and their components stay inert.
		holder.SetActive(false);
		Kit kit = Prefabs(holder.transform, gm.playerMaterials);

		// The camera's view is the container's 350 degree tilt combined with the camera's own 55
		// degree pitch, taken from a point 14 up and 10 back from the container at z 4.
		GameObject container = Obj("CameraContainer", null, new Vector3(0, 0, 4));
		container.transform.rotation = Quaternion.Euler(350, 0, 0);
		GameObject camGo = Obj("SceneCamera", container.transform, new Vector3(0, 14, -10));
		camGo.transform.localRotation = Quaternion.Euler(55, 0, 0);
		// This tag is what lets Drop and LookUnits reach this camera through Camera.mainCamera.
		camGo.tag = "MainCamera";
		Camera sceneCamera = camGo.AddComponent<Camera>();
		camGo.AddComponent<CameraHandler>();

		GameObject root = Obj("GameEngine", null);
		root.SetActive(false);
		GameEngine engine = root.AddComponent<GameEngine>();
		// This has to be set before Gui runs, because Gui reads engine.isIntro to decide whether
		// the white intro background starts shown.
		engine.isIntro = slot == 0;
		GUIController gui = Gui(game, campaign, sceneCamera, engine);
		root.AddComponent<AudioSource>();
		root.AddComponent<InputHandler>().sceneCamera = sceneCamera;
		engine.gameManagerPrefab = game.gameManagerPrefab;
		engine.guiController = gui;
		engine.pathTraceMaterial = pathTrace;
		engine.levelMusic = battleMusic;
		engine.lostClip = new AudioClip("lost");
		// Math.Max turns the intro slot 0 into level number 1 and leaves every other slot as it
		// is.
		engine.currentLevelNumber = Math.Max(1, slot);
		// Only the first level of the first campaign (campaign 0, slot 1) opens tutorial page 0.
		// Everywhere else the value is -1.
		engine.tutorialPageToShow = campaign == 0 && slot == 1 ? 0 : -1;
		// Two copies of the battlefield are built: one under the inactive holder serves as the
		// prefab, and one under the root is live. Both use the same Kit objects.
		engine.sceneObjectPrefab = Battlefield(holder.transform, kit);
		engine.sceneObject = Battlefield(root.transform, kit);
		root.SetActive(true);
	}

	/// <summary>
	/// Builds pieces before the things that refer to them. The explosion comes first because the
	/// shell and every model use it, and the shot and shell come before the infantry and tank
	/// models that fire them.
	/// </summary>
	static Kit Prefabs(Transform holder, Material[] materials) {
		Kit kit = new Kit { holder = holder, materials = materials };
		kit.explosion = Obj("Explosion", holder);
		kit.explosion.AddComponent<ParticleEmitter>();
		GameObject shot = Obj("Shot", holder);
		shot.AddComponent<ParticleEmitter>().emit = false;
		// The shell has no owner data and a 1.2 wide blast box. With gravity off it flies straight
		// from its start force of 400.
		GameObject shell = Projectile("Shell", holder, kit.explosion, null, 1.2f);
		shell.layer = GameEngine.PROJECTILE_LAYER;
		Box(shell, new Vector3(0.2f, 0.2f, 0.2f));
		Rigidbody body = shell.AddComponent<Rigidbody>();
		body.useGravity = false;
		shell.GetComponent<Projectile>().startForce = 400;
		shell.GetComponent<Projectile>().positionToTarget = true;

		kit.shownPath = Path("PathLine", holder, true);
		kit.hiddenPath = Path("AIPath", holder, false);
		// Strength arrays are ordered against infantry, wehicles, planes and buildings, as Data
		// maps them. Infantry gets 3 guns firing the shot particle, the tank 1 gun firing shells,
		// and the base no guns and speed 0.
		kit.data[(int)Kind.Infantry] = Data("InfantryData", holder, UnitType.INFANTRY, 1.2f, 10, 3, new[] { 3f, 1.5f, 0f, 2f });
		kit.data[(int)Kind.Infantry].unitModelPrefab = Model("InfantryModel", holder, kit, 3, shot, false, 0.5f);
		kit.data[(int)Kind.Tank] = Data("TankData", holder, UnitType.WEHICLE, 1.5f, 30, 1, new[] { 5f, 6f, 0f, 8f });
		kit.data[(int)Kind.Tank].unitModelPrefab = Model("TankModel", holder, kit, 1, shell, true, 0.9f);
		kit.data[(int)Kind.Base] = Data("BaseData", holder, UnitType.BUILDING, 0f, 40, 1, new[] { 0f, 0f, 0f, 0f });
		kit.data[(int)Kind.Base].unitModelPrefab = Model("BaseModel", holder, kit, 0, null, false, 1.8f);
		return kit;
	}

	/// <summary>
	/// Money value is 50 for buildings and otherwise energy times 2, truncated: infantry 10 gives
	/// 20, tank 30 gives 60, and the 1-energy mine and air raid data give 2.
	/// </summary>
	static UnitData Data(string name, Transform holder, UnitType type, float speed, float energy, int frequency, float[] strength) {
		UnitData d = Add<UnitData>(name, holder);
		d.unitType = type;
		d.moveSpeed = speed;
		d.energy = energy;
		d.shootFrequency = frequency;
		d.hitStrengthAgainstInfantry = strength[0];
		d.hitStrengthAgainstWehicles = strength[1];
		d.hitStrengthAgainstPlanes = strength[2];
		d.hitStrengthAgainstBuildings = strength[3];
		d.moneyValue = type == UnitType.BUILDING ? 50 : (int)(energy * 2);
		// Both lists are empty, so no unit type is destroyed by collision with this unit or passes
		// through it.
		d.destroyedInCollisionByUnits = new UnitType[0];
		d.notBlockedByUnits = new UnitType[0];
		d.shootSound = new AudioClip(name + " shot");
		d.dieSound = new AudioClip(name + " destroyed");
		// Every non-building, including the mine and air raid data from SpecialPrefabs, gets two
		// icon buttons, one per (PlayerColor)0 and 1. TankData, for example, yields TankIcon
		// followed by each colour's text.
		if (type != UnitType.BUILDING) {
			d.unitIconPrefabs = new GameObject[2];
			for (int c = 0; c < 2; c++) d.unitIconPrefabs[c] = Button(name.Replace("Data", "Icon") + (PlayerColor)c, holder).gameObject;
		} else {
			d.unitIconPrefabs = new GameObject[0];
		}
		return d;
	}

	/// <summary>
	/// Both path prefabs get their own stripe and arrow objects, placed under the holder rather
	/// than under the path. The visible flag also controls whether the ending is drawn, and
	/// LookUnits skips paths that are not visible.
	/// </summary>
	static UnitMovePath Path(string name, Transform holder, bool visible) {
		GameObject go = Obj(name, holder);
		UnitBezierPath p = go.AddComponent<UnitBezierPath>();
		p.lineRenderer = go.AddComponent<LineRenderer>();
		p.lineSpritePrefabs = new[] { Obj("StripeGreen", holder), Obj("StripeRed", holder) };
		p.lineEndingPrefabs = new[] { Obj("Arrow", holder) };
		p.visible = visible;
		p.drawingEnding = visible;
		return p;
	}

	/// <summary>
	/// Owner is null for the tank shell and is MineData or AirRaidData for the specials. The blast
	/// trigger is blast wide, 1.5 high and blast deep, so the mine's is 3 by 1.5 by 3.
	/// </summary>
	static GameObject Projectile(string name, Transform holder, GameObject explosion, UnitData owner, float blast) {
		GameObject go = Obj(name, holder);
		go.AddComponent<AudioSource>();
		Projectile p = go.AddComponent<Projectile>();
		p.explosionPrefab = explosion;
		p.explosionClip = new AudioClip("explosion");
		p.projectileOwnerData = owner;
		p.modelObject = Obj(name + "Model", go.transform);
		GameObject area = Obj("Blast", go.transform);
		p.explosionCollider = Box(area, new Vector3(blast, 1.5f, blast), true);
		area.AddComponent<ProjectileExplodeCollider>();
		return go;
	}

	/// <summary>
	/// Gun x offsets are centred on the model: x = (i - (guns - 1) / 2) * 0.3, so 3 guns sit at
	/// -0.3, 0 and 0.3 and a single gun at 0. Guns sit at 0.7 of the size in height, with the
	/// muzzle 0.6 of the size ahead.
	/// </summary>
	static GameObject Model(string name, Transform holder, Kit kit, int guns, GameObject shot, bool projectile, float size) {
		GameObject go = Obj(name, holder);
		ModelHandler m = go.AddComponent<ModelHandler>();
		m.materials = kit.materials;
		m.destroyExplosionPrefab = kit.explosion;
		GameObject hull = Obj("Hull", go.transform);
		m.hullObject = hull.transform;
		m.renderers = new Renderer[] { hull.AddComponent<MeshRenderer>() };
		// Raised by half the size so the size-sided collider cube rests on the ground instead of
		// sinking halfway into it.
		GameObject body = Obj("Body", go.transform, new Vector3(0, size / 2, 0));
		body.layer = GameEngine.INNER_MODEL_LAYER;
		body.tag = GameEngine.UNIT_COLLIDER_TAG;
		m.modelColliders = new Collider[] { Box(body, new Vector3(size, size, size)) };
		// A trigger 10 percent larger than the body, centred on the same point, so it reaches
		// slightly past the solid collider.
		Box(Obj("Stop", go.transform, new Vector3(0, size / 2, 0)), new Vector3(size, size, size) * 1.1f, true).gameObject.AddComponent<StopObjectCollider>();
		// A thin trigger just ahead of the body, at z = size / 2 + 0.3. For the 0.9 tank that is z
		// 0.75.
		Box(Obj("Pause", go.transform, new Vector3(0, size / 2, size * 0.5f + 0.3f)), new Vector3(0.5f, size, 0.5f), true).gameObject.AddComponent<PauseMoveColliderScript>();
		// The wreck prefab goes under the holder rather than the model, so the model object itself
		// has no wreck child.
		GameObject wreck = Obj(name + "Wreck", holder);
		wreck.AddComponent<DestructedHull>();
		for (int i = 0; i < 2; i++) Obj("Piece" + (i + 1), wreck.transform).AddComponent<MeshRenderer>();
		m.destructedHullPrefab = wreck;
		m.guns = new RotatingGun[guns];
		for (int i = 0; i < guns; i++) {
			GameObject g = Obj("Gun" + (i + 1), go.transform, new Vector3((i - (guns - 1) / 2f) * 0.3f, size * 0.7f, 0));
			RotatingGun gun = g.AddComponent<RotatingGun>();
			gun.shootParticle = shot;
			gun.gunUsingProjectile = projectile;
			gun.gunRotationSpeed = 3;
			gun.shootStartPoint = Obj("Muzzle", g.transform, new Vector3(0, 0, size * 0.6f)).transform;
			gun.additionalShootStartPoints = new Transform[0];
			gun.renderersToSetMaterial = new Renderer[] { g.AddComponent<MeshRenderer>() };
			gun.goAnimation = g.AddComponent<Animation>();
			m.guns[i] = gun;
		}
		return go;
	}

	/// <summary>
	/// The 60 by 1 by 42 ground centred at (0, -0.5, 9) has its top at y 0 and spans x -30 to 30
	/// and z -12 to 30. The 1.5 high rock centred at y 0.75 sits on that surface. Green units stand
	/// at negative z and red ones near z 12 to 16.
	/// </summary>
	static GameObject Battlefield(Transform parent, Kit kit) {
		GameObject field = Obj("Battlefield", parent);
		GameObject ground = Obj("Ground", field.transform, new Vector3(0, -0.5f, 9));
		ground.layer = GameEngine.GROUND_LAYER;
		Box(ground, new Vector3(60, 1, 42));
		ground.AddComponent<GroundColliderScript>();
		GameObject rock = Obj("Rock", field.transform, new Vector3(-7, 0.75f, 4));
		rock.layer = GameEngine.OBSTACLE_LAYER;
		Box(rock, new Vector3(2, 1.5f, 2));

		PlayerManager human = Add<PlayerManager>("GreenSide", field.transform);
		human.fraction = PlayerColor.GREEN;
		AIPlayerManager ai = Add<AIPlayerManager>("RedSide", field.transform);
		ai.fraction = PlayerColor.RED;

		MapUnitGroup humanBase = Unit("GreenBase", human.transform, kit, Kind.Base, new Vector3(0, 0, -4), false);
		Unit("GreenInfantry", human.transform, kit, Kind.Infantry, new Vector3(-3, 0, -1), false);
		Unit("GreenTank", human.transform, kit, Kind.Tank, new Vector3(3, 0, -1), false);
		Unit("GreenTank2", human.transform, kit, Kind.Tank, new Vector3(6, 0, -2), false);
		MapUnitGroup aiBase = Unit("RedBase", ai.transform, kit, Kind.Base, new Vector3(0, 0, 16), true);
		Unit("RedInfantry", ai.transform, kit, Kind.Infantry, new Vector3(-3, 0, 12), true);
		Unit("RedTank", ai.transform, kit, Kind.Tank, new Vector3(3, 0, 12), true);

		// Each side wins by destroying the other side's base. Both bases are plain MapUnitGroups,
		// because Unit gives bases no AI component.
		human.currentWonCondition = PlayerManager.WonCondition.OBJECTS_DESTROYED;
		human.targetToDestroy = new[] { aiBase };
		human.destinationProbabilities = new[] { 1f };
		ai.currentWonCondition = PlayerManager.WonCondition.OBJECTS_DESTROYED;
		ai.targetToDestroy = new[] { humanBase };
		ai.destinationProbabilities = new[] { 1f };

		ComplexSpawnArea spawn = Area<ComplexSpawnArea>("SpawnArea", field.transform, new Vector3(8, 0, 18));
		spawn.betweenAreas = new[] { Area<BetweenPointCube>("BetweenArea", field.transform, new Vector3(8, 0, 6)) };
		ai.spawnArea = spawn;
		// The cast holds because Unit adds an AIMapUnitGroup for any AI unit that is not a base.
		// The unit goes under the inactive kit holder rather than the red side, so it stays out of
		// play and out of LookUnits' unit list. Each Battlefield call adds another one there.
		AIMapUnitGroup reinforcement = (AIMapUnitGroup)Unit("RedTankReinforcement", kit.holder, kit, Kind.Tank, Vector3.zero, true);
		ai.unitsToShow = new[] { reinforcement };
		ai.spawnTimeouts = new[] { 20f };
		ai.spawnNextVarietyTime = 2f;
		return field;
	}

	/// <summary>
	/// The constraint makes T a BetweenPointCube, which is why a ComplexSpawnArea can be built
	/// here. Each area has a single 4 by 1 by 4 box at the given local position, chosen with
	/// probability 1.
	/// </summary>
	static T Area<T>(string name, Transform parent, Vector3 at) where T : BetweenPointCube {
		T area = Add<T>(name, parent);
		GameObject box = Obj(name + "Box", area.transform, at);
		box.transform.localScale = new Vector3(4, 1, 4);
		area.areas = new[] { box.transform };
		area.areasProbability = new[] { 1f };
		return area;
	}

	/// <summary>
	/// AI units other than bases get an AIMapUnitGroup, a Seeker and a 9 by 2 by 9 chase trigger.
	/// Green units and both bases get a plain MapUnitGroup.
	/// </summary>
	static MapUnitGroup Unit(string name, Transform parent, Kit kit, Kind kind, Vector3 at, bool ai) {
		GameObject go = Obj(name, parent, at);
		go.AddComponent<AudioSource>();
		MapUnitGroup unit;
		if (ai && kind != Kind.Base) {
			AIMapUnitGroup a = go.AddComponent<AIMapUnitGroup>();
			go.AddComponent<Pathfinding.Seeker>();
			a.betweenAreas = new BetweenPointCube[0];
			GameObject chase = Obj("Chase", go.transform);
			Box(chase, new Vector3(9, 2, 9), true);
			chase.AddComponent<ChaseColliderScript>();
			unit = a;
		} else {
			unit = go.AddComponent<MapUnitGroup>();
		}
		unit.unitData = kit.data[(int)kind];
		// Infantry manpower of 3 matches its 3 guns. Tanks and bases count 1.
		unit.manpower = kind == Kind.Infantry ? 3 : 1;
		unit.isLeftSideUnit = !ai;
		unit.playerColor = ai ? PlayerColor.RED : PlayerColor.GREEN;
		unit.pathPrefab = ai ? kit.hiddenPath : kit.shownPath;
		unit.iconModel = Obj("Icon", go.transform);
		GameObject select = Obj("Select", go.transform, new Vector3(0, 0.5f, 0));
		select.layer = GameEngine.UNIT_SELECTION_LAYER;
		unit.selectCollider = Box(select, new Vector3(1.2f, 1, 1.2f), true);
		if (kind != Kind.Base) {
			// Attack trigger width is 9 for tanks and 6 for infantry. Bases get none, so they
			// never pick targets on their own.
			float range = kind == Kind.Tank ? 9 : 6;
			Box(Obj("Attack", go.transform), new Vector3(range, 2, range), true).gameObject.AddComponent<AttackColliderScript>();
		}
		// Points toward the opposing side: green units at negative z face +z, and red units face
		// -z.
		Obj("WatchDirection", go.transform, new Vector3(0, 0, ai ? -1 : 1));
		return unit;
	}

	/// <summary>
	/// Built under game.prefabs, which is inactive and kept across scene loads, so these prefabs
	/// outlive every battle scene build. Each of Mine, AirRaid and HealthEffect goes onto a
	/// GameManager field.
	/// </summary>
	public static void SpecialPrefabs(Game game, GameManager gm) {
		Transform holder = game.prefabs.transform;
		GameObject explosion = Obj("SpecialExplosion", holder);
		explosion.AddComponent<ParticleEmitter>();

		UnitData mineData = Data("MineData", holder, UnitType.MINE, 0, 1, 1, new[] { 0f, 0f, 0f, 0f });
		gm.minePrefab = Projectile("Mine", holder, explosion, mineData, 3f);
		// The mine is built by the same Projectile helper as the shell but with maxLifetime 0, no
		// rigidbody and a wider blast of 3.
		gm.minePrefab.GetComponent<Projectile>().maxLifetime = 0;
		MineAnimator blink = gm.minePrefab.GetComponent<Projectile>().modelObject.AddComponent<MineAnimator>();
		// The LightOn and LightOff renderers are the two the mine animator switches between.
		blink.minesRenderers = new[] { Add<MeshRenderer>("LightOn", blink.transform), Add<MeshRenderer>("LightOff", blink.transform) };
		Box(Obj("Trigger", gm.minePrefab.transform), new Vector3(0.8f, 1, 0.8f), true).gameObject.AddComponent<MineExplodeCollider>();

		gm.fogPrefab = Obj("Fog", holder);
		Fog fog = gm.fogPrefab.AddComponent<Fog>();
		fog.fogEmitter = gm.fogPrefab.AddComponent<ParticleEmitter>();
		Box(Obj("FogArea", gm.fogPrefab.transform), new Vector3(5, 3, 5), true).gameObject.AddComponent<FogColliderScript>();

		UnitData raidData = Data("AirRaidData", holder, UnitType.AIR_RAID, 0, 1, 1, new[] { 0f, 0f, 0f, 0f });
		// Unlike the mine, the bomb gets the projectile layer, a solid collider and a gravity-free
		// rigidbody, the same as the tank shell.
		GameObject bomb = Projectile("Bomb", holder, explosion, raidData, 2f);
		bomb.layer = GameEngine.PROJECTILE_LAYER;
		Box(bomb, new Vector3(0.3f, 0.3f, 0.3f));
		bomb.AddComponent<Rigidbody>().useGravity = false;
		gm.airRaidPrefab = Obj("AirRaid", holder);
		gm.airRaidPrefab.AddComponent<AirRaidHandler>().bombPrefab = bomb;

		gm.healthParticle = Obj("HealthEffect", holder);
		gm.healthParticle.AddComponent<ParticleEmitter>();
	}

	static GUIController Gui(Game game, int campaign, Camera sceneCamera, GameEngine engine) {
		GameObject root = Obj("GUI", null);
		root.SetActive(false);
		GUIController g = root.AddComponent<GUIController>();
		Transform t = root.transform;
		GameObject guiCam = Obj("GUICamera", t, new Vector3(0, 100, -20));
		g.guiCamera = guiCam.AddComponent<Camera>();
		g.guiCamera.orthographic = true;
		g.guiCamera.orthographicSize = 10;
		g.sceneCamera = sceneCamera;

		// GUI prefabs go under this inactive child, so copies kept here stay out of play and out
		// of Game.Look's listing, which only counts active objects.
		GameObject prefabs = Obj("GUIPrefabs", t);
		prefabs.SetActive(false);
		g.energyObjectPrefab = Panel("HealthBar", prefabs.transform).gameObject;
		g.energyObjectPrefab.AddComponent<EnergyObject>().energyStripe = Button("Stripe", g.energyObjectPrefab.transform);
		g.energyObjectPrefab.GetComponent<EnergyObject>().energyStripe.width = 2;
		g.moneyLabelPanelPrefab = Panel("MoneyLabel", prefabs.transform).gameObject;
		g.moneyLabelPanelPrefab.AddComponent<MoneyLabel>().labelTxt = Text("Amount", g.moneyLabelPanelPrefab.transform);
		g.unitInfoPanelPrefab = UnitInfo(prefabs.transform);
		g.infoUnitLocation = Obj("InfoLocation", t, new Vector3(-8, 108, 0)).transform;

		g.backgroundPanel = Panel("Background", t);
		g.goButtonPanel = Panel("GoPanel", t);
		// Each button stores the target script and a method name as a string. The name must match
		// a method on that target for the tap to do anything.
		Button("GO", g.goButtonPanel.transform, engine, "startBattle");
		g.restartButtonPanel = Panel("RestartPanel", t);
		Button("Restart", g.restartButtonPanel.transform, engine, "restartBattle");
		g.shopButtonPanel = Panel("ShopButtonPanel", t);
		Button("ShopButton", g.shopButtonPanel.transform, engine, "showShop");
		// Panel leaves every panel hidden unless its shown flag is set. Money, in-game buttons and
		// specials start shown, and the intro white background starts shown only in intros.
		g.moneyPanel = Panel("MoneyPanel", t, true);
		g.moneySprite = Text("Money", g.moneyPanel.transform);
		g.inGameButtonsPanel = Panel("InGameButtons", t, true);
		Button("OptionsButton", g.inGameButtonsPanel.transform, engine, "showOptions");
		g.specialsPanel = Panel("Specials", t, true);
		g.draggedTechnologyButtons = new DraggedGUIItem[4];
		// The first four TechnologyType values act as the draggable specials. They sit at x -6,
		// -4, -2 and 0, and Shop treats the same four as equipment.
		for (int i = 0; i < 4; i++) g.draggedTechnologyButtons[i] = Special((TechnologyType)i, g.specialsPanel.transform, prefabs.transform, i);

		g.shopPanel = Panel("Shop", t);
		g.panelScript = Shop(g, engine, prefabs.transform);

		g.optionsPanel = Panel("Options", t);
		Transform o = g.optionsPanel.transform;
		g.musicBtns = OnOff("Music", o, engine);
		g.soundBtns = OnOff("Sound", o, engine);
		Button("Resume", o, engine, "hideOptions");
		Button("LevelSelection", o, engine, "backToLevelSelection");
		Button("Tutorial", o, engine, "showTutorialFromOptions");
		g.achievementsGUIObjects = new[] { Button("ViewAchievements", o, engine, "viewAchievements").gameObject };

		GameObject tutorial = Obj("Tutorial", t);
		g.tutorialManager = tutorial.AddComponent<TutorialPanelScript>();
		tutorial.AddComponent<UIPanelManager>();
		string[] pages = { "DRAW A PATH FROM A UNIT OF YOURS TO GIVE IT AN ORDER, THEN PRESS GO.", "UNITS ATTACK ENEMIES IN RANGE. DESTROY THE ENEMY BASE TO WIN.", "DROP MINES, FOG, AIR RAIDS AND HEALTH FROM THE BUTTONS ON THE MAP." };
		g.tutorialManager.slideAnimations = new Animation[pages.Length];
		// Every page gets a Back button. Next appears on all but the last page and Previous on all
		// but the first, so with three pages page 1 has Next and Back, page 2 all three, and page
		// 3 Previous and Back.
		for (int i = 0; i < pages.Length; i++) {
			UIPanel page = Panel("TutorialPage" + (i + 1), tutorial.transform);
			Text("Text", page.transform, pages[i]);
			if (i + 1 < pages.Length) Button("Next", page.transform, g.tutorialManager, "showNext");
			if (i > 0) Button("Previous", page.transform, g.tutorialManager, "showPrev");
			Button("TutorialBack", page.transform, g.tutorialManager, "backFromTutorial");
			g.tutorialManager.slideAnimations[i] = page.gameObject.AddComponent<Animation>();
		}

		g.wonPanel = Panel("LevelWon", t).gameObject.AddComponent<LevelWonPanel>();
		// EndPanel fills the won panel's name object, name prefabs and level number through out
		// parameters. The lost panel below is set up the same way.
		EndPanel(g.wonPanel.transform, campaign, prefabs.transform, out g.wonPanel.levelName, out g.wonPanel.levelNameUIElementPrefab, out g.wonPanel.levelNumberText);
		g.wonPanel.starsPanels = new UIPanel[3];
		for (int i = 0; i < 3; i++) g.wonPanel.starsPanels[i] = Panel("Star" + (i + 1), g.wonPanel.transform);
		Button("NextLevel", g.wonPanel.transform, engine, "hideEndAndLoadNextLevel");
		Button("WonShop", g.wonPanel.transform, engine, "hideEndAndShowShopAfterWin");
		Button("WonMenu", g.wonPanel.transform, engine, "backToLevelSelection");
		g.lostPanel = Panel("LevelLost", t).gameObject.AddComponent<LevelLostPanel>();
		EndPanel(g.lostPanel.transform, campaign, prefabs.transform, out g.lostPanel.levelName, out g.lostPanel.levelNameUIElementPrefab, out g.lostPanel.levelNumberText);
		Button("TryAgain", g.lostPanel.transform, engine, "hideEndAndRestart");
		Button("LostShop", g.lostPanel.transform, engine, "hideEndAndShowShopAfterLost");
		Button("LostMenu", g.lostPanel.transform, engine, "backToLevelSelection");

		g.loadingPanel = Panel("Loading", t);
		Text("Text", g.loadingPanel.transform, "LOADING...");
		g.achievementPanel = Panel("Achievement", t);
		g.achievementText = Text("Text", g.achievementPanel.transform);
		g.campaignTitle = Panel("CampaignTitle", t);
		Text("Text", g.campaignTitle.transform, "CAMPAIGN " + (campaign + 1));
		g.introWhiteBackground = Panel("IntroWhite", t, engine.isIntro);
		g.tapToContinue = Panel("TapToContinue", t);
		Text("Text", g.tapToContinue.transform, "TAP TO CONTINUE");
		g.tapToContinue.gameObject.AddComponent<MeshRenderer>();
		g.tapToContinue.gameObject.AddComponent<RendererSwitcher>();
		g.endBackground = Panel("EndBackground", t);
		g.questionDialog = Dialog("Question", t, true);
		g.messageDialog = Dialog("Message", t, false);
		root.SetActive(true);
		return g;
	}

	/// <summary>
	/// Creates one name prefab per campaign under the GUI prefabs, labelled CAMPAIGN 1 to CAMPAIGN
	/// 3 for Game.Campaigns = 3.
	/// </summary>
	static void EndPanel(Transform panel, int campaign, Transform prefabs, out GameObject levelName, out GameObject[] namePrefabs, out SpriteText number) {
		levelName = Obj("LevelName", panel);
		namePrefabs = new GameObject[Game.Campaigns];
		for (int i = 0; i < Game.Campaigns; i++) namePrefabs[i] = Text("CampaignName", prefabs, "CAMPAIGN " + (i + 1)).gameObject;
		number = Text("LevelNumber", panel);
	}

	/// <summary>
	/// Makes two identically named draggable buttons: one parked in the inactive GUI prefabs, and
	/// one live under the item, which Drop uses.
	/// </summary>
	static DraggedGUIItem Special(TechnologyType type, Transform panel, Transform prefabs, int index) {
		GameObject go = Obj(type.ToString(), panel, new Vector3(-6 + index * 2, 92, 0));
		DraggedGUIItem item = go.AddComponent<DraggedGUIItem>();
		item.itemType = type;
		item.iconButton = Button(type + "Icon", go.transform);
		item.labelText = Text(type + "Count", go.transform);
		item.buttonPrefab = Panel(type + "Button", prefabs, true).gameObject;
		item.buttonPrefab.AddComponent<UIButton>().isDraggable = true;
		item.draggedButton = Panel(type + "Button", go.transform, true).gameObject.AddComponent<UIButton>();
		item.draggedButton.isDraggable = true;
		return item;
	}

	/// <summary>
	/// The four indicator slots follow the same order as the hit strengths in Data: infantry,
	/// vehicles, planes, buildings.
	/// </summary>
	static GameObject UnitInfo(Transform prefabs) {
		UIPanel p = Panel("UnitInfo", prefabs);
		UnitInfoPanel info = p.gameObject.AddComponent<UnitInfoPanel>();
		string[] names = { "Infantry", "Vehicles", "Planes", "Buildings" };
		info.greenIndicatorsPrefabs = new GameObject[4];
		info.redIndicatorsPrefabs = new GameObject[4];
		info.indicators = new GameObject[4];
		info.indicatorsLabels = new SpriteText[4];
		for (int i = 0; i < 4; i++) {
			info.greenIndicatorsPrefabs[i] = Obj("GreenIndicator", prefabs);
			info.redIndicatorsPrefabs[i] = Obj("RedIndicator", prefabs);
			info.indicators[i] = Obj("Indicator", p.transform);
			info.indicatorsLabels[i] = Text(names[i], p.transform);
		}
		info.iconObject = Obj("UnitIcon", p.transform);
		GameObject energy = Obj("Energy", p.transform);
		info.energy = energy.AddComponent<EnergyObject>();
		info.energy.energyStripe = Button("EnergyStripe", energy.transform);
		info.energy.energyStripe.width = 2;
		return p.gameObject;
	}

	/// <summary>
	/// The technology page sits at the origin, while equipment, spy and in-app pages are parked at
	/// Hidden, which Game.Shown treats as off-screen.
	/// </summary>
	static ShopPanelScript Shop(GUIController g, GameEngine engine, Transform prefabs) {
		Transform t = g.shopPanel.transform;
		ShopPanelScript s = g.shopPanel.gameObject.AddComponent<ShopPanelScript>();
		g.shopPanel.gameObject.AddComponent<InitForShowingPanel>();
		s.moneyLabel = Text("ShopMoney", t);
		Button("CloseShop", t, engine, "hideShop");
		s.tabsButtons = new[] { Button("TechnologiesTab", t, s, "showTechnologies"), Button("EquipmentTab", t, s, "showEquipments"), Button("SpyTab", t, s, "showSpy") };
		s.tabsButtons[0].transform.position = new Vector3(-4, 105, 0);
		s.tabsButtons[1].transform.position = new Vector3(-4.5f, 105, 0);
		s.tabsButtons[2].transform.position = new Vector3(-4.5f, 105, 0);
		Button("InAppsTab", t, s, "showGetMoreMoney");
		g.rateToEarnButton = Button("RateToEarn", t, engine, "rateToEarn");
		g.getForFreeButton = Button("GetForFree", t, engine, "showGetMoreMoney");
		g.getMoreMoneyButton = Button("GetMoreMoney", t, engine, "showGetMoreMoney");
		s.technologyContainer = Obj("TechnologyPage", t, Vector3.zero).transform;
		s.equipmentContainer = Obj("EquipmentPage", t, Hidden).transform;
		s.spyContainer = Obj("SpyPage", t, Hidden).transform;
		s.inAppsContainer = Obj("InAppsPage", t, Hidden).transform;
		s.shopPlayerElements = new ShopElement[8];
		s.spyElements = new SpyGUIElement[4];
		int[] prices = { 20, 30, 50, 25 };
		// Indices below 4 are specials: they go to the equipment page with a price from prices and
		// get a Buy button. Indices 4 to 7 go to the technology page at price 0 with a spy entry
		// at i - 4. For example, i = 2 costs 50, and i = 5 fills spy slot 1.
		for (int i = 0; i < 8; i++) {
			TechnologyType type = (TechnologyType)i;
			bool special = i < 4;
			ShopElement e = Add<ShopElement>(type.ToString(), special ? s.equipmentContainer : s.technologyContainer);
			e.technologyType = type;
			e.isSpecialTechnology = special;
			e.firstPrice = special ? prices[i] : 0;
			e.levelItem = Text(Name(type) + "Level", e.transform);
			e.levelPrice = Text(Name(type) + "Price", e.transform);
			e.numberItems = Text(Name(type) + "Count", e.transform);
			e.infoText = Text(Name(type) + "Info", e.transform);
			Button("Upgrade" + Name(type), e.transform, e, "tryUpgradingItem");
			if (special) Button("Buy" + Name(type), e.transform, e, "tryBuyingItem");
			s.shopPlayerElements[i] = e;
			if (!special) {
				SpyGUIElement spy = Add<SpyGUIElement>("Spy" + type, s.spyContainer);
				spy.technologyType = type;
				spy.playerLevelText = Text("Your" + Name(type), spy.transform);
				spy.enemyLevelText = Text("Enemy" + Name(type), spy.transform);
				s.spyElements[i - 4] = spy;
			}
		}
		s.inAppPurchases = new InAppPurchaseOption[4];
		for (int i = 0; i < 4; i++) {
			InAppPurchaseOption option = Add<InAppPurchaseOption>("Product" + (i + 1), s.inAppsContainer);
			option.productIndex = i;
			option.inGameDolarsLabel = Text("Dollars", option.transform, "NOT AVAILABLE");
			option.realMoneyText = Text("Price", option.transform);
			Button("Purchase" + (i + 1), option.transform, option, "performBuy");
			s.inAppPurchases[i] = option;
		}
		return s;
	}

	/// <summary>
	/// A marker position. Game.Shown and Game.Describe compare local positions to it exactly, so
	/// anything moved to exactly this local position counts as hidden.
	/// </summary>
	public static readonly Vector3 Hidden = new Vector3(1000, 0, 0);

	/// <summary>
	/// Keeps the first character and lowercases the rest, so "ABC" becomes "Abc".
	/// </summary>
	static string Name(TechnologyType t) {
		string n = t.ToString();
		return n.Substring(0, 1) + n.Substring(1).ToLowerInvariant();
	}

	/// <summary>
	/// Looks the engine up by object name. Outside a battle scene, such as the menu, it yields
	/// null, which Drop and LookUnits both handle.
	/// </summary>
	static GameEngine Engine() {
		GameObject go = GameObject.Find("GameEngine");
		return go == null ? null : go.GetComponent<GameEngine>();
	}

	/// <summary>EZ GUI's drag and drop: the item leaves its button, the drop at the screen point
	/// goes to what lies under it on the map (and its parents); an unhandled drop is cancelled.</summary>
	public static void Drop(Game game, TextWriter output, string itemName, Vector2 at) {
		// The uppercased name must begin with a whole type name, so extra letters after it match
		// but a shortened name does not. If several types match, the last one in the array wins.
		GameEngine engine = Engine();
		DraggedGUIItem item = null;
		if (engine != null) {
			foreach (DraggedGUIItem d in engine.guiController.draggedTechnologyButtons) {
				if (itemName.ToUpperInvariant().StartsWith(d.itemType.ToString())) item = d;
			}
		}
		if (item == null) {
			output.WriteLine("There is no special item " + itemName + " on screen (mine, fog, bombs, health).");
			return;
		}
		UIButton button = item.draggedButton;
		if (!button.controlIsEnabled || !button.isDraggable) {
			output.WriteLine(itemName + " is disabled and takes no drag.");
			return;
		}
		button.DragDrop(EZDragDropEvent.Begin);
		// With the GUI camera at z -20 and no rotation, a depth of 20 puts the button on the z = 0
		// plane the GUI sits in.
		button.transform.position = engine.guiController.guiCamera.ScreenToWorldPoint(new Vector3(at.x, at.y, 20));
		// One frame passes so the begun drag is processed before the drop target is chosen.
		game.Frames(1);
		RaycastHit hit;
		int mask = InputHandler.groundColliderMask | InputHandler.unitSelectionColliderMask | InputHandler.obstacleColliderMask;
		// The drop target is whatever ground, selectable unit or obstacle the main camera's ray
		// hits within 100 units of the same screen point, or nothing.
		button.DropTarget = Physics.Raycast(Camera.mainCamera.ScreenPointToRay(at), out hit, 100f, mask) ? hit.collider.gameObject : null;
		button.DragDrop(EZDragDropEvent.Dropped);
		// Sends the drop to the hit object and then to each parent in turn, stopping as soon as
		// one of them marks it handled.
		for (Transform target = button.DropTarget == null ? null : button.DropTarget.transform; target != null && !button.DropHandled; target = target.parent) {
			EngineHost.Send(target.gameObject, "OnEZDragDrop", new EZDragDropParams(EZDragDropEvent.Dropped, button));
		}
		// An unhandled drop gets both cancel events, so the button returns to where it started.
		if (!button.DropHandled) {
			output.WriteLine("The " + itemName + " was not taken there and goes back.");
			button.DragDrop(EZDragDropEvent.Cancelled);
			button.DragDrop(EZDragDropEvent.CancelDone);
		}
		game.Frames(1);
	}

	public static void LookUnits(StringBuilder sb) {
		GameEngine engine = Engine();
		if (engine == null || engine.sceneObject == null) return;
		Camera cam = Camera.mainCamera;
		// Reads the private currentState field by reflection so each unit's state can be printed.
		FieldInfo state = typeof(MapUnitGroup).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic);
		foreach (PlayerManager side in engine.sceneObject.GetComponentsInChildren<PlayerManager>()) {
			// Money is shown only for sides that have player manager data.
			sb.Append("[" + side.fraction + " side" + (side.getPlayerManagerData() != null ? ", $" + side.getMoney() : "") + "]\n");
			// Only direct children of a side are listed, so objects placed elsewhere, such as the
			// reinforcement under the prefab holder, are left out.
			foreach (Transform t in side.transform) {
				MapUnitGroup u = t.GetComponent<MapUnitGroup>();
				if (u == null) continue;
				Vector3 p = u.transform.position;
				Vector3 s = cam.WorldToScreenPoint(p);
				sb.Append(string.Format("  {0} {1} at ({2:F1}, {3:F1}) screen ({4:F0}, {5:F0}) energy {6:F1}/{7:F1} {8}{9}{10}\n",
					u.getUnitType(), u.name, p.x, p.z, s.x, s.y, u.getCurrentEnergy(), u.getMaxEnergy(), state.GetValue(u),
					u.isAttacking() ? " attacking" : "", u.isEnergyShown() ? " health-bar" : ""));
			}
			foreach (UnitBezierPath path in side.GetComponentsInChildren<UnitBezierPath>()) {
				if (!path.visible || path.lineRenderer.points.Count == 0) continue;
				Vector3 a = path.lineRenderer.points[0], b = path.lineRenderer.points[path.lineRenderer.points.Count - 1];
				// A path whose parent is the side itself is labelled "a moving unit". Otherwise it
				// is labelled with its parent's name.
				sb.Append(string.Format("  path of {0}: {1} points from ({2:F1}, {3:F1}) to ({4:F1}, {5:F1})\n", path.transform.parent == side.transform ? "a moving unit" : path.transform.parent.name,
					path.lineRenderer.points.Count, a.x, a.z, b.x, b.z));
			}
		}
	}
}
