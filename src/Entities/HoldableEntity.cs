/*
 * A throwable Actor that captures the entities it overlaps when it wakes up and later places
 * copies of them wherever it has been thrown. Awake records each captured entity's data, its
 * offset from the holder and its original position, then disables it; Update keeps captured
 * entities glued to that offset. Releasing or, with breakOnWalls, the first collision after a
 * release calls SummonEntities to rebuild them from the saved data. The canSummon flag opens that
 * window on release and closes it on any collision. Eater variants must first touch a matching
 * entity in the scene before a captured entity of that type can be summoned.
 */
namespace Celeste.Mod.IxdeLia.Entities;

[CustomEntity("IxdeLia/HoldableEntity")]
public class HoldableEntity : Actor {

    /// <summary>
    /// Shatter particles tinted per variant; SummonEntities picks one with the same priority order
    /// Awake uses for the sprite colour.
    /// </summary>
    static readonly ParticleType P_explode = new(Refill.P_Shatter) {
        Color = Color.Orange
    };

    static readonly ParticleType P_explodeOneUse = new(Refill.P_Shatter) {
        Color = Color.ForestGreen
    };

    static readonly ParticleType P_explodeInfinite = new(Refill.P_Shatter) {
        Color = Color.Fuchsia
    };

    static readonly ParticleType P_explodeEater = new(Refill.P_Shatter) {
        Color = Color.Cyan
    };

    public Holdable Hold;
    Sprite sprite;
    Vector2 speed;
    float noGravityTimer;
    bool onGround;
    public bool breakOnWalls;
    bool oneUse;
    bool bubble;
    bool hadPickup;
    float trailTimer;
    bool eater;
    bool infinite;
    /// <summary>
    /// Captured entities, keyed into the dictionaries below by the same instance; allHitsDist is
    /// the offset from this entity's Position, allHitsOrig the spot to restore on removal.
    /// </summary>
    List<Entity> allHits = [];
    Dictionary<Entity, EntityData> allHitsData = [];
    Dictionary<Entity, Vector2> allHitsOrig = [];
    Dictionary<Entity, Vector2> allHitsDist = [];
    /// <summary>
    /// Captured entities an eater has been fed and may therefore summon once.
    /// </summary>
    List<Entity> allHitsEaten = [];
    bool canSummon = false;
    /// <summary>
    /// Entity types an eater will accept, filled from its captures and refilled after each summon.
    /// </summary>
    List<Type> EdibleTypes = [];

    public HoldableEntity(EntityData data, Vector2 offset)
        : this(data.Position + offset) {
        breakOnWalls = data.Bool("breakOnSolid");
        oneUse = data.Bool("oneUse");
        bubble = data.Bool("bubble");
        eater = data.Bool("eater");
        infinite = data.Bool("infinite");
    }

    public HoldableEntity(Vector2 position)
        : base(position) {
        Collider = new Hitbox(8f, 16f, -4f, -8f);
        sprite = new Sprite(GFX.Game, "objects/IxdeLia/HoldableEntity/");
        Add(sprite);

        Add(Hold = new Holdable());
        Hold.PickupCollider = new Hitbox(20f, 20f, -10f, -10f);
        Hold.OnPickup = OnPickup;
        Hold.OnRelease = OnRelease;
        Hold.OnHitSpring = OnSpring;
        Hold.SpeedGetter = () => speed;
        Hold.DangerousCheck = player => false;
        Depth = -8500;
    }

    bool OnSpring(Spring spring) {
        if (spring.Orientation == Spring.Orientations.Floor) {
            speed.Y = -200;
            noGravityTimer = 0.1f;
        }

        return true;
    }

    /// <summary>
    /// The loop needs Scene.Entities filled in, so capture happens here and not in the constructor.
    /// Anything overlapping except the player and the tile grid is captured, made inert and drawn
    /// in front; an eater also dims the sprite of each capture to a quarter brightness to show it
    /// is not yet fed.
    /// </summary>
    public override void Awake(Scene scene) {
        if (breakOnWalls) {
            sprite.AddLoop("inverse", "inverse", 0.1f);
            sprite.Play("inverse");
        } else {
            sprite.AddLoop("idle", "idle", 0.1f);
            sprite.Play("idle");
        }

        sprite.CenterOrigin();
        base.Awake(scene);
        if (oneUse)
            sprite.Color = Color.ForestGreen;
        else if (infinite)
            sprite.Color = Color.Fuchsia;
        else if (eater)
            sprite.Color = Color.Cyan;
        else
            sprite.Color = Color.Orange;

        foreach (Entity entity in Scene.Entities) {
            if (entity != this && entity is not Player && entity is not SolidTiles && CollideCheck(entity)) {
                allHits.Add(entity);
                allHitsData.Add(entity, entity.SourceData);
                allHitsDist.Add(entity, entity.Position - Position);
                allHitsOrig.Add(entity, entity.Position);
                entity.Collidable = false;
                entity.Active = false;
                entity.Depth = -7000;

                if (eater) {
                    EdibleTypes.Add(entity.GetType());
                    Sprite entitySprite = entity.Get<Sprite>();
                    if (entitySprite != null)
                        entitySprite.Color = Color.White * 0.25f;
                }
            }
        }
    }

