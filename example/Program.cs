// Does the mod loader's part for the add-on: readies the module, builds a level from map data, steps
// frames with scripted input and prints what the launch and the container did.
using Celeste;
using Celeste.Mod;
using Celeste.Mod.IxdeLia;
using Celeste.Mod.IxdeLia.Entities;

IxdeLiaModule module = new();
// Register loads graphics beside the module's assembly and creates settings, session and save data
// from the module's types before Load, so the print can read them.
Everest.Register(module);
Console.WriteLine($"Loaded {nameof(IxdeLiaModule)} with {IxdeLiaModule.Settings.GetType().Name}, {IxdeLiaModule.Session.GetType().Name}, {IxdeLiaModule.SaveData.GetType().Name}");

// Adds are queued until the next update, so the first Step puts these entities in the scene.
Level level = new();
level.Add(new SolidTiles(new Vector2(0, 100), 320, 20));
Player player = new(new Vector2(40, 100));
level.Add(player);
level.LoadEntity(new EntityData { Name = "IxdeLia/LaunchRefill", Position = new(100, 94), Values = { ["axis"] = "both" } });
level.LoadEntity(new EntityData { Name = "spring", Position = new(200, 100) });
// Spring comes from the level's own table; IxdeLia names go to the class whose CustomEntity
// attribute lists them.
var box = (HoldableEntity) level.LoadEntity(new EntityData { Name = "IxdeLia/HoldableEntity", Position = new(200, 92) });
int frames = 0;
void Step(int count = 1) {
    for (int i = 0; i < count; i++, frames++) level.Update();
}
Step();

player.Position = new(100, 100);
Step();
Console.WriteLine($"Touched the refill: launch {IxdeLiaModule.CurrentLaunchRefill} pending");
// At y 60 the player's box ends 40 px above the floor, so the jump happens in the air.
player.Position = new(120, 60);
Step();
Input.LastAim = new(0.7f, -0.7f);
Input.Jump.Pressed = true;
Step();
Console.WriteLine($"Jumped in the air aiming {Input.LastAim}: speed {player.Speed}, launch {IxdeLiaModule.CurrentLaunchRefill} pending");

player.Position = new(200, 100);
// While held, each player update puts the box 12 px above the player.
box.Hold.Pickup(player);
Step();
player.Position = new(260, 100);
Step();
Vector2 thrownFrom = box.Position;
box.Hold.Release(new Vector2(1, 0));
Step();
Console.WriteLine($"Carried the container over its spring from (200, 92) and threw it from {thrownFrom}: the spring now stands at {level.Entities.OfType<Spring>().Single().Position}, the container flies at {box.Position}");

Everest.Unregister(module);
Console.WriteLine($"Stepped {frames} frames of a level of {level.Entities.Count} entities; unloaded");
