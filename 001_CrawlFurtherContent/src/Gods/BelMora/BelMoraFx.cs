/*
 * Builds the Bel'Mora effect templates and stores each one in a public static field for other code
 * to spawn. Build looks up five existing statuses by name and passes them to four builder groups
 * in a fixed order: shared, starters, seconds, finals. It then registers two status overlays and
 * logs. Most templates are clones of existing effects, reskinned with this content's sprite sheets
 * through FxFactory and FxKit and placed by Strike. Some templates refer to others: BrineGlob and
 * Wave use Brine, WaterBolt and CoralShard use Splash, and ThornShot uses ThornPatch. Each
 * referenced template must therefore be built before the one that uses it.
 */
using System;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
	public static class BelMoraFx
	{
		/// <summary>
		/// Template fields stay null until Build assigns them. Any of them can still be null
		/// afterwards if the clone or sprite sheet it depends on was not found, because the null
		/// guards skip the setup.
		/// </summary>
		public static GameObject Brine;
		public static GameObject Splash;
		public static GameObject BrineGlob;
		public static GameObject HitSplat;
		public static GameObject TidePool;
		public static GameObject TideCrest;
		public static GameObject Hook;
		public static GameObject Wave;
		public static GameObject BellToll;
		public static GameObject Peal;
		public static GameObject Lane;
		public static GameObject UrchinRoll;
		public static GameObject Spine;
		public static GameObject LureBite;
		public static GameObject CrabPinch;
		public static GameObject BarnaclePlate;
		public static GameObject BarnacleBreak;
		public static GameObject AnchorSlam;
		public static GameObject AnchorQuake;
		public static GameObject AnchorShoulder;
		public static GameObject AnchorBite;
		public static GameObject ChainLink;
		public static GameObject StiltStab;
		public static GameObject SpineEgg;
		public static GameObject EggBurst;
		public static GameObject WaterBolt;
		public static GameObject SongNote;
		public static GameObject LampreyBite;
		public static GameObject LampreyLunge;
		public static GameObject LampreyRasp;
		public static GameObject HermitCrush;
		public static GameObject BoxerJab;
		public static GameObject BoxerSting;
		public static GameObject BoxerStingFx;
		public static GameObject CastBellFly;
		public static GameObject BellShadow;
		public static GameObject CastBellLand;
		public static GameObject BellStand;
		public static GameObject BellPunch;
		public static GameObject LiftToll;
		public static GameObject CaptainGaff;
		public static GameObject GrappleKick;
		public static GameObject GrappleHook;
		public static GameObject RopeLink;
		public static GameObject KelpHand;
		public static GameObject CrownLash;
		public static GameObject ThornShot;
		public static GameObject ThornPatch;
		public static GameObject CrownArm;
		public static GameObject ArmDie;
		public static GameObject ArmGrow;
		public static GameObject BroodSpine;
		public static GameObject EggSpine;
		public static GameObject BroodEgg;
		public static GameObject EggMark;
		public static GameObject EggPop;
		public static GameObject TridentThrust;
		public static GameObject CoralShard;
		public static GameObject JellyLash;
		public static GameObject TrailSeg;
		public static GameObject TrailSting;
		public static GameObject JetRing;
		public static GameObject GulperScoop;
		public static GameObject GulperChew;
		public static GameObject HagRasp;
		public static GameObject HagTear;
		public static GameObject HagGlob;
		public static GameObject HagWrap;
		public static GameObject HagHold;
		public static GameObject HagSnap;
		public static GameObject SlimeSplash;
		public static GameObject KrakenSlam;
		public static GameObject Tentacle;
		public static GameObject KrakenSwat;
		public static GameObject BelltowerCrush;
		public static GameObject BelltowerRing;
		public static GameObject PoolRing;
		public static GameObject ColossusSlam;
		public static GameObject GardenPulse;
		public static GameObject Bud;
		public static GameObject ChampionUpper;
		public static GameObject Haymaker;

		/// <summary>
		/// Overlay definitions, assigned only at the end of Build, after every effect template
		/// exists.
		/// </summary>
		public static StatusOverlayDef SlimeCoat;
		public static StatusOverlayDef RoundBell;

		/// <summary>
		/// Call this once before spawning any of these fields. The order matters because
		/// BuildSeconds and BuildFinals read Splash, which BuildShared assigns; running them first
		/// would wire a null template into WaterBolt and CoralShard contacts.
		/// </summary>
		public static void Build()
		{
			// These statuses are looked up once here and handed down to the builders, so every
			// template that applies, say, bleed shares the same Status instance.
			var goo = FxFactory.GetStatus("StatusLavaSteveGoo");
			var stun = FxFactory.GetStatus("StatusDizzy");
			var root = FxFactory.GetStatus("StatusStuckToFloor");
			var bleed = FxFactory.GetStatus("StatusBleeding");
			var poison = FxFactory.GetStatus("StatusPoisoned");

			BuildShared(goo, stun);
			BuildStarters(bleed);
			BuildSeconds(goo, bleed, poison);
			BuildFinals(goo, stun, root, bleed, poison);

			// The two indicators take different numeric arguments and anchor points (feet against
			// chest); both pass false as the last flag.
			SlimeCoat = ModStatus.Indicator("ModBelSlimeCoat", "FxBelSlimeCoat", "Loop", -2f, OverlayAt.Feet, false);
			RoundBell = ModStatus.Indicator("ModBelRoundBell", "FxBelRoundBell", "Ring", 1, OverlayAt.Chest, false);

			Plugin.Log.LogInfo("Bel'Mora FX templates built");
		}

		/// <summary>
		/// Parameter order differs from FxKit.BodyHit, which takes (damage, rate, knock, life,
		/// status, chance). This wrapper reorders them and adds a w by h hitbox. For example,
		/// BoxerJab passes damage 0.8, knock 0.5, a 12 by 12 box, poison at 25 percent and life
		/// 0.1; rate falls back to 0. The hit is then wrapped by AimedMelee.Rotating.
		/// </summary>
		static GameObject Melee(string name, float damage, float knock, float w, float h, Status status = null, float chance = 1f, float life = 0.12f, float rate = 0f)
		{
			var go = AimedMelee.Rotating(FxKit.BodyHit(name, damage, rate, knock, life, status, chance));
			Strike.HitBox(go, w, h);
			return go;
		}

		/// <summary>
		/// Makes a visual with a repeating animation. Life defaults to 0 unless the caller passes
		/// one, and flipping and free rotation are off. A null visual passes through without setup.
		/// </summary>
		static GameObject Loop(string name, string art, string anim, float life = 0f)
		{
			var go = FxKit.Visual(name, art, anim);
			if (go != null) FxFactory.SetEffect(go, false, life, canFlip: false, freeRotate: false);
			return go;
		}

		/// <summary>
		/// Returns the same object, so a builder call can be wrapped inline while its art placement
		/// is set.
		/// </summary>
		static GameObject At(GameObject go, string art, int gx, int gy)
		{
			Strike.ArtAt(go, art, gx, gy);
			return go;
		}

		/// A hit that holds damage over a clip rather than landing once.
		static GameObject LongHit(string name, string art, string first, string loop,
		                          int reps, string last, float damage, float knock,
		                          Status status, float chance, float rate,
		                          int on, int offFromEnd, int gx, int gy,
		                          float w, float h)
		{
			var sheet = SpriteSheets.Get(art);
			var go = FxFactory.Clone("TrollGroundPoundBigShockwave", name);
			// If the base clone or the sheet is missing, the method returns at this point. The
			// returned object then lacks the reskin, damage and ground placement below.
			if (go == null || sheet == null) return go;

			// The cloned shockwave's child objects are removed before the reskin, so only the new
			// sprite remains.
			FxFactory.StripChildren(go);
			var clip = new ClipBuilder(sheet, first, name + "Clip").Once().Then(loop, reps);
			if (last != null) clip.Then(last, 1);
			FxFactory.Reskin(go, clip.Ev(on, "AnimDamageOn").Ev(-offFromEnd, "AnimDamageOff").Build(), sheet);

			var sprite = go.GetComponent<exSprite>();
			if (sprite != null)
			{
				// A bottom-center anchor with zero offset puts the sprite's base on the spawn
				// point. Strike.Ground then uses gx/gy and w/h for the art and ground hit area.
				sprite.anchor = exPlane.Anchor.BotCenter;
				sprite.offset = Vector2.zero;
			}

			FxFactory.SetEffect(go, true, 0f, 0f, 0f, canFlip: false, freeRotate: false);
			// Each ParticleMotion on the clone has its trail object cleared through R.Set and is
			// then disabled.
			foreach (var pm in go.GetComponents<ParticleMotion>())
			{
				R.Set(pm, "m_trailObject", (GameObject)null);
				pm.enabled = false;
			}

			// Damage is set after SetEffect, with collisionAtStart false.
			FxFactory.SetDamage(go, damage, rate, knock, status, chance, collisionAtStart: false);
			ImpactFx.Theme(go, art);
			FxKit.NoTint(go);
			Strike.Ground(go, art, gx, gy, w, h);
			return go;
		}

		/// <summary>
		/// Registers a per-spawn hook keyed by template. Assigning through the indexer replaces any
		/// hook already stored for the same template. Each spawned instance reuses its existing T
		/// component or gets a new one, and `arm` then runs on it. A null template is ignored.
		/// </summary>
		static void OnSpawn<T>(GameObject t, Action<T> arm) where T : Component
		{
			if (t == null) return;
			FxFactory.OnSpawn[t] = i =>
			{
				var c = i.GetComponent<T>() ?? i.AddComponent<T>();
				arm(c);
			};
		}

		/// <summary>
		/// Reskins an existing swipe with a single play-once clip. Damage is on from frame 0 to
		/// frame 1. Scale is reset to one, every sprite (including inactive ones) is set to white,
		/// and tint is disabled so the new art shows its own colours. If the object, the sheet or
		/// the named animation is missing, the swipe is left unchanged.
		/// </summary>
		static void Swipe(GameObject go, string sheet, string anim, int gx, int gy)
		{
			var f = SpriteSheets.Get(sheet);
			if (go == null || f == null || !f.Has(anim)) return;
			FxFactory.StripChildren(go);
			FxFactory.Reskin(go,
				new ClipBuilder(f, anim, go.name + "Clip").Once().Ev(0, "AnimDamageOn").Ev(1, "AnimDamageOff").Build(), f);
			go.transform.localScale = Vector3.one;
			foreach (var s in go.GetComponentsInChildren<exSprite>(true)) s.color = Color.white;
			FxKit.NoTint(go);
			Strike.ArtAt(go, sheet, gx, gy);
		}

		static void BuildShared(Status goo, Status stun)
		{
			// Brine is the zone the later glob, wave and trail templates reference, so it is built
			// first.
			Brine = FxFactory.Clone("LavaEffectLongerReworkZone", "ModBrine");
			var f = SpriteSheets.Get("FxBrine");
			if (Brine != null && f != null)
			{
				// Damage turns on at frame 1 and off three frames before the end, so the zone is
				// harmless while appearing and fading.
				FxFactory.Reskin(Brine, new ClipBuilder(f, "Life", "ModBrineLife").Once().Ev(1, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build(), f);
				FxFactory.SetEffect(Brine, true, snap: 1f);
				FxFactory.SetStatusZone(Brine, goo, hitsHero: true);
				FxKit.NoTint(Brine);
				// The empty arm action still makes sure every spawned Brine instance carries a
				// BrineFx component.
				OnSpawn<BrineFx>(Brine, b => { });
				Strike.Ground(Brine, "FxBrine", 13, 4, 23, 8);
			}

			Splash = At(FxKit.Visual("ModSplash", "FxSplash", "Play", false), "FxSplash", 20, 16);
			HitSplat = BelArt.HitSplat("ModBelHitSplat", "FxBelBrineSplat", 17, 7);
			// The glob's destroy and contact settings both point at Brine; both setups are skipped
			// if the projectile was not created.
			BrineGlob = FxKit.Projectile("ModBrineGlob", "webBall", "FxBelBrineGlob", "Fly", 150f, 0.8f, 0.5f, 0.3f, null, 1f, 20f, 8f, true, true);
			if (BrineGlob != null)
			{
				FxFactory.SetEffect(BrineGlob, false, 0.8f, spawnOnDestroy: Brine, freeRotate: true);
				FxFactory.SetContacts(BrineGlob, true, Brine);
			}
			TidePool = FxFactory.Clone("LavaEffectLongerReworkZone", "ModBelTidePool");
			var tide = SpriteSheets.Get("FxBelTide");
			if (TidePool != null && tide != null)
			{
				// The pool clip is Spread once, Idle nine times, then Fade once. Damage runs from
				// frame 2 until four frames before the end.
				FxFactory.Reskin(TidePool, new ClipBuilder(tide, "Spread", "ModBelTidePoolClip").Once()
					.Then("Idle", 9).Then("Fade", 1).Ev(2, "AnimDamageOn").Ev(-4, "AnimDamageOff").Build(), tide);
				FxFactory.SetEffect(TidePool, true, snap: 1f, canFlip: false, freeRotate: false);
				FxFactory.SetStatusZone(TidePool, goo, hitsHero: true);
				FxKit.NoTint(TidePool);
				Strike.Ground(TidePool, "FxBelTide", 33, 12, 52, 14);
				// Each spawned pool gets a BelTidePool component and has Arm called on it.
				OnSpawn<BelTidePool>(TidePool, t => t.Arm());
			}
			TideCrest = At(FxKit.Visual("ModBelTideCrest", "FxBelTideCrest", "Play", false), "FxBelTideCrest", 20, 10);
			Hook = FxKit.Projectile("ModAnchorHook", "DFX_skelMageNewProjectile", "FxHook", "Fly", 230f, 0.42f, 0.5f);
			// Every spawned hook gets a HookFx whose strength is set to 240.
			OnSpawn<HookFx>(Hook, h => h.strength = 240f);
			Wave = FxKit.Projectile("ModRiptideWave", "DFX_skelMageNewProjectile", "FxWave", "Fly", 120f, 1.6f, 1f, 2f, goo, 0.5f);
			if (Wave != null)
			{
				// This SetDamage call replaces the damage set up by FxKit.Projectile, with
				// collisionAtStart true.
				FxFactory.SetDamage(Wave, 1f, 0.5f, 2f, goo, 0.5f, collisionAtStart: true);
				// The wave leaves Brine behind as it moves, with 26 as the trail distance.
				FxFactory.SetMotion(Wave, 120, 0, 0, trail: Brine, trailDist: 26);
				// Each box collider is widened 1.6 times and made 2.2 times taller, with depth
				// kept. For example, a 10 by 10 box becomes 16 by 22.
				foreach (var col in Wave.GetComponents<BoxCollider>())
					col.size = new Vector3(col.size.x * 1.6f, col.size.y * 2.2f, col.size.z);
			}
			// BellToll and LiftToll share the same bell art and stun settings. BellToll deals 1.4
			// damage over a 50 wide ground area; LiftToll deals 1.2 over 48.
			BellToll = FxKit.TimedHit("ModBellToll", "TrollGroundPoundBigShockwave", "FxBellRing", "Play",
				0, 3, 1.4f, 1.5f, stun, 0.6f, 0f, 0.7f);
			Strike.Ground(BellToll, "FxBellRing", 29, 19, 50, 20);
			Peal = FxKit.TimedHit("ModHermitPeal", "TrollGroundPoundBigShockwave", "FxPeal", "Play",
				onFrame: 0, offFrame: 3, damage: 0.4f, rate: 1.6f);
			Strike.Ground(Peal, "FxPeal", 17, 14, 30, 12);
			Lane = Loop("ModBelLane", "FxBelLane", "Flow");
			if (Lane != null)
			{
				// This call overrides Loop's fixed rotation, so the lane can be turned to any
				// direction.
				FxFactory.SetEffect(Lane, false, canFlip: false, freeRotate: true);
				Strike.ArtAt(Lane, "FxBelLane", 10, 5);
			}
		}

		static void BuildStarters(Status bleed)
		{
			// The roll is a body hit with a 25 percent bleed chance and a 16 by 14 hitbox.
			UrchinRoll = FxKit.BodyHit("ModUrchinRoll", 0.7f, 0.4f, 0.8f, 0.6f, bleed, 0.25f);
			Strike.HitBox(UrchinRoll, 16, 14);
			Spine = FxKit.Projectile("ModUrchinSpine", "DFX_skelMageNewProjectile", "FxSpine", "Fly", 190f, 0.55f, 0.6f, 0.3f, rotate: true);
			LureBite = Melee("ModLureBite", 0.8f, 0.6f, 12, 10);
			// The pinch starts from the base orc swipe and is then reskinned and given a 12 by 10
			// collider.
			CrabPinch = FxKit.Swipe("ModCrabPinch", "OrcSwipe", 1f, 0.7f);
			Swipe(CrabPinch, "FxBelPinch", "Pinch", 9, 9);
			Strike.Collider(CrabPinch, 12, 10, 6);
			BarnaclePlate = FxKit.Visual("ModBarnaclePlateOrbit", "FxBelBarnacle", "Orbit");
			if (BarnaclePlate != null)
			{
				// The orbiting plate may flip, unlike most visuals here.
				FxFactory.SetEffect(BarnaclePlate, false, canFlip: true, freeRotate: false);
				Strike.ArtAt(BarnaclePlate, "FxBelBarnacle", 15, 15);
			}
			BarnacleBreak = At(FxKit.Visual("ModBarnaclePlateBreak", "FxBelBarnacle", "Break", false), "FxBelBarnacle", 15, 15);
		}

		static void BuildSeconds(Status goo, Status bleed, Status poison)
		{
			AnchorSlam = Melee("ModAnchorSlam", 1.2f, 1.4f, 14, 12);
			// The quake passes an explicit array of four timing values after its positional
			// arguments.
			AnchorQuake = FxKit.TimedHit("ModAnchorQuake", "TrollGroundPoundBigShockwave", "FxBelAnchorQuake", "Ring",
				0, 3, 0.5f, 0.9f, null, 1f, 0f, 1f,
				new[] { 0.0667f, 0.0667f, 0.0667f, 0.0667f });
			Strike.Ground(AnchorQuake, "FxBelAnchorQuake", 23, 9, 42, 16);
			AnchorShoulder = FxKit.BodyHit("ModAnchorShoulder", 0.9f, 0.6f, 1f, 0.3f);
			Strike.HitBox(AnchorShoulder, 14, 14, 0, 8);
			// Inert templates play a first animation and then repeat a follow-up one; here Bite is
			// followed by Hold eight times.
			AnchorBite = FxKit.Inert("ModAnchorBite", "FxBelAnchorBite", "Bite", false, 3f, thenAnim: "Hold", thenRepeat: 8);
			Strike.ArtAt(AnchorBite, "FxBelAnchorBite", 11, 12);
			ChainLink = Loop("ModBelChainLink", "FxBelChain", "Link");
			StiltStab = Melee("ModSpinewalkerStab", 1f, 0.6f, 12, 10);
			// EggBurst is built before SpineEgg. Its damage runs from frame 1 to frame 3, with a
			// 30 percent bleed chance.
			EggBurst = FxKit.TimedHit("ModBelEggBurst", "TrollGroundPoundBigShockwave", "FxBelSpineEgg", "Burst",
				1, 3, 0.8f, 0.8f, bleed, 0.3f);
			Strike.Ground(EggBurst, "FxBelSpineEgg", 18, 14, 32, 12);
			SpineEgg = FxKit.Inert("ModBelSpineEgg", "FxBelSpineEgg", "Lay", false, 8f, thenAnim: "Idle", thenRepeat: 14);
			Strike.ArtAt(SpineEgg, "FxBelSpineEgg", 18, 14);
			// Each spawned egg gets a SpineEggFx with Arm called on it.
			OnSpawn<SpineEggFx>(SpineEgg, e => e.Arm());
			WaterBolt = FxKit.Projectile("ModWaterBolt", "DFX_fishFireball", "FxWaterBolt", "Fly", 170f, 1.2f, 0.9f, 0.5f, goo, 0.35f, 60f, 70f, true, true);
			if (WaterBolt != null)
			{
				// The water bolt spawns Splash on contact, which relies on BuildShared having run
				// first.
				FxFactory.SetContacts(WaterBolt, true, Splash);
			}
			SongNote = At(FxKit.Visual("ModSongNote", "FxSongNote", "Play", false), "FxSongNote", 8, 22);
			LampreyBite = Melee("ModLampreyBite", 1f, 0.4f, 12, 12, bleed, 0.35f);
			LampreyLunge = FxKit.BodyHit("ModLampreyLunge", 0.9f, 0.3f, 0.5f, 0.2f);
			Strike.HitBox(LampreyLunge, 14, 12);
			LampreyRasp = FxKit.BodyHit("ModLampreyRasp", 0.5f, 0f, 0.1f, 0.1f, bleed, 0.5f);
			Strike.HitBox(LampreyRasp, 12, 12);
			HermitCrush = Melee("ModHermitCrush", 1.1f, 1.2f, 16, 12);
			// Jab and sting use the same 12 by 12 box and life. The sting trades damage (0.6
			// against 0.8) for a higher poison chance (0.6 against 0.25).
			BoxerJab = Melee("ModBoxerJab", 0.8f, 0.5f, 12, 12, poison, 0.25f, 0.1f);
			BoxerSting = Melee("ModBoxerSting", 0.6f, 0.3f, 12, 12, poison, 0.6f, 0.1f);
			BoxerStingFx = At(FxKit.Visual("ModBoxerStingFx", "FxBelSting", "Play", false), "FxBelSting", 11, 13);
		}

		static void BuildFinals(Status goo, Status stun, Status root, Status bleed, Status poison)
		{
			// The cast bell's fly, land and stand templates share the same art anchor (26, 49), so
			// the bell stays in one place across all three.
			CastBellFly = At(FxKit.Visual("ModBelCastBellFly", "FxBelCastBell", "Fly", false), "FxBelCastBell", 26, 49);
			BellShadow = At(FxKit.Visual("ModBelBellShadow", "FxBelBellShadow", "Grow", false), "FxBelBellShadow", 18, 6);
			// Uses named arguments, so status and the remaining TimedHit options keep their
			// defaults.
			CastBellLand = FxKit.TimedHit("ModBelCastBellLand", "TrollGroundPoundBigShockwave", "FxBelCastBell", "Land",
				onFrame: 0, offFrame: 2, damage: 1.4f, rate: 1.4f);
			Strike.Ground(CastBellLand, "FxBelCastBell", 26, 49, 30, 14);
			// Stand repeats sixty times after its first play.
			BellStand = FxKit.Inert("ModBelBellStand", "FxBelCastBell", "Stand", false, 10f, thenAnim: "Stand", thenRepeat: 60);
			Strike.ArtAt(BellStand, "FxBelCastBell", 26, 49);
			BellPunch = Melee("ModBelBellPunch", 1f, 0.6f, 12, 12);
			LiftToll = FxKit.TimedHit("ModBelLiftToll", "TrollGroundPoundBigShockwave", "FxBellRing", "Play",
				0, 3, 1.2f, 1.5f, stun, 0.6f, 0f, 0.7f);
			Strike.Ground(LiftToll, "FxBellRing", 29, 19, 48, 20);
			// The gaff and crown lash share a 0.12 life and a 30 percent bleed chance and differ
			// in knockback and box size.
			CaptainGaff = Melee("ModCaptainGaff", 1.3f, 0.3f, 16, 16, bleed, 0.3f, 0.12f);
			GrappleKick = FxKit.BodyHit("ModCaptainKick", 1.2f, 0f, 1.6f, 0.12f);
			Strike.HitBox(GrappleKick, 16, 14);
			GrappleHook = FxKit.Inert("ModBelGrappleHook", "FxBelGrapple", "Bite", false, 1.2f, thenAnim: "Hold", thenRepeat: 6);
			Strike.ArtAt(GrappleHook, "FxBelGrapple", 8, 8);
			RopeLink = Loop("ModBelRopeLink", "FxBelRope", "Link");
			KelpHand = At(FxKit.Visual("ModBelKelpHand", "FxBelKelpHand", "Grab", false), "FxBelKelpHand", 12, 25);
			CrownLash = Melee("ModCrownLash", 1.3f, 1f, 18, 14, bleed, 0.3f, 0.12f);
			// ThornPatch must exist before ThornShot below, which spawns it on destroy and on
			// contact.
			ThornPatch = FxKit.TimedHit("ModThornPatch", "TrollGroundPoundBigShockwave", "FxBelThornPatch", "Life",
				1, 6, 0.4f, 0.1f, bleed, 0.25f, 0.5f);
			Strike.Ground(ThornPatch, "FxBelThornPatch", 11, 5, 20, 8);
			ThornShot = FxKit.Projectile("ModThornShot", "webBall", "FxBelThorn", "Fly", 170f, 0.55f, 0.6f, 0.3f, bleed, 0.3f, rotate: true);
			if (ThornShot != null)
			{
				// The life of 0.55 matches the projectile's own second argument, and the shot
				// leaves a ThornPatch when it is destroyed.
				FxFactory.SetEffect(ThornShot, false, 0.55f, spawnOnDestroy: ThornPatch, freeRotate: true);
				FxFactory.SetContacts(ThornShot, true, ThornPatch);
			}
			// Each spawned arm gets a CrownArmFx with Arm called on it. ArmDie and ArmGrow share
			// its art and anchor so they line up with it.
			CrownArm = FxKit.Inert("ModBelCrownArm", "FxBelArm", "Crawl", false, 10f, thenAnim: "Crawl", thenRepeat: 40);
			Strike.ArtAt(CrownArm, "FxBelArm", 15, 11);
			OnSpawn<CrownArmFx>(CrownArm, a => a.Arm());
			ArmDie = At(FxKit.Visual("ModBelArmDie", "FxBelArm", "Die", false), "FxBelArm", 15, 11);
			ArmGrow = At(FxKit.Visual("ModBelArmGrow", "FxBelArm", "Grow", false), "FxBelArm", 15, 11);
			// BroodSpine and EggSpine share art; EggSpine is slower (160 against 185) and has a
			// shorter second argument (0.45 against 0.6).
			BroodSpine = FxKit.Projectile("ModBroodSpine", "DFX_skelMageNewProjectile", "FxBelBroodSpine", "Fly", 185f, 0.6f, 1f, 0.3f, rotate: true);
			EggSpine = FxKit.Projectile("ModBroodEggSpine", "DFX_skelMageNewProjectile", "FxBelBroodSpine", "Fly", 160f, 0.45f, 0.9f, 0.3f, rotate: true);
			BroodEgg = FxKit.Inert("ModBelBroodEgg", "FxBelBroodEgg", "Fall", false, 12f, thenAnim: "Sit", thenRepeat: 30);
			Strike.ArtAt(BroodEgg, "FxBelBroodEgg", 8, 37);
			// Each spawned brood egg gets a BroodEggFx with Arm called on it. EggPop uses the same
			// anchor as the egg so the pop plays where the egg sits.
			OnSpawn<BroodEggFx>(BroodEgg, e => e.Arm());
			EggMark = At(FxKit.Visual("ModBelEggMark", "FxBelEggMark", "Mark", false), "FxBelEggMark", 8, 4);
			EggPop = At(FxKit.Visual("ModBelEggPop", "FxBelBroodEgg", "Pop", false), "FxBelBroodEgg", 8, 37);
			// The trident uses the swipe path with a longer, narrower 22 by 10 collider than the
			// crab pinch.
			TridentThrust = FxKit.Swipe("ModTridentThrust", "OrcSwipe", 1.3f, 0.9f);
			Swipe(TridentThrust, "FxBelTrident", "Thrust", 22, 7);
			Strike.Collider(TridentThrust, 22, 10, 4);
			// The coral shard passes false where the water bolt passes true, and it spawns Splash
			// on contact.
			CoralShard = FxKit.Projectile("ModCoralShard", "DFX_skelMageNewProjectile", "FxCoralShard", "Fly", 200f, 0.7f, 0.8f, 0.3f, bleed, 0.2f, 0f, 0f, false, true);
			if (CoralShard != null) FxFactory.SetContacts(CoralShard, true, Splash);
			JellyLash = Melee("ModJellyLash", 1.2f, 0.5f, 18, 12, goo, 0.5f, 0.14f);
			TrailSeg = Loop("ModBelTrailSeg", "FxBelTentacleTrail", "Glow");
			if (TrailSeg != null)
			{
				// As with Lane, this override lets trail segments rotate freely.
				FxFactory.SetEffect(TrailSeg, false, canFlip: false, freeRotate: true);
				Strike.ArtAt(TrailSeg, "FxBelTentacleTrail", 7, 4);
			}
			TrailSting = FxKit.BodyHit("ModJellyTrailSting", 0.5f, 0f, 0.2f, 0.1f, goo);
			Strike.HitBox(TrailSting, 10, 10);
			// The jet ring applies goo through its status argument, with damage from frame 0 to
			// frame 3.
			JetRing = FxKit.TimedHit("ModJellyJetRing", "TrollGroundPoundBigShockwave", "FxBelJetRing", "Play",
				onFrame: 0, offFrame: 3, damage: 0.7f, rate: 0.4f, status: goo);
			Strike.Ground(JetRing, "FxBelJetRing", 20, 9, 34, 12);
			GulperScoop = Melee("ModGulperScoop", 1.3f, 0.8f, 22, 12);
			// The chew has no knockback and a 0.08 life, with a small 10 by 10 box.
			GulperChew = FxKit.BodyHit("ModGulperChew", 0.4f, 0f, 0f, 0.08f);
			Strike.HitBox(GulperChew, 10, 10);
			HagRasp = Melee("ModHagRasp", 1.3f, 0.6f, 16, 12, bleed, 0.4f);
			HagTear = FxKit.BodyHit("ModHagTear", 0.7f, 0f, 0.3f, 0.1f, bleed);
			Strike.HitBox(HagTear, 12, 12);
			SlimeSplash = At(FxKit.Visual("ModBelSlimeSplash", "FxBelSting", "Play", false), "FxBelSting", 11, 13);
			HagGlob = FxKit.Projectile("ModHagGlob", "webBall", "FxBelSlimeGlob", "Fly", 150f, 0.7f, 0.8f, 0.2f, rotate: true);
			// The glob has contacts enabled with no spawn template passed.
			if (HagGlob != null) FxFactory.SetContacts(HagGlob, true);
			// The knot's overlays on the hero (HagKnot): the wrap plays once, the hold stays until
			// the knot ends, the snap plays once.
			HagWrap = At(FxKit.Visual("ModBelHagWrap", "FxBelHagKnot", "Wrap", false), "FxBelHagKnot", 12, 4);
			HagHold = At(Loop("ModBelHagHold", "FxBelHagKnot", "Hold"), "FxBelHagKnot", 12, 4);
			HagSnap = At(FxKit.Visual("ModBelHagSnap", "FxBelHagKnot", "Snap", false), "FxBelHagKnot", 12, 4);
			KrakenSlam = Melee("ModKrakenSlam", 1.3f, 1f, 20, 12, goo, 0.5f);
			// The tentacle roots, with damage from frame 1 to frame 4. The SetEffect call below
			// then gives it a life of 2.4 and fixes its orientation.
			Tentacle = FxKit.TimedHit("ModKrakenTentacle", "TrollGroundPoundBigShockwave", "FxTentacle", "Rise",
				onFrame: 1, offFrame: 4, damage: 1f, rate: 0.6f, status: root);
			if (Tentacle != null)
			{
				FxFactory.SetEffect(Tentacle, false, 2.4f, canFlip: false, freeRotate: false);
				Strike.Ground(Tentacle, "FxTentacle", 19, 30, 18, 10);
				// Each spawned tentacle gets a KrakenArmFx with Arm called on it.
				OnSpawn<KrakenArmFx>(Tentacle, a => a.Arm());
			}
			KrakenSwat = FxKit.BodyHit("ModKrakenSwat", 0.8f, 0f, 0.6f, 0.1f);
			Strike.HitBox(KrakenSwat, 12, 12);
			BelltowerCrush = Melee("ModBelltowerCrush", 1.4f, 1.4f, 18, 12);
			// The march ring damages on frames 0 to 2, with a 25 percent stun chance.
			BelltowerRing = FxKit.TimedHit("ModBelltowerRing", "TrollGroundPoundBigShockwave", "FxBelMarchRing", "Play",
				0, 2, 0.9f, 1f, stun, 0.25f);
			Strike.Ground(BelltowerRing, "FxBelMarchRing", 14, 12, 24, 10);
			// The pool ring uses the same anchor (33, 12) as the TidePool art.
			PoolRing = At(FxKit.Visual("ModBelPoolRing", "FxBelPoolRing", "Play", false), "FxBelPoolRing", 33, 12);
			ColossusSlam = Melee("ModColossusSlam", 1.4f, 1.4f, 22, 14);
			// The garden pulse damages on frames 1 to 3 and poisons half the time.
			GardenPulse = FxKit.TimedHit("ModColossusGarden", "TrollGroundPoundBigShockwave", "FxBelStingAura", "Play",
				1, 3, 0.4f, 0.1f, poison, 0.5f);
			Strike.Ground(GardenPulse, "FxBelStingAura", 30, 13, 48, 18);
			// Bud is the only LongHit here. It uses a 0.6 poison chance and a 0.6 rate, and damage
			// stays active across its eight Sting loops.
			Bud = LongHit("ModColossusBud", "FxBelBud", "Root", "Sting", 8, "Wilt", 0.5f, 0.1f, poison, 0.6f, 0.6f, 3, 3, 12, 14, 30, 12);
			// The uppercut's 14 by 22 box is taller than it is wide; the haymaker has the largest
			// damage (1.6) and knockback (2) in this set.
			ChampionUpper = Melee("ModChampionUpper", 1.3f, 1.4f, 14, 22);
			Haymaker = Melee("ModChampionHaymaker", 1.6f, 2f, 18, 14);
		}
	}
}
