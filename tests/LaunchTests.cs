/*
 * Checks the launch refill and the air-jump launch through the static CurrentLaunchRefill: a
 * touched refill sets the pending axis, and a jump pressed in the air launches along it, clears it
 * and consumes the press. Being static, the value carries across steps, so tests set it directly.
 */
using Celeste.Mod.IxdeLia.Entities;
using static Celeste.Mod.IxdeLia.IxdeLiaModule;

namespace Celeste.Mod.IxdeLia.Tests;

public class LaunchTests : LevelTest {
    [Fact]
    public void RefillGrantsItsAxisGoesEmptyRegeneratesAndOneUseIsRemoved() {
        var refill = Load<LaunchRefill>("IxdeLia/LaunchRefill", 100, 94, ("axis", "onlyx"));
        var once = Load<LaunchRefill>("IxdeLia/LaunchRefill", 160, 94, ("axis", "onlyy"), ("oneUse", true));
        Step();
        Sprite sprite = refill.Get<Sprite>();
        Assert.Equal("onlyx", sprite.CurrentAnimationID);
        Assert.Contains(refill, Level.Tracker.GetEntities<Refill>());

        Player.Position = new(100, 100);
        Step();
        Assert.Equal(CurrentLaunchRefillTypes.onlyx, CurrentLaunchRefill);
        Assert.Equal("onlyxempty", sprite.CurrentAnimationID);
        Assert.False(refill.Collidable);

        // Cleared by hand, the refill stays empty for 170 frames and comes back only after 20 more
        // with the player away.
        CurrentLaunchRefill = CurrentLaunchRefillTypes.none;
        Step(170);
        Assert.Equal(CurrentLaunchRefillTypes.none, CurrentLaunchRefill);
        Assert.Equal("onlyxempty", sprite.CurrentAnimationID);
        Player.Position = new(40, 100);
        Step(20);
        Assert.Equal("onlyx", sprite.CurrentAnimationID);
        Assert.True(refill.Collidable);
        Player.Position = new(100, 100);
        Step();
        Assert.Equal(CurrentLaunchRefillTypes.onlyx, CurrentLaunchRefill);

        Player.Position = new(160, 100);
        Step();
        Assert.Equal(CurrentLaunchRefillTypes.onlyy, CurrentLaunchRefill);
        Assert.Null(once.Scene);
    }

    [Fact]
    public void AirJumpLaunchesTowardRoundedAimOnTheGrantedAxisAndConsumesThePress() {
        Player.Position = new(100, 50);
        Player.Facing = Facings.Left;
        // Aims are rounded first; onlyx takes x's sign and onlyy y's, so (0.1, -0.9) rounds x to 0
        // and Facing left gives (-1, 0), while (0.9, 0.3) rounds y to 0 and gives up, (0, -1).
        foreach ((CurrentLaunchRefillTypes axis, Vector2 aim, Vector2 towards) in new[] {
            (CurrentLaunchRefillTypes.both, new Vector2(0.7f, -0.7f), new Vector2(1, -1)),
            (CurrentLaunchRefillTypes.onlyx, new Vector2(-0.7f, -0.7f), new Vector2(-1, 0)),
            (CurrentLaunchRefillTypes.onlyx, new Vector2(0.1f, -0.9f), new Vector2(-1, 0)),
            (CurrentLaunchRefillTypes.onlyy, new Vector2(0.3f, 0.9f), new Vector2(0, 1)),
            (CurrentLaunchRefillTypes.onlyy, new Vector2(0.9f, 0.3f), new Vector2(0, -1)),
        }) {
            CurrentLaunchRefill = axis;
            Step();
            Input.LastAim = aim;
            Input.Jump.Pressed = true;
            Step();
            // Both sides are normalized, so only direction is compared.
            Assert.Equal(Vector2.Normalize(towards), Vector2.Normalize(Player.Speed));
            Assert.False(Input.Jump.Pressed);
            Assert.Equal(CurrentLaunchRefillTypes.none, CurrentLaunchRefill);
        }
    }

    [Fact]
    public void JumpOnOrJustOffGroundOrWallOrWhileRespawningIsNotTaken() {
        Level.Add(new Solid(new Vector2(120, 0), 8, 100));
        CurrentLaunchRefill = CurrentLaunchRefillTypes.both;
        Player.Position = new(100, 50);
        Step();
        void JumpAt(float x, float y, CurrentLaunchRefillTypes left) {
            Player.Position = new(x, y);
            Input.Jump.Pressed = true;
            Step();
            Assert.Equal(left, CurrentLaunchRefill);
            Assert.Equal(left != CurrentLaunchRefillTypes.none, Input.Jump.Pressed);
        }

        // At y 100 the player stands on the floor; the jump just off it is refused too.
        JumpAt(100, 100, CurrentLaunchRefillTypes.both);
        JumpAt(100, 50, CurrentLaunchRefillTypes.both);
        Input.Jump.Pressed = false;
        // At x 116 the player's box reaches the wall one pixel to the right.
        Player.Position = new(116, 50);
        Step();
        JumpAt(100, 50, CurrentLaunchRefillTypes.both);
        Player.StateMachine.State = Player.StIntroRespawn;
        JumpAt(100, 50, CurrentLaunchRefillTypes.both);
        Player.StateMachine.State = 0;
        // After two air frames with the state cleared, the launch is taken.
        JumpAt(100, 50, CurrentLaunchRefillTypes.none);
    }
}
