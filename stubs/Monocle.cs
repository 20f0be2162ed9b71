// Plain stand-in for the game's engine (namespace Monocle), written from what the add-on calls. Entities,
// components, scenes, the tracker, box collision, coroutines, sprites, atlases and input do small real work;
// drawing and particles do nothing, and every texture is blank.
using System.Reflection;
using System.Xml.Linq;
using Celeste;

namespace Monocle;

/// <summary>
/// Frame clock: every frame is a sixtieth of a second.
/// </summary>
public static class Engine {
    public static float DeltaTime = 1 / 60f;
}

/// <summary>
/// Lets the tracker find the marked class under another type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class TrackedAsAttribute(Type trackedAsType) : Attribute {
    public Type TrackedAsType = trackedAsType;
}

/// <summary>
/// Box offset from its entity's position.
/// </summary>
public class Collider {
    public float Width, Height;
    public Vector2 Position;
}

public class Hitbox : Collider {
    public Hitbox(float width, float height, float x = 0, float y = 0) => (Width, Height, Position) = (width, height, new(x, y));
}

/// <summary>
/// Scene object: position, components, flags and an optional box.
/// </summary>
public class Entity(Vector2 position) {
    public Vector2 Position = position;
    public Scene Scene;
    public Collider Collider;
    public EntityData SourceData;
    public bool Active = true, Visible = true, Collidable = true;
    public int Depth, Tag;
    public List<Component> Components = [];

    public Entity() : this(Vector2.Zero) { }
    public Vector2 Center => Collider == null ? Position : Position + Collider.Position + new Vector2(Collider.Width, Collider.Height) / 2;
    public void Add(Component component) { Components.Add(component); component.Entity = this; }
    public void Remove(Component component) { Components.Remove(component); component.Entity = null; }
    public T Get<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
    public void AddTag(int tag) => Tag |= tag;
    public void RemoveTag(int tag) => Tag &= ~tag;
    public T SceneAs<T>() where T : Scene => (T) Scene;
    public void RemoveSelf() => Scene?.Remove(this);
    public virtual void Added(Scene scene) => Scene = scene;
    public virtual void Awake(Scene scene) { }
    public virtual void Removed(Scene scene) => Scene = null;
    public virtual void Render() { }

    public virtual void Update() {
        foreach (Component component in Components.ToArray())
            if (component.Active) component.Update();
    }

    /// <summary>
    /// True when the other entity is collidable and its box overlaps this one's.
    /// </summary>
    public bool CollideCheck(Entity other) => Overlaps(other, Position);

    public bool CollideCheck<T>(Vector2 at) where T : Entity => Scene.Entities.OfType<T>().Any(other => Overlaps(other, at));

    bool Overlaps(Entity other, Vector2 at) {
        if (other == this || !other.Collidable || Collider is not { } a || other.Collider is not { } b) return false;
        Vector2 min = at + a.Position, otherMin = other.Position + b.Position;
        return min.X < otherMin.X + b.Width && otherMin.X < min.X + a.Width && min.Y < otherMin.Y + b.Height && otherMin.Y < min.Y + a.Height;
    }
}

public class Component {
    public Entity Entity;
    public bool Active = true;
    public virtual void Update() { }
    public void RemoveSelf() => Entity?.Remove(this);
}

/// <summary>
/// Entity list whose adds and removes take effect after the frame's updates.
/// </summary>
public class Scene {
    public List<Entity> Entities = [];
    readonly List<Entity> adding = [], removing = [];

    public Tracker Tracker => new(this);
    public void Add(Entity entity) => adding.Add(entity);
    public void Remove(Entity entity) => removing.Add(entity);

    public virtual void Update() {
        foreach (Entity entity in Entities)
            if (entity.Active) entity.Update();
        UpdateLists();
    }

    /// <summary>
    /// Adds the pending entities, wakes them once all are in, then removes the pending removals.
    /// </summary>
    public void UpdateLists() {
        Entity[] added = [.. adding], removed = [.. removing];
        adding.Clear();
        removing.Clear();
        foreach (Entity entity in added) {
            Entities.Add(entity);
            entity.Added(this);
        }
        foreach (Entity entity in added) entity.Awake(this);
        foreach (Entity entity in removed)
            if (Entities.Remove(entity)) entity.Removed(this);
    }
}

