/*
 * Registers the module, its settings, session and save-data types, and hooks the player to carry
 * out launches granted by LaunchRefill. CurrentLaunchRefill is shared static state: a refill sets
 * it, the Player.Update hook consumes it on a qualifying jump, and Player.Added resets it so a
 * respawned player starts with nothing pending. The remaining static fields hold trail timing and
 * the previous frame's air and wall state for that check.
 */
using Celeste.Mod.IxdeLia.Entities;
namespace Celeste.Mod.IxdeLia;

public class IxdeLiaModule : EverestModule {
    public static IxdeLiaModule Instance { get; private set; }

    public override Type SettingsType => typeof(IxdeLiaModuleSettings);
    public static IxdeLiaModuleSettings Settings => (IxdeLiaModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(IxdeLiaModuleSession);
    public static IxdeLiaModuleSession Session => (IxdeLiaModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(IxdeLiaModuleSaveData);
    public static IxdeLiaModuleSaveData SaveData => (IxdeLiaModuleSaveData) Instance._SaveData;

    public enum CurrentLaunchRefillTypes {
        both,
        onlyx,
        onlyy,
        none
    }
    public static CurrentLaunchRefillTypes CurrentLaunchRefill { get; set; } = CurrentLaunchRefillTypes.none;

    static float trailTimer = 0f;
    static bool wasOnWall;
    static bool wasInAir;

    public IxdeLiaModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(IxdeLiaModule), LogLevel.Verbose);
    }

    public override void Load() {
        On.Celeste.Player.Update += OnPlayerUpdate;
        On.Celeste.Player.Added += OnPlayerAdded;
    }

    public override void Unload() {
        On.Celeste.Player.Update -= OnPlayerUpdate;
        On.Celeste.Player.Added -= OnPlayerAdded;
    }

    /// <summary>
    /// Runs whenever a player enters a scene, so a pending launch does not survive a respawn or a
    /// new level.
    /// </summary>
    static void OnPlayerAdded(On.Celeste.Player.orig_Added orig, Player self, Scene scene) {
        orig(self, scene);
        CurrentLaunchRefill = CurrentLaunchRefillTypes.none;
    }

    static void OnPlayerUpdate(On.Celeste.Player.orig_Update orig, Player self) {
        orig(self);
        // The trail, jump check and the wasOnWall/wasInAir history only advance while a launch is
        // pending; without one wasInAir is cleared, so stale history never passes the check.
        if (CurrentLaunchRefill != CurrentLaunchRefillTypes.none) {
            trailTimer -= Engine.DeltaTime;
            if (trailTimer <= 0) {
                TrailManager.Add(self, Color.OrangeRed, 1.0f);
                trailTimer = 0.1f;
            }

            bool inAir = !self.OnGround();
            bool onWall = self.ClimbCheck(-1) || self.ClimbCheck(1);
            bool jumpPressed = Input.Jump.Pressed;

            // The player must be airborne both this frame and the last, and off walls last frame,
            // so ground jumps and wall jumps keep their normal behaviour.
            if (inAir && wasInAir && !wasOnWall && jumpPressed && self.StateMachine.State != Player.StIntroRespawn) {
                // Consumed so the same press is not taken again as a buffered jump.
                Input.Jump.ConsumePress();
                Vector2 towards = Calc.Round(Input.LastAim);

                if (CurrentLaunchRefill == CurrentLaunchRefillTypes.onlyx) {
                    // A horizontal-only launch with vertical or no aim goes the way the player
                    // faces.
                    towards.Y = 0f;
                    if (towards.X == 0f)
                        towards.X = (float) self.Facing;
                } else if (CurrentLaunchRefill == CurrentLaunchRefillTypes.onlyy) {
                    towards.X = 0;
                    if (towards.Y == 0f)
                        towards.Y = -1f;
                }

                // The explosion point sits one unit opposite the aim, so the launch pushes the
                // player along towards.
                self.ExplodeLaunch(self.Center - towards, false, false);
                self.SceneAs<Level>().ParticlesFG.Emit(LaunchRefill.P_explode, 8, self.Position, Vector2.One, Calc.Angle(towards));
                Audio.Play("event:/game/04_cliffside/greenbooster_dash", self.Position);
                CurrentLaunchRefill = CurrentLaunchRefillTypes.none;
            }

            wasOnWall = onWall;
            wasInAir = inAir;
        } else {
            wasInAir = false;
        }
    }
}
