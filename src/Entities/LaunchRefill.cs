/*
 * A refill that, when touched, stores its axis in IxdeLiaModule.CurrentLaunchRefill, which the
 * module's player hook spends on the next midair jump as a launch. Unless oneUse, it empties,
 * returns after three seconds with a short wobble, and can be taken again. The sprite animation
 * names come from the axis enum names, with "empty" appended for the spent state.
 */
namespace Celeste.Mod.IxdeLia.Entities;

[CustomEntity("IxdeLia/LaunchRefill")]
[TrackedAs(typeof(Refill))]
public class LaunchRefill : Entity {

    static readonly ParticleType P_Shatter = new(Refill.P_Shatter) {
        Color = Color.OrangeRed
    };
    static readonly ParticleType P_Glow = new(Refill.P_Glow) {
        Color = Color.OrangeRed,
        Color2 = Color.Orange
    };
    static readonly ParticleType P_Regen = new(Refill.P_Regen) {
        Color = Color.OrangeRed,
        Color2 = Color.Orange
    };
    /// <summary>
    /// Public so the module's launch can emit it; particles fly at 40 to 80 px/s over a half-circle
    /// spread centred on the given direction.
    /// </summary>
    public static readonly ParticleType P_explode = new() {
        Source = GFX.Game["particles/feather"],
        Color = Color.OrangeRed,
        Color2 = Color.Orange,
        ColorMode = ParticleType.ColorModes.Choose,
        FadeMode = ParticleType.FadeModes.Late,
        Size = 1.5f,
        SizeRange = 0.2f,
        SpeedMin = -40f,
        SpeedMax = -80f,
        SpeedMultiplier = 0.8f,
        Acceleration = Vector2.Zero,
        LifeMin = 0.3f,
        LifeMax = 0.5f,
        Direction = MathHelper.PiOver2,
        DirectionRange = MathHelper.PiOver2,
        RotationMode = ParticleType.RotationModes.Random,
        SpinMin = 0,
        SpinMax = 0
    };

    enum Axis {
        both,
        onlyx,
        onlyy
    }

    Axis axis;
    Sprite sprite;
    float randomAnimDelay;
    bool wobbling;
    float wobbleStrength;
    BloomPoint bloom;
    bool OneUse;
    bool collected = false;
    float t;

    public LaunchRefill(EntityData data, Vector2 offset) : base(data.Position + offset) {
        axis = data.Enum<Axis>("axis", Axis.both);
        OneUse = data.Bool("oneUse", false);
        sprite = GFX.SpriteBank.Create("LaunchRefill");

        Add(sprite);
        sprite.CenterOrigin();
        sprite.Play(axis.ToString());

        Add(bloom = new BloomPoint(.8f, 16));
        Add(new VertexLight(Color.White, 1f, 16, 32));

        randomAnimDelay = Calc.Range(Calc.Random, 10f, 100f);
        Collider = new Hitbox(12f, 12f, -6f, -6f);
        Add(new PlayerCollider(OnPlayer, null, null));
    }

    /// <summary>
    /// The collected flag ignores further touches until RegenCoroutine resets it; a freeze and a
    /// shake mark the pickup.
    /// </summary>
    void OnPlayer(Player player) {
        if (collected) return;
        collected = true;
        SceneAs<Level>().Shake(0.1f);
        SceneAs<Level>().ParticlesFG.Emit(P_Shatter, 4, Position, Vector2.Zero, MathHelper.Pi);
        SceneAs<Level>().ParticlesFG.Emit(P_Shatter, 4, Position, Vector2.Zero, MathHelper.TwoPi);
        Audio.Play(SFX.game_gen_diamond_touch);
        Collidable = false;
        Celeste.Freeze(0.07f);

        if (axis == Axis.both) IxdeLiaModule.CurrentLaunchRefill = IxdeLiaModule.CurrentLaunchRefillTypes.both;
        else if (axis == Axis.onlyx) IxdeLiaModule.CurrentLaunchRefill = IxdeLiaModule.CurrentLaunchRefillTypes.onlyx;
        else IxdeLiaModule.CurrentLaunchRefill = IxdeLiaModule.CurrentLaunchRefillTypes.onlyy;

        if (OneUse) RemoveSelf();
        else Add(new Coroutine(RegenCoroutine()));
    }

    public override void Update() {
        base.Update();
        t += Engine.DeltaTime;

        // While available it sheds glow particles and bobs one pixel up and down; randomAnimDelay
        // puts each refill at a different phase.
        if (!collected) {
            SceneAs<Level>().ParticlesBG.Emit(P_Glow, 1, Position, Vector2.One * 8);
            sprite.Y = (float)Math.Sin(t * 4 + randomAnimDelay);
        }

        // Scale swings by up to wobbleStrength, which starts at 0.2 and decays by 0.3 per second,
        // so it reaches zero after about 0.67 s, before the one-second wobble ends.
        if (wobbling) {
            sprite.Scale.X = 1 + (float)Math.Sin(t * 20) * wobbleStrength;
            sprite.Scale.Y = 1 + (float)Math.Cos(t * 20) * wobbleStrength;
            wobbleStrength -= Engine.DeltaTime * .3f;
            if (wobbleStrength < 0) wobbleStrength = 0;
        } else sprite.Scale = Vector2.One;
    }

    public override void Render() {
        if (!collected) sprite.DrawOutline();
        base.Render();
    }

    /// <summary>
    /// Shows the empty animation and removes the bloom for three seconds, then restores the sprite,
    /// bloom and collision and wobbles for one more second.
    /// </summary>
    IEnumerator RegenCoroutine() {
        sprite.Play(axis.ToString() + "empty");
        sprite.Y = 0;
        Remove(bloom);
        yield return 3f;

        Add(bloom);
        sprite.Play(axis.ToString());
        collected = false;
        Collidable = true;
        wobbling = true;
        wobbleStrength = .2f;
        SceneAs<Level>().ParticlesFG.Emit(P_Regen, 16, Position, Vector2.One * 3);

        yield return 1f;
        wobbling = false;
    }
}
