/*
 * Checks the container entity in a small level: what it captures while carried, what it summons on
 * release, on a throw or on its first hit, and how the breakOnSolid, oneUse, infinite, eater and
 * bubble attributes change that. Each test loads map entities, then steps the level; the helpers
 * carry the box and list the springs summoned beside an original.
 */
using Celeste.Mod.IxdeLia.Entities;

namespace Celeste.Mod.IxdeLia.Tests;

public class HoldableEntityTests : LevelTest {
    /// <summary>
    /// The first step puts the queued entities into the scene; after Pickup, the next player update
    /// sets the box 12 px above the player, so x = 100 leaves it at (100, 88).
    /// </summary>
    HoldableEntity CarriedTo(HoldableEntity box, float x) {
        Step();
        box.Hold.Pickup(Player);
        Player.Position = new(x, 100);
        Step();
        return box;
    }

    Spring[] SpringsBut(Spring original) => [.. Level.Entities.OfType<Spring>().Where(spring => spring != original)];

    [Fact]
    public void PlainContainerCapturesCarriesAndSummonsAtItsNewPlace() {
        // The spikes sit 4 px left of the spring and the box overlaps both; carrying it should
        // switch both off while the player and floor stay collidable.
        var spring = Load<Spring>("spring", 200, 100);
        var spikes = Load<Spikes>("spikesUp", 196, 100);
        Player.Position = new(200, 100);
        var box = CarriedTo(Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 93), 100);
        Assert.False(spring.Collidable || spring.Active || spikes.Collidable);
        Assert.True(Player.Collidable && Level.Entities.OfType<SolidTiles>().Single().Collidable);
        Assert.NotEqual(0, box.Tag & Tags.Persistent);
        Assert.Equal(new Vector2(100, 88), box.Position);
        Assert.Equal(new Vector2(100, 85), spring.Position);