    /// <summary>
    /// Persistent keeps the entity across room transitions while held; it is cleared again in
    /// OnRelease. Captured entities drop behind it while carried.
    /// </summary>
    void OnPickup() {
        speed = Vector2.Zero;
        sprite.Position = new Vector2(0.0f, -10f);
        AddTag(Tags.Persistent);
        hadPickup = true;
        foreach (Entity entity in allHits)
            entity.Depth = 1000;
    }

    /// <summary>
    /// Captured entities that are still in a scene go back to where they stood before capture.
    /// </summary>
    public override void Removed(Scene scene) {
        base.Removed(scene);

        foreach (Entity entity in allHits) {
            if (entity.Scene != null) {
                entity.Position = allHitsOrig[entity];
            }
        }
        allHits.Clear();
        allHitsData.Clear();
        allHitsDist.Clear();
        allHitsOrig.Clear();
    }

    /// <summary>
    /// Summoning rebuilds each capture from a copy of its EntityData moved to this entity's current
    /// position plus the recorded offset. Plain throwables remove the originals and clear allHits,
    /// so they summon once; infinite ones keep the originals and can summon copies on every
    /// release.
    /// </summary>
    void SummonEntities() {
        foreach (Entity entity in allHits) {
            // For an eater the loop stops at the first capture that has not been fed, so no later
            // capture is summoned and the oneUse removal below is not reached.
            if (eater && !allHitsEaten.Contains(entity)) return;
            if (!eater && !infinite) entity.RemoveSelf();
            Entity entityNew = null;

            EntityData savedData = new EntityData {
                ID = allHitsData[entity].ID,
                Name = allHitsData[entity].Name,
                Values = allHitsData[entity].Values,
                Nodes = allHitsData[entity].Nodes,
                Level = allHitsData[entity].Level,
                Width = allHitsData[entity].Width,
                Height = allHitsData[entity].Height,
                Origin = Position + allHitsDist[entity],
                Position = Position + allHitsDist[entity]
            };

            // Spikes and Springs are built through their own constructors with size, direction or
            // orientation from the captured instance; every other type is created by reflection,
            // which needs a public (EntityData, Vector2) constructor.
            if (entity is Spikes entitySpike) {
                entityNew = new Spikes(savedData.Position, entitySpike.size, entitySpike.Direction, allHitsData[entity].Attr("type", "default"));
            } else if (entity is Spring entitySpring) {
                entityNew = new Spring(savedData, Vector2.Zero, entitySpring.Orientation);
            } else {
                entityNew = (Entity) Activator.CreateInstance(entity.GetType(), savedData, Vector2.Zero);
            }

            entityNew.Visible = false;
            if (eater) allHitsEaten.Remove(entity);
            Scene.Add(entityNew);
            ParticleType ptype;
            if (oneUse) ptype = P_explodeOneUse;
            else if (infinite) ptype = P_explodeInfinite;
            else if (eater) ptype = P_explodeEater;
            else ptype = P_explode;
            SceneAs<Level>().ParticlesFG.Emit(ptype, 4, Position, Vector2.Zero, MathHelper.Pi);
            SceneAs<Level>().ParticlesFG.Emit(ptype, 4, Position, Vector2.Zero, MathHelper.TwoPi);
            entityNew.Visible = true;
            Audio.Play("event:/game/04_cliffside/snowball_impact", Position);

            // Having been used, the capture becomes edible again and goes back to dim until it is
            // fed once more.
            if (eater) {
                EdibleTypes.Add(entity.GetType());
                Sprite entitySprite = entity.Get<Sprite>();
                if (entitySprite != null)
                    entitySprite.Color = Color.White * 0.25f;
            }
        }

        if (!eater && !infinite)
            allHits.Clear();

        if (oneUse) RemoveSelf();
    }

    /// <summary>
    /// Without breakOnWalls the summon happens at the release point; with it, summoning waits for
    /// OnCollideH or OnCollideV while canSummon is still set. A flat sideways throw gets a small
    /// lift: force (1, 0) becomes speed (200, -80).
    /// </summary>
    void OnRelease(Vector2 force) {
        sprite.Position = Vector2.Zero;
        canSummon = true;
        RemoveTag(Tags.Persistent);
        if (!breakOnWalls)
            SummonEntities();
        if (force.X != 0.0 && force.Y == 0.0) {
            force.Y = -0.4f;
        }

        speed = force * 200f;
        if (speed != Vector2.Zero) {
            noGravityTimer = 0.1f;
        }
    }

    public override void Render() {
        sprite.DrawOutline(Color.Black);
        base.Render();
    }

