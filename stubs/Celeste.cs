// Plain stand-in for the game itself (namespace Celeste), written from what the add-on calls. The player,
// actors, solids, holdables, the level and the map entities the add-on meets do small real work; sound,
// trails, light, bloom, shake and freeze do nothing.
using Celeste.Mod;

namespace Celeste;

/// <summary>
/// The game; freeze frames do nothing here.
/// </summary>
public static class Celeste {
    public static void Freeze(float time) { }
}

/// <summary>
/// One entity of a map: its name, place, size and attributes.
/// </summary>
public class EntityData {
    public int ID, Width, Height;
    public string Name;
    public object Level;
    public Vector2 Position, Origin;
    public Vector2[] Nodes;
    public Dictionary<string, object> Values = [];

    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;
    public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value) : defaultValue;
    public T Enum<T>(string key, T defaultValue = default) where T : struct => System.Enum.TryParse(Attr(key), true, out T value) ? value : defaultValue;
}

/// <summary>
/// A level: particles do nothing; LoadEntity builds map entities as the game and its loader do.
/// </summary>
public class Level : Scene {
    public ParticleSystem ParticlesFG = new(), ParticlesBG = new();

    static readonly Dictionary<string, Func<EntityData, Vector2, Entity>> vanilla = new() {
        ["spring"] = (data, offset) => new Spring(data, offset, Spring.Orientations.Floor),
        ["spikesUp"] = (data, offset) => new Spikes(data.Position + offset, data.Width, Spikes.Directions.Up, data.Attr("type", "default")),
        ["touchSwitch"] = (data, offset) => new TouchSwitch(data, offset),
    };

    public void Shake(float time) { }

    /// <summary>
    /// Builds the game's own entity of that name, or else a mod's CustomEntity, keeps the data as its
    /// SourceData and adds it.
    /// </summary>
    public Entity LoadEntity(EntityData data, Vector2 offset = default) {
        Entity entity = vanilla.TryGetValue(data.Name, out var create) ? create(data, offset) : Everest.CreateEntity(data, offset);
        entity.SourceData = data;
        Add(entity);
        return entity;
    }
}

public struct CollisionData {
}

/// <summary>
/// Moves a pixel at a time, keeping the fraction, and stops at Solids.
/// </summary>
public class Actor(Vector2 position) : Entity(position) {
    Vector2 remainder;

    public bool MoveH(float move, Action<CollisionData> onCollide = null) => Move(ref remainder.X, move, Vector2.UnitX, onCollide);
    public bool MoveV(float move, Action<CollisionData> onCollide = null) => Move(ref remainder.Y, move, Vector2.UnitY, onCollide);
    public bool OnGround() => CollideCheck<Solid>(Position + Vector2.UnitY);

    bool Move(ref float fraction, float move, Vector2 axis, Action<CollisionData> onCollide) {
        fraction += move;
        int steps = (int) MathF.Round(fraction);
        fraction -= steps;
        for (Vector2 step = axis * Math.Sign(steps); steps != 0; steps -= Math.Sign(steps)) {
            if (CollideCheck<Solid>(Position + step)) {
                fraction = 0;
                onCollide?.Invoke(new CollisionData());
                return true;
            }
            Position += step;
        }
        return false;
    }
}

public class Solid : Entity {
    public Solid(Vector2 position, float width, float height) : base(position) => Collider = new Hitbox(width, height);
}

public class SolidTiles(Vector2 position, float width, float height) : Solid(position, width, height);

public enum Facings { Right = 1, Left = -1 }

/// <summary>
/// The player. Its own update touches the PlayerColliders it overlaps and carries what it holds; hooks in
/// On.Celeste.Player wrap Update and Added.
/// </summary>
public class Player : Actor {
    public const int StIntroRespawn = 14;
    public Vector2 Speed;
    public StateMachine StateMachine = new();
    public Facings Facing = Facings.Right;
    public Holdable Holding;

    public Player(Vector2 position) : base(position) => Collider = new Hitbox(8, 11, -4, -11);

    public override void Update() => On.Celeste.Player.CallUpdate(this, player => player.OwnUpdate());
    public override void Added(Scene scene) => On.Celeste.Player.CallAdded(this, scene, (player, added) => player.OwnAdded(added));
    public bool ClimbCheck(int dir) => CollideCheck<Solid>(Position + Vector2.UnitX * dir);

    /// <summary>
    /// Sets Speed away from the given point.
    /// </summary>
    public void ExplodeLaunch(Vector2 from, bool snapUp, bool sidesOnly) => Speed = Vector2.Normalize(Center - from) * 280f;

    void OwnAdded(Scene scene) => base.Added(scene);

    void OwnUpdate() {
        base.Update();
        foreach (PlayerCollider collider in Scene.Entities.SelectMany(entity => entity.Components.OfType<PlayerCollider>()).ToList())
            if (CollideCheck(collider.Entity)) collider.OnCollide(this);
        if (Holding != null) Holding.Entity.Position = Position - 12 * Vector2.UnitY;
    }
}

public class PlayerCollider : Component {
    public Action<Player> OnCollide;
    public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) => OnCollide = onCollide;
}

/// <summary>
/// Lets an entity be carried: Pickup and Release set IsHeld and call OnPickup and OnRelease.
/// </summary>
public class Holdable : Component {
    public Collider PickupCollider;
    public Action OnPickup;
    public Action<Vector2> OnRelease;
    public Func<Spring, bool> OnHitSpring;
    public Func<Vector2> SpeedGetter;
    public Func<Entity, bool> DangerousCheck;
    Player holder;
    public bool IsHeld => holder != null;

    public bool Pickup(Player player) {
        (holder = player).Holding = this;
        OnPickup?.Invoke();
        return true;
    }

    public void Release(Vector2 force) {
        holder.Holding = null;
        holder = null;
        OnRelease?.Invoke(force);
    }
}

public class Spring : Entity {
    public enum Orientations { Floor, WallLeft, WallRight }
    public Orientations Orientation;
    public Spring(EntityData data, Vector2 offset, Orientations orientation) : base(data.Position + offset) => (Orientation, Collider) = (orientation, new Hitbox(16, 6, -8, -6));
    public void BounceAnimate() { }
}

public class Spikes : Entity {
    public enum Directions { Up }
    public Directions Direction;
    public int size;
    public Spikes(Vector2 position, int size, Directions direction, string type) : base(position) => (this.size, Direction, Collider) = (size, direction, new Hitbox(size, 3, 0, -3));
}

public class TouchSwitch : Entity {
    public bool Activated;
    public TouchSwitch(EntityData data, Vector2 offset) : base(data.Position + offset) => Collider = new Hitbox(16, 16, -8, -8);
    public void TurnOn() => Activated = true;
}

public class Refill : Entity {
    public static readonly ParticleType P_Shatter = new(), P_Glow = new(), P_Regen = new();
}

public class BloomPoint : Component {
    public BloomPoint(float alpha, float radius) { }
}

public class VertexLight : Component {
    public VertexLight(Color color, float alpha, int startFade, int endFade) { }
}

public static class Input {
    public static VirtualButton Jump = new();
    public static Vector2 LastAim;
}

public static class Audio {
    public static void Play(string path, Vector2 position = default) { }
}

public static class SFX {
    public const string game_gen_diamond_touch = nameof(game_gen_diamond_touch);
}

public static class TrailManager {
    public static void Add(Entity entity, Color color, float duration) { }
}

public static class GFX {
    public static Atlas Game;
    public static SpriteBank SpriteBank;
}

public static class Tags {
    public const int Persistent = 1;
}