        // Release removes the originals and summons fresh ones at the new place, the spikes again
        // 4 px left of the spring.
        box.Hold.Release(Vector2.Zero);
        Step();
        Assert.Equal(0, box.Tag & Tags.Persistent);
        Assert.Null(spring.Scene);
        Assert.Null(spikes.Scene);
        Assert.Equal(new Vector2(100, 95), Assert.Single(SpringsBut(spring)).Position);
        Assert.Equal(new Vector2(96, 95), Assert.Single(Level.Entities.OfType<Spikes>()).Position);
        Step(2);
        // The summoned floor spring under it pushes it up.
        Assert.True(box.Position.Y < 88);
    }

    [Fact]
    public void ThrowRisesTurnsOnSwitchesBouncesOffWallsAndFalls() {
        Level.Add(new Solid(new Vector2(130, 0), 8, 100));
        var touch = Load<TouchSwitch>("touchSwitch", 120, 80);
        var box = CarriedTo(Load<HoldableEntity>("IxdeLia/HoldableEntity", 60, 92), 100);

        box.Hold.Release(new Vector2(1, 0));
        Step();
        Assert.Equal(new Vector2(103, 87), box.Position);
        float furthest = 0;
        // Each reading comes before its step, so the readings cover frames one to twelve after the
        // throw and the check below comes one step later.
        for (int i = 0; i < 12; i++, Step()) furthest = Math.Max(furthest, box.Position.X);
        Assert.Equal(126, furthest);
        // Four frames back from the wall at 40% of its speed of about 176 px/s.
        Assert.Equal(122, box.Position.X);
        Assert.True(touch.Activated);
        Step(60);
        Assert.Equal(92, box.Position.Y);
    }

    [Fact]
    public void BreakOnSolidSummonsOnItsFirstHitInsteadOfOnRelease() {
        var spring = Load<Spring>("spring", 200, 100);
        var box = CarriedTo(Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 92, ("breakOnSolid", true)), 100);

        // With breakOnSolid, release alone summons nothing; within 60 frames the box hits
        // something, the original goes and a copy stands at y 100.
        box.Hold.Release(new Vector2(1, 0));
        Step();
        Assert.NotNull(spring.Scene);
        Assert.Empty(SpringsBut(spring));
        Step(60);
        Assert.Null(spring.Scene);
        Assert.Equal(100, Assert.Single(SpringsBut(spring)).Position.Y);
    }

    [Fact]
    public void OneUseIsRemovedAfterSummoningAndInfiniteSummonsOnEveryRelease() {
        var spring = Load<Spring>("spring", 200, 100);
        var once = Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 92, ("oneUse", true));
        var kept = Load<Spring>("spring", 260, 100);
        var infinite = Load<HoldableEntity>("IxdeLia/HoldableEntity", 260, 92, ("infinite", true));
        Step();

        // Pickup and release with no step between still summon. The oneUse box and its spring
        // leave; the infinite box keeps its spring captured, present but not collidable, and
        // summons a copy on each release.
        once.Hold.Pickup(Player);
        once.Hold.Release(Vector2.Zero);
        for (int i = 0; i < 2; i++) {
            infinite.Hold.Pickup(Player);
            infinite.Hold.Release(Vector2.Zero);
            Step();
        }
        Assert.Null(once.Scene);
        Assert.Null(spring.Scene);
        Assert.Single(Level.Entities.OfType<Spring>(), s => s.Position.X == 200);
        Assert.NotNull(kept.Scene);
        Assert.False(kept.Collidable);
        Assert.Equal(2, Level.Entities.OfType<Spring>().Count(s => s != kept && s.Position.X == 260));
    }

    [Fact]
    public void EaterSummonsOnlyWhatItAteAfterARelease() {
        var captured = Load<LaunchRefill>("IxdeLia/LaunchRefill", 200, 92);
        var second = Load<LaunchRefill>("IxdeLia/LaunchRefill", 202, 92);
        var live = Load<LaunchRefill>("IxdeLia/LaunchRefill", 100, 80);
        var box = CarriedTo(Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 92, ("eater", true)), 100);
        // Carrying dims the refills under it to a quarter white; the first release eats the refill
        // at the drop point and summons nothing, and only the second adds a third refill.
        Assert.Equal(Color.White * 0.25f, captured.Get<Sprite>().Color);
        Assert.NotNull(live.Scene);
        box.Hold.Release(Vector2.Zero);
        Step();
        Assert.Null(live.Scene);
        Assert.Equal(Color.White, captured.Get<Sprite>().Color);
        Assert.Equal(Color.White * 0.25f, second.Get<Sprite>().Color);
        Assert.Equal([captured, second], Level.Entities.OfType<LaunchRefill>());

        box.Hold.Pickup(Player);
        box.Hold.Release(Vector2.Zero);
        Step();
        Assert.Equal(3, Level.Entities.OfType<LaunchRefill>().Count());
        Assert.Equal(Color.White * 0.25f, captured.Get<Sprite>().Color);
    }

    [Fact]
    public void BubbleFloatsUntilPickedUpOnce() {
        // With bubble set, the box hangs at y 40 until one pickup and release; then it falls.
        var box = Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 40, ("bubble", true));
        Step(30);
        Assert.Equal(40, box.Position.Y);
        box.Hold.Pickup(Player);
        box.Hold.Release(Vector2.Zero);
        Step(60);
        Assert.Equal(92, box.Position.Y);
    }

    [Fact]
    public void RemovedContainerPutsCapturedEntitiesBack() {
        var spring = Load<Spring>("spring", 200, 100);
        var box = CarriedTo(Load<HoldableEntity>("IxdeLia/HoldableEntity", 200, 92), 100);
        Assert.Equal(new Vector2(100, 86), spring.Position);
        // Removing the carried box puts the spring back where it was loaded.
        box.RemoveSelf();
        Step();
        Assert.Equal(new Vector2(200, 100), spring.Position);
    }
}