/// <summary>
/// Finds a scene's entities by type, or by the type they are tracked as.
/// </summary>
public class Tracker(Scene scene) {
    public List<Entity> GetEntities<T>() where T : Entity =>
        scene.Entities.Where(entity => entity is T || entity.GetType().GetCustomAttribute<TrackedAsAttribute>()?.TrackedAsType == typeof(T)).ToList();
}

/// <summary>
/// Runs an IEnumerator one step a frame; a yielded float waits that many seconds.
/// </summary>
public class Coroutine(IEnumerator routine) : Component {
    float wait;

    public override void Update() {
        if ((wait -= Engine.DeltaTime) > 0) return;
        if (routine.MoveNext()) wait = routine.Current is float seconds ? seconds : 0;
        else RemoveSelf();
    }
}

public class StateMachine {
    public int State;
}

/// <summary>
/// A button, set by whatever plays the device.
/// </summary>
public class VirtualButton {
    public bool Pressed;
    public void ConsumePress() => Pressed = false;
}

public static class Calc {
    public static Random Random = new();
    public static float Range(Random random, float min, float max) => min + (float) random.NextDouble() * (max - min);
    public static Vector2 Round(Vector2 vector) => new(MathF.Round(vector.X), MathF.Round(vector.Y));
    public static float Angle(Vector2 vector) => MathF.Atan2(vector.Y, vector.X);
    public static float Approach(float value, float target, float maxMove) => value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
}

/// <summary>
/// A texture; blank, since nothing is drawn.
/// </summary>
public class MTexture {
}

/// <summary>
/// The PNG frames under one folder, known by their path without extension.
/// </summary>
public class Atlas(string root) {
    readonly string[] paths = Directory.Exists(root)
        ? [.. Directory.EnumerateFiles(root, "*.png", SearchOption.AllDirectories).Select(file => Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/')).Order()]
        : [];

    public MTexture this[string path] => new();

    /// <summary>
    /// The numbered frames of an animation, e.g. "a/idle" finds a/idle00 and a/idle01.
    /// </summary>
    public List<MTexture> GetAtlasSubtextures(string key) =>
        paths.Where(path => path.Length > key.Length && path.StartsWith(key) && path[key.Length..].All(char.IsDigit)).Select(_ => new MTexture()).ToList();
}

/// <summary>
/// Sprites defined in a Sprites.xml: each element is a sprite with a frame path and Loop animations.
/// </summary>
public class SpriteBank(Atlas atlas, string xmlPath) {
    readonly XElement root = XDocument.Load(xmlPath).Root;

    public Sprite Create(string id) {
        XElement xml = root.Element(id) ?? throw new KeyNotFoundException($"No sprite {id}");
        Sprite sprite = new(atlas, (string) xml.Attribute("path"));
        foreach (XElement loop in xml.Elements("Loop"))
            sprite.AddLoop((string) loop.Attribute("id"), (string) loop.Attribute("path"), (float) loop.Attribute("delay"));
        return sprite;
    }
}

/// <summary>
/// Named animations of atlas frames; it keeps which one plays, and drawing does nothing.
/// </summary>
public class Sprite(Atlas atlas, string path) : Component {
    readonly Dictionary<string, List<MTexture>> animations = [];
    public Vector2 Position, Scale = Vector2.One;
    public Color Color = Color.White;
    public string CurrentAnimationID { get; private set; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public void AddLoop(string id, string framesPath, float delay) {
        List<MTexture> frames = atlas.GetAtlasSubtextures(path + framesPath);
        animations[id] = frames.Count > 0 ? frames : throw new ArgumentException($"No frames for {path + framesPath}");
    }

    public void Play(string id) => CurrentAnimationID = animations.ContainsKey(id) ? id : throw new ArgumentException($"No animation {id}");
    public void CenterOrigin() { }
    public void DrawOutline(Color color = default) { }
}

/// <summary>
/// Particle settings; particles are not simulated, so a copy keeps nothing.
/// </summary>
public class ParticleType {
    public enum ColorModes { Choose }
    public enum FadeModes { Late }
    public enum RotationModes { Random }
    public MTexture Source;
    public Color Color, Color2;
    public ColorModes ColorMode;
    public FadeModes FadeMode;
    public RotationModes RotationMode;
    public float Size, SizeRange, SpeedMin, SpeedMax, SpeedMultiplier, LifeMin, LifeMax, Direction, DirectionRange, SpinMin, SpinMax;
    public Vector2 Acceleration;
    public ParticleType() { }
    public ParticleType(ParticleType copy) { }
}

public class ParticleSystem {
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction = 0) { }
}