    public override void Update() {
        base.Update();
        // Overlapping a touch switch turns it on whether held or not.
        foreach (TouchSwitch entity in Scene.Tracker.GetEntities<TouchSwitch>()) {
            if (CollideCheck(entity)) {
                entity.TurnOn();
            }
        }

        // Feeding an eater: during a throw, an overlapping scene entity of an edible type is
        // removed and one unfed capture of that exact type is marked fed and shown at full colour.
        // Clearing canSummon inside the loop limits this to one capture per throw and also ends
        // the summon window.
        if (canSummon) {
            foreach (Entity entity in Scene.Entities) {
                if (EdibleTypes.Contains(entity.GetType())) {
                    if (CollideCheck(entity)) {
                        foreach (Entity entity2 in allHits) {
                            if (entity2.GetType() == entity.GetType()) {
                                if (canSummon && !allHitsEaten.Contains(entity2)) {
                                    entity.RemoveSelf();
                                    Sprite entity2Sprite = entity2.Get<Sprite>();
                                    if (entity2Sprite != null)
                                        entity2Sprite.Color = Color.White;
                                    allHitsEaten.Add(entity2);
                                    canSummon = false;
                                    Audio.Play("event:/game/04_cliffside/greenbooster_reappear", Position);
                                }
                            }
                        }
                    }
                }
            }
        }

        if (!Hold.IsHeld) {
            if (noGravityTimer > 0.0) {
                noGravityTimer -= Engine.DeltaTime;
            } else if (!onGround) {
                // A bubble floats in place until it has been picked up once; after that it falls,
                // approaching 160 px/s at 400 px/s².
                if (!bubble || hadPickup)
                    speed.Y = Calc.Approach(speed.Y, 160f, 400f * Engine.DeltaTime);
            }

            // Spring contact is checked by hand here: floor springs launch it up at 200, wall
            // springs push it away sideways at 200, each with a 0.1 s gravity pause.
            foreach (Entity entity in Scene.Entities) {
                if (entity is Spring spring && CollideCheck(spring)) {
                    if (spring.Orientation == Spring.Orientations.Floor) {
                        speed.Y = -200;
                        noGravityTimer = 0.1f;
                        spring.BounceAnimate();
                    } else if (spring.Orientation == Spring.Orientations.WallLeft) {
                        speed.X = 200;
                        noGravityTimer = 0.1f;
                        spring.BounceAnimate();
                    } else if (spring.Orientation == Spring.Orientations.WallRight) {
                        speed.X = -200;
                        noGravityTimer = 0.1f;
                        spring.BounceAnimate();
                    }
                }
            }

            // Horizontal drag of 200 px/s per second, so a 200 px/s throw coasts to a stop in one
            // second unless it hits something.
            speed.X = Calc.Approach(speed.X, 0, 200f * Engine.DeltaTime);
            MoveH(speed.X * Engine.DeltaTime, OnCollideH);
            MoveV(speed.Y * Engine.DeltaTime, OnCollideV);

            onGround = OnGround();
        }

        // The timer resets to 0.1 s only after every branch below has had its chance, so several
        // coloured trails can be added in the same frame.
        trailTimer -= Engine.DeltaTime;
        if (breakOnWalls && canSummon) {
            if (oneUse) {
                if (trailTimer <= 0)
                    TrailManager.Add(this, Color.ForestGreen, 0.5f);
            } else 
                if (trailTimer <= 0)
                    TrailManager.Add(this, Color.Orange, 0.5f);
        }

        if (eater && !canSummon) {
            if (trailTimer <= 0)
                TrailManager.Add(this, Color.Gray, 0.5f);	
        }

        if (eater && canSummon) {
            if (trailTimer <= 0)
                TrailManager.Add(this, Color.Cyan, 0.5f);
        }	

        if (infinite) {
            if (trailTimer <= 0)
                TrailManager.Add(this, Color.Fuchsia, 0.5f);
        }

        if (trailTimer <= 0)
            trailTimer = 0.1f;

        // Captures follow at their recorded offset, raised 10 px while held to match the sprite
        // shift from OnPickup.
        foreach (Entity entity in allHits) {
            Vector2 newPos = Position + allHitsDist[entity];
            if (Hold.IsHeld) newPos.Y -= 10f;
            entity.Position = newPos;
            if (entity.Get<Sprite>() != null)
                entity.Get<Sprite>().Position = Vector2.Zero;
        }
    }

    /// <summary>
    /// Wall hits reverse and damp horizontal speed, 150 becoming -60, and any collision ends the
    /// summon window.
    /// </summary>
    void OnCollideH(CollisionData data) {
        speed.X *= -0.4f;
        if (breakOnWalls && canSummon)
            SummonEntities();
        canSummon = false;
    }

    void OnCollideV(CollisionData data) {
        if (breakOnWalls && canSummon) SummonEntities();

        // Only a downward hit counts as landing; hitting a ceiling also zeroes vertical speed but
        // leaves onGround alone.
        if (speed.Y > 0.0) {
            onGround = true;
        }

        canSummon = false;
        speed.Y = 0;
    }
}
